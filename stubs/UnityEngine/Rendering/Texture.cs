// Stand-in for UnityEngine's Texture, Texture2D, Cubemap, RenderTexture and Sprite: sizes, settings and a pixel array, no GPU.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int w = 1, h = 1;
		public virtual int width { get => w; set => w = value; }
		public virtual int height { get => h; set => h = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;

		// No texture memory is used here: every figure is zero.
		public static ulong totalTextureMemory => 0;
		public static ulong desiredTextureMemory => 0;
		public static ulong nonStreamingTextureMemory => 0;
		public static ulong nonStreamingTextureCount => 0;
		public static ulong streamingTextureCount => 0;
		public static ulong streamingTextureLoadingCount => 0;
		public static ulong streamingTexturePendingLoadCount => 0;
		public static bool streamingTextureDiscardUnusedMips { get; set; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			w = Math.Max(1, width);
			h = Math.Max(1, height);
			format = textureFormat;
			pixels = new Color32[w * h];
		}

		public TextureFormat format { get; }
		public bool streamingMipmaps => false;
		public override int width { get => w; set { } }
		public override int height { get => h; set { } }

		/// <summary>
		/// Out-of-range coordinates are always clamped here; Unity's GetPixel clamps or repeats
		/// them according to wrapMode.
		/// </summary>
		int Index(int x, int y) => Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1);
		public Color GetPixel(int x, int y) => pixels[Index(x, y)];
		public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
		public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		/// <summary>
		/// Both Apply overloads do nothing because no GPU copy exists; in Unity they upload the
		/// pixel changes.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		// Reads from the active render target: the colour it was last cleared to (nothing else is drawn).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			if (RenderTexture.active == null) return;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, RenderTexture.active.color);
		}
	}

	public class Cubemap : Texture { }

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			w = width;
			h = height;
			this.depth = depth;
			this.format = format;
		}
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int volumeDepth { get; set; } = 1;
		/// <summary>
		/// Always reports success without allocating anything, unlike Unity, which creates the
		/// hardware texture here.
		/// </summary>
		public bool Create() => true;
		public void Release() { }
		public void DiscardContents(bool discardColor, bool discardDepth) { }
		public RenderBuffer colorBuffer => new RenderBuffer { rt = this };
		public RenderBuffer depthBuffer => new RenderBuffer { rt = this };
		// The colour it was last cleared to.
		internal Color color;
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
	}
}
