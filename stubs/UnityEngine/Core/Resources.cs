// Stand-in for UnityEngine.Resources and TextAsset: assets the host or a test registered under a path.
using System;

namespace UnityEngine {
	public static class Resources {
		public static Object Load (string path) { return Engine.LoadResource(path, null); }
		public static Object Load (string path, Type systemTypeInstance) { return Engine.LoadResource(path, systemTypeInstance); }
		public static T Load<T> (string path) where T : Object { return (T)Engine.LoadResource(path, typeof(T)); }
		public static Object[] LoadAll (string path) { return Engine.LoadAllResources(path, null); }
		public static Object[] LoadAll (string path, Type systemTypeInstance) { return Engine.LoadAllResources(path, systemTypeInstance); }
		public static T[] LoadAll<T> (string path) where T : Object { return Array.ConvertAll(Engine.LoadAllResources(path, typeof(T)), o => (T)o); }
	}

	public class TextAsset : Object {
		byte[] data;
		public TextAsset () { data = new byte[0]; }
		public TextAsset (string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
		public TextAsset (byte[] bytes) { data = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}
}
