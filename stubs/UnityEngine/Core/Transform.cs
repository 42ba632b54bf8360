// Stand-in for UnityEngine.Transform: the position, rotation and scale hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable {
		internal Vector3 local_position = Vector3.zero;
		internal Quaternion local_rotation = Quaternion.identity;
		internal Vector3 local_scale = Vector3.one;
		internal Transform parent_transform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return local_position; } set { local_position = value; } }
		public Quaternion localRotation { get { return local_rotation; } set { local_rotation = value; } }
		public Vector3 localScale { get { return local_scale; } set { local_scale = value; } }
		public Vector3 localEulerAngles { get { return local_rotation.eulerAngles; } set { local_rotation = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parent_transform == null ? local_position : parent_transform.TransformPoint(local_position); }
			set { local_position = parent_transform == null ? value : parent_transform.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parent_transform == null ? local_rotation : parent_transform.rotation * local_rotation; }
			set { local_rotation = parent_transform == null ? value : Quaternion.Inverse(parent_transform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale {
			get { return parent_transform == null ? local_scale : Vector3.Scale(parent_transform.lossyScale, local_scale); }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 local = Matrix4x4.TRS(local_position, local_rotation, local_scale);
				return parent_transform == null ? local : parent_transform.localToWorldMatrix * local;
			}
		}

		public Transform parent {
			get { return parent_transform; }
			set { SetParent(value, true); }
		}
		/// <summary>
		/// This stub has no check against a parent that is this transform or one of its
		/// descendants, whereas Unity refuses such a parent.
		/// </summary>
		public void SetParent (Transform p, bool worldPositionStays = true) {
			if (p == parent_transform) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was_live = gameObject.live;
			if (parent_transform != null) parent_transform.children.Remove(this);
			parent_transform = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				local_scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.LiveChanged(gameObject, was_live);
		}
		static float Div (float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { return parent_transform == null ? this : parent_transform.root; } }
		public int childCount { get { return children.Count; } }
		/// <summary>
		/// An out-of-range index throws ArgumentOutOfRangeException from the list here, whereas
		/// Unity throws a UnityException.
		/// </summary>
		public Transform GetChild (int index) { return children[index]; }
		public IEnumerator GetEnumerator () { return new List<Transform>(children).GetEnumerator(); }
		public bool IsChildOf (Transform p) { return this == p || (parent_transform != null && parent_transform.IsChildOf(p)); }

		public Transform Find (string name) {
			Transform cur = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in cur.children) if (c.name == part && !c.destroyed) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}

		public Vector3 TransformPoint (Vector3 p) {
			Vector3 w = local_position + local_rotation * Vector3.Scale(local_scale, p);
			return parent_transform == null ? w : parent_transform.TransformPoint(w);
		}
		public Vector3 TransformPoint (float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint (Vector3 p) {
			Vector3 l = parent_transform == null ? p : parent_transform.InverseTransformPoint(p);
			Vector3 r = Quaternion.Inverse(local_rotation) * (l - local_position);
			return new Vector3(Div(r.x, local_scale.x), Div(r.y, local_scale.y), Div(r.z, local_scale.z));
		}
		public Vector3 InverseTransformPoint (float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection (Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection (float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection (Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 InverseTransformDirection (float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

		public void Translate (Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate (Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}
		public void Translate (float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate (Vector3 translation, Transform relativeTo) {
			position += relativeTo == null ? translation : relativeTo.TransformDirection(translation);
		}
		public void Rotate (Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate (Vector3 eulerAngles, Space relativeTo) {
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) local_rotation = local_rotation * q;
			else rotation = q * rotation;
		}
		public void Rotate (float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate (Vector3 axis, float angle, Space relativeTo = Space.Self) {
			if (relativeTo == Space.Self) local_rotation = local_rotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround (Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt (Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt (Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt (Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt (Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
