// Stand-in for UnityEngine.TextMesh: 3D text that shows nothing and holds its text and colour.
namespace UnityEngine {
	public sealed class TextMesh : Component {
		public string text = "";
		public Color color = Color.white;
	}
}
