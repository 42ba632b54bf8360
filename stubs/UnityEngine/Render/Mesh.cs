// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance: real vertex data, bounds, normals and combining; nothing drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public struct CombineInstance {
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public sealed class Mesh : Object {
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uv_list = new Vector2[0];
		Color[] color_list = new Color[0];
		int[] tris = new int[0];
		Bounds box;
		internal MeshFilter owner;

		public Mesh () { name = ""; }

		static T[] Copy<T> (T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		// Like Unity, the getters hand out copies, and assigning vertices or triangles recomputes the bounds.
		public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); RecalculateBounds(); } }
		public Vector3[] normals { get { return Copy(norms); } set { norms = Copy(value); } }
		public Vector2[] uv { get { return Copy(uv_list); } set { uv_list = Copy(value); } }
		public Color[] colors { get { return Copy(color_list); } set { color_list = Copy(value); } }
		public int vertexCount { get { return verts.Length; } }
		public Bounds bounds { get { return box; } set { box = value; } }
		public int[] triangles {
			get { return Copy(tris); }
			set {
				int[] t = Copy(value);
				if (t.Length % 3 != 0) { Debug.LogError("Mesh.triangles: the number of supplied triangle indices must be a multiple of 3."); return; }
				foreach (int i in t)
					if (i < 0 || i >= verts.Length) { Debug.LogError("Mesh.triangles: some indices are referencing out of bounds vertices."); return; }
				tris = t;
				RecalculateBounds();
			}
		}

		public void Clear () {
			verts = new Vector3[0]; norms = new Vector3[0]; uv_list = new Vector2[0]; color_list = new Color[0];
			tris = new int[0];
			box = new Bounds();
		}

		public void RecalculateBounds () {
			if (verts.Length == 0) { box = new Bounds(); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			box = new Bounds((min + max) * 0.5f, max - min);
		}

		// Each vertex gets the area-weighted average of the normals of the triangles that use it.
		public void RecalculateNormals () {
			Vector3[] n = new Vector3[verts.Length];
			for (int t = 0; t + 2 < tris.Length; t += 3) {
				int a = tris[t], b = tris[t + 1], c = tris[t + 2];
				Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].sqrMagnitude > 0f ? n[i].normalized : Vector3.zero;
			norms = n;
		}

		// Replaces this mesh with all the given meshes, each moved by its matrix, as one list of triangles.
		public void CombineMeshes (CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true) {
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector2> u = new List<Vector2>();
			List<Color> col = new List<Color>();
			List<int> t = new List<int>();
			bool any_n = false, any_u = false, any_c = false;
			foreach (CombineInstance ci in combine) {
				if (ci.mesh == null) continue;
				any_n |= ci.mesh.norms.Length > 0; any_u |= ci.mesh.uv_list.Length > 0; any_c |= ci.mesh.color_list.Length > 0;
			}
			foreach (CombineInstance ci in combine) {
				Mesh m = ci.mesh;
				if (m == null) continue;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				Matrix4x4 nmat = mat.inverse.transpose;
				int offset = v.Count;
				for (int i = 0; i < m.verts.Length; i++) {
					v.Add(mat.MultiplyPoint3x4(m.verts[i]));
					if (any_n) n.Add(i < m.norms.Length ? nmat.MultiplyVector(m.norms[i]).normalized : Vector3.zero);
					if (any_u) u.Add(i < m.uv_list.Length ? m.uv_list[i] : Vector2.zero);
					if (any_c) col.Add(i < m.color_list.Length ? m.color_list[i] : Color.white);
				}
				foreach (int i in m.tris) t.Add(i + offset);
			}
			verts = v.ToArray(); norms = n.ToArray(); uv_list = u.ToArray(); color_list = col.ToArray();
			tris = t.ToArray();
			RecalculateBounds();
		}

		internal Mesh Duplicate () {
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m.verts = verts; m.norms = norms; m.uv_list = uv_list; m.color_list = color_list; m.tris = tris;	// arrays are never changed in place
			m.box = box;
			return m;
		}
	}

	public sealed class MeshFilter : Component {
		Mesh shared_mesh;
		public Mesh sharedMesh { get { return shared_mesh; } set { shared_mesh = value; } }
		// Like Unity: reading gives this filter its own copy of the shared mesh (a new empty one if it has none); assigning sets the shared one.
		public Mesh mesh {
			get {
				if (shared_mesh == null) shared_mesh = new Mesh { owner = this };
				if (shared_mesh.owner != (object)this) {
					Mesh copy = shared_mesh.Duplicate();
					copy.owner = this;
					shared_mesh = copy;
				}
				return shared_mesh;
			}
			set { shared_mesh = value; }
		}
	}
}
