// Stand-in for UnityEngine.Material and Shader: named shader properties held as values, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Shader : Object {
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static Shader () { Engine.Resetting += () => found.Clear(); }

		// Every shader name is found: the stand-in has no shader files to miss.
		public static Shader Find (string name) {
			Shader s;
			if (!found.TryGetValue(name, out s)) { s = new Shader(); s.name = name; found[name] = s; }
			return s;
		}
	}

	public class Material : Object {
		internal Renderer owner;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		public Shader shader;

		public Material (Shader shader) { this.shader = shader; name = shader == null ? "Default-Diffuse" : shader.name; }
		public Material (Material source) {
			name = source.name;
			shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale {
			get { Vector2 v; return scales.TryGetValue("_MainTex", out v) ? v : Vector2.one; }
			set { scales["_MainTex"] = value; }
		}

		public void SetColor (string propertyName, Color value) { colors[propertyName] = value; }
		// A colour never set reads as white, the default of the usual colour properties.
		public Color GetColor (string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetFloat (string propertyName, float value) { floats[propertyName] = value; }
		/// <summary>
		/// A float never set reads 0 here, whatever default the shader declares for it; in Unity a
		/// new material starts with its shader's property defaults.
		/// </summary>
		public float GetFloat (string propertyName) { float f; return floats.TryGetValue(propertyName, out f) ? f : 0f; }
		public void SetTexture (string propertyName, Texture value) { textures[propertyName] = value; }
		public Texture GetTexture (string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }
	}
}
