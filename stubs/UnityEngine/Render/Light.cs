// Stand-in for UnityEngine.Light, LightType and LightShadows: a light that lights nothing and holds its settings.
namespace UnityEngine {
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	/// <summary>
	/// Unlike Unity's Light, this has no shadows setting.
	/// </summary>
	public sealed class Light : Behaviour {
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
	}
}
