// Stand-in for UnityEngine.Terrain, TerrainData and SplatPrototype: a heightmap (flat until set) and splat maps held as data; nothing drawn.
using System;

namespace UnityEngine {
	public sealed class SplatPrototype {
		public Texture2D texture;
	}

	public sealed class TerrainData : Object {
		int height_res = 33;
		float[,] heights = new float[33, 33];	// [y, x], 0..1 of size.y
		int alpha_res = 512;
		float[,,] alphamaps = new float[512, 512, 0];	// [y, x, layer]
		SplatPrototype[] splats = new SplatPrototype[0];
		public Vector3 size = new Vector3(2000f, 600f, 2000f);

		public TerrainData () { name = "New Terrain"; }

		// Setting the resolution starts a new, flat heightmap.
		public int heightmapResolution {
			get { return height_res; }
			set { height_res = Math.Max(2, value); heights = new float[height_res, height_res]; }
		}
		public void SetHeights (int xBase, int yBase, float[,] values) {
			for (int y = 0; y < values.GetLength(0); y++)
				for (int x = 0; x < values.GetLength(1); x++) heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
		}
		// World-unit height at normalized coordinates (0..1 across the terrain), bilinear between samples.
		public float GetInterpolatedHeight (float x, float y) {
			float fx = Mathf.Clamp01(x) * (height_res - 1), fy = Mathf.Clamp01(y) * (height_res - 1);
			int x0 = (int)fx, y0 = (int)fy;
			int x1 = Math.Min(x0 + 1, height_res - 1), y1 = Math.Min(y0 + 1, height_res - 1);
			float tx = fx - x0, ty = fy - y0;
			float a = Mathf.Lerp(heights[y0, x0], heights[y0, x1], tx);
			float b = Mathf.Lerp(heights[y1, x0], heights[y1, x1], tx);
			return Mathf.Lerp(a, b, ty) * size.y;
		}

		// Setting the prototypes gives the splat maps one layer each, the first layer full.
		public SplatPrototype[] splatPrototypes {
			get { return (SplatPrototype[])splats.Clone(); }
			set { splats = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone(); NewAlphamaps(); }
		}
		public int alphamapResolution { get { return alpha_res; } set { alpha_res = Math.Max(16, value); NewAlphamaps(); } }
		public int alphamapWidth { get { return alpha_res; } }
		public int alphamapHeight { get { return alpha_res; } }
		public int alphamapLayers { get { return splats.Length; } }
		void NewAlphamaps () {
			alphamaps = new float[alpha_res, alpha_res, splats.Length];
			if (splats.Length > 0) for (int y = 0; y < alpha_res; y++) for (int x = 0; x < alpha_res; x++) alphamaps[y, x, 0] = 1f;
		}
		// [y, x, layer]; samples outside the map read the nearest edge.
		public float[,,] GetAlphamaps (int x, int y, int width, int height) {
			float[,,] r = new float[height, width, splats.Length];
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					for (int l = 0; l < splats.Length; l++) r[j, i, l] = alphamaps[Math.Min(Math.Max(y + j, 0), alpha_res - 1), Math.Min(Math.Max(x + i, 0), alpha_res - 1), l];
			return r;
		}
		public void SetAlphamaps (int x, int y, float[,,] map) {
			if (map.GetLength(2) != splats.Length) { Debug.LogError("X, Y and splat layer count must match the terrain's splat prototypes"); return; }
			for (int j = 0; j < map.GetLength(0); j++)
				for (int i = 0; i < map.GetLength(1); i++)
					for (int l = 0; l < splats.Length; l++) alphamaps[y + j, x + i, l] = map[j, i, l];
		}
	}

	public sealed class Terrain : Behaviour {
		public TerrainData terrainData;
		public float treeDistance = 5000f;
		public float detailObjectDensity = 1f;

		// The first enabled terrain on a live object.
		public static Terrain activeTerrain {
			get {
				foreach (Object o in FindObjectsOfType(typeof(Terrain))) if (((Terrain)o).enabled) return (Terrain)o;
				return null;
			}
		}
	}
}
