// Stand-in for UnityEngine.BitStream: OnSerializeNetworkView writes values into a byte buffer and reads them back in order.
using System;
using System.IO;

namespace UnityEngine {
	public class BitStream {
		readonly MemoryStream data = new MemoryStream();
		bool writing = true;

		public bool isWriting { get { return writing; } }
		public bool isReading { get { return !writing; } }
		/// <summary>
		/// Rewinds the same buffer so reads return what was written, in order; in Unity the engine
		/// hands OnSerializeNetworkView a stream already set to read or write.
		/// </summary>
		internal void StartReading () { writing = false; data.Position = 0; }

		public void Serialize (ref bool value) {
			if (writing) data.WriteByte(value ? (byte)1 : (byte)0);
			else { byte[] b = Read(1); if (b != null) value = b[0] != 0; }
		}
		public void Serialize (ref float value) {
			if (writing) Write(value);
			else { float f; if (Read(out f)) value = f; }
		}
		public void Serialize (ref Vector3 value) {
			if (writing) { Write(value.x); Write(value.y); Write(value.z); return; }
			float x, y, z;
			if (Read(out x) && Read(out y) && Read(out z)) value = new Vector3(x, y, z);
		}
		public void Serialize (ref Quaternion value) {
			if (writing) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); return; }
			float x, y, z, w;
			if (Read(out x) && Read(out y) && Read(out z) && Read(out w)) value = new Quaternion(x, y, z, w);
		}

		void Write (float f) { byte[] b = BitConverter.GetBytes(f); data.Write(b, 0, b.Length); }
		bool Read (out float f) {
			byte[] b = Read(4);
			f = b == null ? 0f : BitConverter.ToSingle(b, 0);
			return b != null;
		}
		byte[] Read (int count) {
			if (data.Length - data.Position < count) {
				Debug.LogError("Failed to read from the BitStream: no more data");
				return null;
			}
			byte[] b = new byte[count];
			data.Read(b, 0, count);
			return b;
		}
	}
}
