// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, LineRenderer, TrailRenderer): draws nothing, holds its materials and settings.
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		Material[] shared = new Material[0];

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
		}
		public Material[] sharedMaterials {
			get { return (Material[])shared.Clone(); }
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
		// Like Unity: the first read gives this renderer its own copy of the material (a default one if it has none); assigning sets the shared one.
		public Material material {
			get {
				if (shared.Length == 0) shared = new Material[] { new Material((Shader)null) { owner = this } };
				shared[0] = Own(shared[0]);
				return shared[0];
			}
			set { sharedMaterial = value; }
		}
		public Material[] materials {
			get {
				for (int i = 0; i < shared.Length; i++) shared[i] = Own(shared[i]);
				return (Material[])shared.Clone();
			}
			set { sharedMaterials = value; }
		}
		Material Own (Material m) {
			if (m == null || m.owner == (object)this) return m;
			Material copy = new Material(m) { owner = this };
			copy.name = m.name + " (Instance)";
			return copy;
		}
	}

	public class MeshRenderer : Renderer {}

	public sealed class TrailRenderer : Renderer {}

	// Holds its points, widths and colours.
	public sealed class LineRenderer : Renderer {
		List<Vector3> positions = new List<Vector3> { Vector3.zero, Vector3.zero };
		public float startWidth = 1f, endWidth = 1f;
		public Color startColor = Color.white, endColor = Color.white;

		public void SetPosition (int index, Vector3 position) {
			if (index < 0 || index >= positions.Count) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			positions[index] = position;
		}
		public void SetWidth (float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors (Color start, Color end) { startColor = start; endColor = end; }
	}
}
