// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and MovieTexture: real pixels and PNG bytes for Texture2D; the others hold values.
using System;

namespace UnityEngine {
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

	public class Texture : Object {
		internal int tex_width, tex_height;
		public int width { get { return tex_width; } }
		public int height { get { return tex_height; } }
	}

	public sealed class Texture2D : Texture {
		Color[] pixels;
		TextureFormat format;

		public Texture2D (int width, int height) : this(width, height, TextureFormat.ARGB32, true) {}
		public Texture2D (int width, int height, TextureFormat format, bool mipmap) {
			tex_width = Math.Max(width, 0); tex_height = Math.Max(height, 0);
			this.format = format;
			pixels = new Color[tex_width * tex_height];
		}

		public void SetPixel (int x, int y, Color color) {
			if (x < 0 || y < 0 || x >= tex_width || y >= tex_height) return;
			pixels[y * tex_width + x] = Store(color);
		}
		public void Apply () {}

		// Copies from the active RenderTexture (or the screen when none is active) into this texture at (destX, destY).
		// Nothing is drawn here, so what is read is the colour the source was last cleared to.
		public void ReadPixels (Rect source, int destX, int destY) {
			Color fill = RenderTexture.active != null ? RenderTexture.active.clear_color : Color.black;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, fill);
		}

		// Each channel is kept as the format stores it: 8 bits, and full alpha for formats without alpha.
		Color Store (Color c) {
			Color q = new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
			if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565 || format == TextureFormat.DXT1) q.a = 1f;
			if (format == TextureFormat.Alpha8) { q.r = q.g = q.b = 1f; }
			return q;
		}
		static float Q (float v) { return Png.Byte(v) / 255f; }

		public byte[] EncodeToPNG () {
			byte[] rgba = new byte[tex_width * tex_height * 4];
			for (int y = 0; y < tex_height; y++)
				for (int x = 0; x < tex_width; x++) {
					Color c = pixels[y * tex_width + x];
					int o = ((tex_height - 1 - y) * tex_width + x) * 4;	// PNG rows go top-down, texture rows bottom-up
					rgba[o] = Png.Byte(c.r); rgba[o + 1] = Png.Byte(c.g); rgba[o + 2] = Png.Byte(c.b); rgba[o + 3] = Png.Byte(c.a);
				}
			return Png.Encode(tex_width, tex_height, rgba);
		}
		// Reads PNG bytes, taking their size; false (texture unchanged) for anything that is not a readable PNG.
		public bool LoadImage (byte[] data) {
			int w, h; bool alpha;
			byte[] rgba = Png.Decode(data, out w, out h, out alpha);
			if (rgba == null) return false;
			tex_width = w; tex_height = h;
			format = alpha ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			pixels = new Color[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++) {
					int o = ((h - 1 - y) * w + x) * 4;
					pixels[y * w + x] = new Color(rgba[o] / 255f, rgba[o + 1] / 255f, rgba[o + 2] / 255f, rgba[o + 3] / 255f);
				}
			return true;
		}
	}

	public sealed class RenderTexture : Texture {
		public static RenderTexture active;
		static RenderTexture () { Engine.Resetting += () => active = null; }
		internal Color clear_color = Color.black;
		public int depth;

		public RenderTexture (int width, int height, int depth) { tex_width = width; tex_height = height; this.depth = depth; }
	}

	// A movie that plays for its duration (when one was given) and shows nothing.
	public sealed class MovieTexture : Texture {
		float movie_duration, started;
		bool playing;

		public MovieTexture () : this(0f) {}
		public MovieTexture (float duration) { movie_duration = duration; }

		public float duration { get { return movie_duration; } }
		public bool isPlaying { get { return playing && (movie_duration <= 0f || Time.time - started < movie_duration); } }
		public void Play () { if (!isPlaying) started = Time.time; playing = true; }
		public void Stop () { playing = false; }
	}
}
