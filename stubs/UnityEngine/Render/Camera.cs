// Stand-in for UnityEngine.Camera: draws nothing; its screen, viewport and world conversions are computed from its transform, field of view and the Screen size.
namespace UnityEngine {
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public Color backgroundColor = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		// The first enabled camera tagged "MainCamera" on a live object.
		public static Camera main {
			get {
				foreach (GameObject go in Engine.SceneObjects()) {
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					foreach (Component c in go.components) {
						Camera cam = c as Camera;
						if (cam != null && !cam.destroyed && cam.enabled) return cam;
					}
				}
				return null;
			}
		}

		int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		// The camera's rect in pixels of its target (its texture, else the screen).
		public Rect pixelRect {
			get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
		}
		public float aspect {
			get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
		}

		// Draws nothing: a target texture is left holding the colour it was cleared to.
		public void Render () {
			if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
				targetTexture.clear_color = backgroundColor;
		}

		// Viewport (0..1 over the camera rect) plus distance along the view direction, from a world point.
		public Vector3 WorldToViewportPoint (Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half_w, half_h;
			HalfSize(local.z, out half_w, out half_h);
			return new Vector3(local.x / half_w * 0.5f + 0.5f, local.y / half_h * 0.5f + 0.5f, local.z);
		}
		public Vector3 ViewportToWorldPoint (Vector3 position) {
			float half_w, half_h;
			HalfSize(position.z, out half_w, out half_h);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half_w, (position.y * 2f - 1f) * half_h, position.z);
			return transform.position + transform.rotation * local;
		}
		// Half the width and height of the view at a distance along the view direction.
		void HalfSize (float distance, out float half_w, out float half_h) {
			half_h = distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			half_w = half_h * aspect;
		}

		public Vector3 ScreenToViewportPoint (Vector3 position) {
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}
		public Vector3 ViewportToScreenPoint (Vector3 position) {
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 WorldToScreenPoint (Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		// A ray from the near plane through the point, away from the camera.
		public Ray ViewportPointToRay (Vector3 position) {
			Vector3 start = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(start, start - transform.position);
		}
		public Ray ScreenPointToRay (Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
