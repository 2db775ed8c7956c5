// Stand-in for UnityEngine's Texture, Texture2D, Texture2DArray, Cubemap, RenderTexture and Sprite: sizes, settings and a pixel array, no GPU.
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
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
		public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;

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
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

		public TextureFormat format { get; private set; }
		public bool streamingMipmaps => false;
		public override int width { get => w; set { } }
		public override int height { get => h; set { } }

		int Index(int x, int y)
		{
			x = Mathf.Clamp(x, 0, w - 1);
			y = Mathf.Clamp(y, 0, h - 1);
			return y * w + x;
		}
		public Color GetPixel(int x, int y) => pixels[Index(x, y)];
		public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
		public Color32[] GetPixels32() => (Color32[])pixels.Clone();
		public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		public Color[] GetPixels() => Array.ConvertAll(pixels, c => (Color)c);
		public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height)
		{
			w = Math.Max(1, width);
			h = Math.Max(1, height);
			pixels = new Color32[w * h];
			return true;
		}
		// Reads from the (blank) active render target: leaves the pixels black.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		public bool LoadImage(byte[] data) => data != null && data.Length > 0;
		public byte[] EncodeToPNG() => new byte[0];
		public byte[] EncodeToJPG() => new byte[0];
	}

	public class Texture2DArray : Texture
	{
		public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
		{
			w = width;
			h = height;
			this.depth = depth;
			format = textureFormat;
			dimension = TextureDimension.Tex2DArray;
		}
		public int depth { get; }
		public TextureFormat format { get; }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public class Cubemap : Texture
	{
		public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
		{
			w = h = width;
			dimension = TextureDimension.Cube;
		}
	}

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
		public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format)
		{
			volumeDepth = textureToCopy.volumeDepth;
			dimension = textureToCopy.dimension;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int volumeDepth { get; set; } = 1;
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		public bool enableRandomWrite { get; set; }
		public bool isCreated { get; private set; }
		public bool Create() => isCreated = true;
		public void Release() => isCreated = false;
		public bool IsCreated() => isCreated;
		public void DiscardContents() { }
		public void DiscardContents(bool discardColor, bool discardDepth) { }
		public RenderBuffer colorBuffer => new RenderBuffer { owner = this };
		public RenderBuffer depthBuffer => new RenderBuffer { owner = this, depth = true };

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new RenderTexture(width, height, depthBuffer, format);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
	}
}
