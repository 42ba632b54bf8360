// Stand-in for the PNG reading and writing inside Unity's Texture2D.EncodeToPNG/LoadImage: 8-bit RGBA out, the usual PNG kinds in.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	internal static class Png {
		static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] crc_table;

		internal static byte Byte (float v) { return (byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f); }

		static uint Crc (byte[] data, int start, int count, uint crc) {
			if (crc_table == null) {
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				crc_table = t;
			}
			for (int i = start; i < start + count; i++) crc = crc_table[(crc ^ data[i]) & 0xff] ^ (crc >> 8);
			return crc;
		}
		static void WriteUInt (Stream s, uint v) {
			s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
		}
		static uint ReadUInt (byte[] d, int at) {
			return (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
		}
		static void Chunk (Stream s, string type, byte[] data) {
			byte[] all = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) all[i] = (byte)type[i];
			Buffer.BlockCopy(data, 0, all, 4, data.Length);
			WriteUInt(s, (uint)data.Length);
			s.Write(all, 0, all.Length);
			WriteUInt(s, Crc(all, 0, all.Length, 0xFFFFFFFFu) ^ 0xFFFFFFFFu);
		}

		// rgba: rows top-down, 4 bytes a pixel. Colour type 6, bit depth 8, no filtering, no interlace.
		internal static byte[] Encode (int width, int height, byte[] rgba) {
			MemoryStream file = new MemoryStream();
			file.Write(signature, 0, signature.Length);
			MemoryStream head = new MemoryStream();
			WriteUInt(head, (uint)width); WriteUInt(head, (uint)height);
			head.WriteByte(8); head.WriteByte(6); head.WriteByte(0); head.WriteByte(0); head.WriteByte(0);
			Chunk(file, "IHDR", head.ToArray());
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true)) {
				int row = width * 4;
				for (int y = 0; y < height; y++) {
					z.WriteByte(0);
					z.Write(rgba, y * row, row);
				}
			}
			Chunk(file, "IDAT", packed.ToArray());
			Chunk(file, "IEND", new byte[0]);
			return file.ToArray();
		}

		// Returns RGBA rows top-down, or null when the bytes are not a PNG this can read (interlaced ones are refused).
		internal static byte[] Decode (byte[] data, out int width, out int height, out bool has_alpha) {
			width = height = 0; has_alpha = false;
			try { return DecodeChecked(data, out width, out height, out has_alpha); }
			catch (Exception e) when (e is IOException || e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException) { return null; }
		}
		static byte[] DecodeChecked (byte[] data, out int width, out int height, out bool has_alpha) {
			width = height = 0; has_alpha = false;
			if (data == null || data.Length < 8) return null;
			for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return null;
			int depth = 0, kind = -1, interlace = 0;
			byte[] palette = null, palette_alpha = null;
			int[] gray_key = null;
			MemoryStream idat = new MemoryStream();
			int at = 8;
			while (at + 8 <= data.Length) {
				int len = (int)ReadUInt(data, at);
				string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
				int body = at + 8;
				if (len < 0 || body + len + 4 > data.Length) return null;
				if (type == "IHDR") {
					width = (int)ReadUInt(data, body); height = (int)ReadUInt(data, body + 4);
					depth = data[body + 8]; kind = data[body + 9]; interlace = data[body + 12];
				} else if (type == "PLTE") {
					palette = new byte[len]; Buffer.BlockCopy(data, body, palette, 0, len);
				} else if (type == "tRNS") {
					if (kind == 3) { palette_alpha = new byte[len]; Buffer.BlockCopy(data, body, palette_alpha, 0, len); }
					else if (kind == 0 && len >= 2) gray_key = new[] { data[body] << 8 | data[body + 1] };
					else if (kind == 2 && len >= 6) gray_key = new[] { data[body] << 8 | data[body + 1], data[body + 2] << 8 | data[body + 3], data[body + 4] << 8 | data[body + 5] };
				} else if (type == "IDAT") idat.Write(data, body, len);
				else if (type == "IEND") break;
				at = body + len + 4;
			}
			if (width <= 0 || height <= 0 || interlace != 0) return null;
			int channels;
			switch (kind) {
				case 0: channels = 1; break;
				case 2: channels = 3; break;
				case 3: channels = 1; if (palette == null) return null; break;
				case 4: channels = 2; break;
				case 6: channels = 4; break;
				default: return null;
			}
			if (depth != 1 && depth != 2 && depth != 4 && depth != 8 && depth != 16) return null;
			if ((kind == 2 || kind == 4 || kind == 6) && depth < 8) return null;
			int bits = channels * depth;
			int stride = (width * bits + 7) / 8;
			int bpp = Math.Max(1, bits / 8);

			MemoryStream raw = new MemoryStream();
			idat.Position = 0;
			using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
			byte[] f = raw.ToArray();
			if (f.Length < (stride + 1) * height) return null;

			// Undo the per-row filters in place.
			byte[] rows = new byte[stride * height];
			for (int y = 0; y < height; y++) {
				int filter = f[y * (stride + 1)];
				int src = y * (stride + 1) + 1, dst = y * stride;
				for (int i = 0; i < stride; i++) {
					int a = i >= bpp ? rows[dst + i - bpp] : 0;
					int b = y > 0 ? rows[dst - stride + i] : 0;
					int c = i >= bpp && y > 0 ? rows[dst - stride + i - bpp] : 0;
					int x = f[src + i], v;
					switch (filter) {
						case 0: v = x; break;
						case 1: v = x + a; break;
						case 2: v = x + b; break;
						case 3: v = x + ((a + b) >> 1); break;
						case 4: {
							int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
							v = x + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c);
							break;
						}
						default: return null;
					}
					rows[dst + i] = (byte)v;
				}
			}

			byte[] rgba = new byte[width * height * 4];
			int max = (1 << depth) - 1;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					int[] s = new int[channels];
					for (int ch = 0; ch < channels; ch++) {
						int sample_index = x * channels + ch;
						if (depth == 8) s[ch] = rows[y * stride + sample_index];
						else if (depth == 16) s[ch] = rows[y * stride + sample_index * 2] << 8 | rows[y * stride + sample_index * 2 + 1];
						else {
							int bit = sample_index * depth;
							s[ch] = (rows[y * stride + bit / 8] >> (8 - depth - bit % 8)) & max;
						}
					}
					byte r, g, b, al = 255;
					if (kind == 3) {
						int i = s[0];
						if (i * 3 + 2 >= palette.Length) return null;
						r = palette[i * 3]; g = palette[i * 3 + 1]; b = palette[i * 3 + 2];
						if (palette_alpha != null && i < palette_alpha.Length) al = palette_alpha[i];
					} else {
						bool transparent = gray_key != null && (channels == 1 ? s[0] == gray_key[0] : channels == 3 && s[0] == gray_key[0] && s[1] == gray_key[1] && s[2] == gray_key[2]);
						for (int ch = 0; ch < channels; ch++) s[ch] = depth == 16 ? s[ch] >> 8 : depth < 8 ? s[ch] * 255 / max : s[ch];
						if (channels <= 2) { r = g = b = (byte)s[0]; if (channels == 2) al = (byte)s[1]; }
						else { r = (byte)s[0]; g = (byte)s[1]; b = (byte)s[2]; if (channels == 4) al = (byte)s[3]; }
						if (transparent) al = 0;
					}
					int o = (y * width + x) * 4;
					rgba[o] = r; rgba[o + 1] = g; rgba[o + 2] = b; rgba[o + 3] = al;
				}
			}
			// Alpha is judged from the colour type or a tRNS chunk, not from the pixels, and
			// LoadImage then picks RGB24 when it is false; Unity loads a PNG as ARGB32 whatever
			// its colour type.
			has_alpha = kind == 4 || kind == 6 || palette_alpha != null || gray_key != null;
			return rgba;
		}
	}
}
