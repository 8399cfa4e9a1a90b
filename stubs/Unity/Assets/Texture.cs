// Stand-in for the Unity engine: Texture, Texture2D (pixels in memory, row 0 at the bottom as in
// Unity; PNG/JPG through StbImageSharp and StbImageWriteSharp) and Sprite.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	/// <summary>
	/// Only Repeat and Clamp exist here; Unity also has Mirror and MirrorOnce.
	/// </summary>
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		int w, h;
		// Instantiate copies a texture member by member: a copy takes its own pixels before writing.
		int pixelsOwner;

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			// mipChain is ignored: there are no mip levels in this stub, only the one pixel array.
			format = textureFormat;
			Reinitialize(width, height);
		}

		public override int width { get { return w; } }
		public override int height { get { return h; } }

		public bool Reinitialize(int width, int height)
		{
			if (width < 0 || height < 0)
			{
				throw new ArgumentException("Texture2D: negative size");
			}
			w = width;
			h = height;
			pixels = new Color32[w * h];
			pixelsOwner = GetInstanceID();
			return true;
		}

		Color32[] Writable()
		{
			if (pixelsOwner != GetInstanceID())
			{
				pixels = (Color32[])pixels.Clone();
				pixelsOwner = GetInstanceID();
			}
			return pixels;
		}

		int Index(int x, int y)
		{
			if (w == 0 || h == 0)
			{
				throw new InvalidOperationException("Texture2D: empty texture");
			}
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Math.Clamp(x, 0, w - 1);
				y = Math.Clamp(y, 0, h - 1);
			}
			else
			{
				x = ((x % w) + w) % w;
				y = ((y % h) + h) % h;
			}
			return y * w + x;
		}

		public Color GetPixel(int x, int y)
		{
			return pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < w && y < h)
			{
				Writable()[y * w + x] = color;
			}
		}

		public Color[] GetPixels()
		{
			return GetPixels(0, 0, w, h);
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					result[j * blockWidth + i] = pixels[(y + j) * w + x + i];
				}
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, w, h, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors == null || colors.Length < blockWidth * blockHeight)
			{
				throw new ArgumentException("Texture2D.SetPixels: array size does not match the block");
			}
			Writable();
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
				}
			}
		}

		void CheckBlock(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
			{
				throw new ArgumentException(string.Format("Texture2D: block {0},{1} {2}x{3} is outside the {4}x{5} texture", x, y, blockWidth, blockHeight, w, h));
			}
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != pixels.Length)
			{
				throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture");
			}
			Array.Copy(colors, Writable(), pixels.Length);
		}

		// No GPU here: the pixels in memory are the texture.
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		// Decodes PNG or JPG data, replacing the size and pixels. False (texture unchanged) if undecodable.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return false;
			}
			StbImageSharp.ImageResult image;
			try
			{
				image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			if (image == null || image.Data == null)
			{
				return false;
			}
			Reinitialize(image.Width, image.Height);
			// A PNG without alpha becomes RGB24 here, while Unity loads every PNG as ARGB32 and
			// only JPG as RGB24; the pixels are kept four channels each in either case.
			format = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlue ? TextureFormat.RGB24 : TextureFormat.RGBA32;
			byte[] src = image.Data;
			for (int y = 0; y < h; y++)
			{
				int row = (h - 1 - y) * w * 4;
				for (int x = 0; x < w; x++)
				{
					int i = row + x * 4;
					pixels[y * w + x] = new Color32(src[i], src[i + 1], src[i + 2], src[i + 3]);
				}
			}
			return true;
		}

		// Top row first, as image files hold them.
		byte[] Bytes(int channels)
		{
			byte[] data = new byte[w * h * channels];
			for (int y = 0; y < h; y++)
			{
				int row = (h - 1 - y) * w * channels;
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					int i = row + x * channels;
					data[i] = c.r;
					data[i + 1] = c.g;
					data[i + 2] = c.b;
					if (channels == 4)
					{
						data[i + 3] = c.a;
					}
				}
			}
			return data;
		}

		public byte[] EncodeToJPG(int quality)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WriteJpg(Bytes(3), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Math.Clamp(quality, 1, 100));
				return stream.ToArray();
			}
		}

		public byte[] EncodeToJPG()
		{
			return EncodeToJPG(75);
		}

		public byte[] EncodeToPNG()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(Bytes(4), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			if (texture == null)
			{
				throw new ArgumentNullException("texture");
			}
			if (rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
			{
				// Unity refuses a rect outside the texture with an error and no sprite.
				Debug.LogError(string.Format("Sprite.Create: the rect {0} is outside the {1}x{2} texture", rect, texture.width, texture.height));
				return null;
			}
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.pixelsPerUnit = pixelsPerUnit;
			sprite.name = texture.name;
			return sprite;
		}
	}
}
