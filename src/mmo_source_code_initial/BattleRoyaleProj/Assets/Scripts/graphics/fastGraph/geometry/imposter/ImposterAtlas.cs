/*
 * Packs imposter images into one render-texture atlas whose array slices are each split into cells
 * of 32 pixels. Awake picks the atlas size from array-texture support and system memory, builds a
 * quad mesh and calls Init, which creates the texture with one FillMapByTexture per slice.
 * CheckJunk finds free cells for a job by trying the slices in order and records where it landed;
 * UnPast frees them again. Each slice records into its own command buffer, added once to the main
 * camera before the skybox, and ResetBuffers clears only the buffers that have recorded work.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ImposterAtlas: MonoBehaviour
{
	public                   Shader             shaderAtlas;
	internal                 RenderTexture      texture;
	internal                 RenderTargetSetup[] renderSetup;
	internal                 static ImposterAtlas instance;
	/// <summary>
	/// Width of one atlas pixel in UV units; Awake sets it to 1/usedSize.
	/// </summary>
	internal static          float   pixelSize = 1f / 1024f;
	private                  Material             matDraw64;
	private                  Material             matDraw128;
	private                  Material             matDraw256;
	private                  Texture2D            blackTexture;
	public                   Material             debugPreviewMat;
	private                  FillMapByTexture[]   fillMapsByTexture;
	private                  Matrix4x4            view;
	private                  Matrix4x4            proj;
	private                  Mesh                 planeMesh;
	private                  Transform            tempGO;
	private                  Material             matDraw;
	public                   int                  usedSize;
	private                  bool                 isArrayTexturesNotFail;

	private static bool isPrint4444;

	/// <summary>
	/// Picks 16-bit ARGB4444 only on devices with less than 1800 MB of system memory that support
	/// it, and logs the switch once per run.
	/// </summary>
	internal static RenderTextureFormat GetImposterTextureFormant()
	{
		var result = RenderTextureFormat.ARGB32;
		if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB4444) && SystemInfo.systemMemorySize < 1800)
		{
			result = RenderTextureFormat.ARGB4444;
			if (!isPrint4444)
			{
				isPrint4444 = true;
				Debug.Log($"ImposterAtlas.Swith to {result}");
			}
		}

		return result;
	}

	/// <summary>
	/// Does nothing in batch mode. Each call builds a new texture and new slice maps, so placements
	/// held in the old maps are discarded.
	/// </summary>
	public void Init()
	{
		if (NetManagerTools.isCommandLineArgBatchmode())
		    {
			    return;
		    }


		texture        = new RenderTexture(this.usedSize, this.usedSize, 16, GetImposterTextureFormant());
		texture.name =(Application.isEditor? "Editor ":"")+$"Imposter Atlas size_y: {this.usedSize}  time: {nTime.Ms}";

		texture.dimension   = UnityEngine.Rendering.TextureDimension.Tex2DArray;
		texture.volumeDepth = 1;
		
		
		// With array support a 1024 atlas gets 3 slices and a 768 one gets 4; without it there is
		// one slice.
		if (isArrayTexturesNotFail)
		{
			if (usedSize == 1024)
			{
				texture.volumeDepth = 3;
			}
			else
			{
				texture.volumeDepth = 4;
			}
		}

		if (!texture.Create())
		{
			Debug.LogError("Imposter fail to create array texture ");
			Debug.Log($"SystemInfo.supports2DArrayTextures {SystemInfo.supports2DArrayTextures}");
			Debug.Log($"SystemInfo.supports3DRenderTextures {SystemInfo.supports3DRenderTextures}");
			Debug.Log($"SystemInfo.supportsCubemapArrayTextures {SystemInfo.supportsCubemapArrayTextures}");
			Debug.Log($"SystemInfo.supportsRenderToCubemap {SystemInfo.supportsRenderToCubemap}");
		}

		// Both arrays are sized from volumeDepth, so a failed Create still produces the requested
		// number of slices.
		renderSetup = new RenderTargetSetup[texture.volumeDepth];
		fillMapsByTexture = new FillMapByTexture[renderSetup.Length];

		for (var i = 0; i < texture.volumeDepth; i++)
		{
			var rtb = default(RenderTargetBinding);
			rtb.depthLoadAction   = RenderBufferLoadAction.DontCare;
			rtb.depthStoreAction  = RenderBufferStoreAction.DontCare;
			// The binding draws colour into slice i; DontCare skips loading and storing depth, so
			// depth contents are undefined between passes.
			rtb.depthRenderTarget = new RenderTargetIdentifier(texture.depthBuffer, 0, CubemapFace.Unknown, 0);

			rtb.colorLoadActions  = new RenderBufferLoadAction[1];
			rtb.colorStoreActions = new RenderBufferStoreAction[1];

			rtb.colorRenderTargets = new RenderTargetIdentifier[1]
			{
				new RenderTargetIdentifier(texture.colorBuffer, 0, CubemapFace.Unknown, i)
			};

			renderSetup[i] = new RenderTargetSetup(texture.colorBuffer, texture.depthBuffer, 0, CubemapFace.Unknown, i)
			{
				depthLoad  = RenderBufferLoadAction.DontCare,
				depthStore = RenderBufferStoreAction.DontCare,
			};

			fillMapsByTexture[i] = new FillMapByTexture(renderSetup[i], this.usedSize, i, this.texture, rtb);
		}

		if (ImposterMesh.instance.material)
		{
			ImposterMesh.instance.material.mainTexture = texture;
		}
	}

	private void OnGUI2()
	{
		GUI.enabled = true;
		if (GUI.Button(new Rect(400, 000, 200, 100), "ReCreateTexture"))
		{
			Debug.Log("Re Create texture for Imposters");
			Init();
		}

		if (GUI.Button(new Rect(400, 110, 200, 100), "ReloasSettings"))
		{
			RemoteSettings.ForceUpdate();
		}

		if (!texture)
		{
			return;
		}

		debugPreviewMat.mainTexture = texture;

		if (Event.current.type.Equals(EventType.Repaint))
		{
			var dim = Platform.isEditor() ? 256 : 128;
			for (var i = 0; i < renderSetup.Length; i++)
			{
				debugPreviewMat.SetFloat("_SliceRange", i);
				Graphics.DrawTexture(new Rect(100 + i * (dim + dim * 0.05f), 300, dim, dim), texture, debugPreviewMat, 0);
			}
		}
	}

	private void OnEnable()
	{
		instance = this;
	}


	private void OnDisable()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnDestroy()
	{
		OnDisable();
	}

	/// <summary>
	/// Chooses the size: with array support 1024, or 768 below 1600 MB; without it 3072, or 2048
	/// below 1600 MB.
	/// </summary>
	private void Awake()
	{
		isArrayTexturesNotFail = Validate.DoValidateArrayTexture();
		if (isArrayTexturesNotFail)
		{
			this.usedSize = 1024;
			if (SystemInfo.systemMemorySize < 1600)
			{
				this.usedSize = 768;
			}
		}
		else
		{
			this.usedSize = 3072;
			if (SystemInfo.systemMemorySize < 1600)
			{
				this.usedSize = 2048;
			}
		}

		pixelSize = 1f / this.usedSize;

		// A disabled orthographic camera with half-height usedSize supplies the view and
		// projection matrices and is then destroyed.
		var go     = new GameObject("Temp");
		go.SetActive(false);

		var camera = go.AddComponent<Camera>();
		camera.orthographic     = true;
		camera.orthographicSize = this.usedSize;
		camera.aspect           = 1;
		camera.nearClipPlane    = -1000;
		camera.farClipPlane     = 1000;
		view                    = camera.worldToCameraMatrix;
		proj                    = camera.projectionMatrix;

		if (Application.isEditor)
		{
			DestroyImmediate(go);
		}
		else
		{
			Destroy(go);
		}

		// Hidden object that is not saved; tempGO keeps its transform.
		go                     = new GameObject("Atlas temp");
		go.hideFlags = HideFlags.HideAndDontSave;


		tempGO     = go.transform;
		planeMesh = CreateMesh(1, 1);

		Init();
	}

	internal void Debug_ImposterNotUsed(ImposterJob v)
	{
		throw new System.Exception("not implemented");
	}

	/// <summary>
	/// Quad spanning -width to width and -height to height at z 0.01, with UVs from 0 to 1;
	/// CreateMesh(1, 1) gives a 2 by 2 quad.
	/// </summary>
	private Mesh CreateMesh(float width, float height)
	{
		var mesh = new Mesh();
		mesh.name = "ScriptedMesh";
		mesh.vertices = new Vector3[]
		{
			new Vector3(-width, -height, 0.01f),
			new Vector3(width, -height, 0.01f),
			new Vector3(width, height, 0.01f),
			new Vector3(-width, height, 0.01f)
		};
		mesh.uv = new Vector2[]
		{
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(1, 1),
			new Vector2(0, 1)
		};
		mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
		mesh.RecalculateNormals();

		return mesh;
	}
	

	/// <summary>
	/// Pasting null over the recorded cells frees them; the stored coordinates and sizes keep their
	/// old values.
	/// </summary>
	internal void UnPast(ImposterJob proxy)
	{
		if (!proxy.pasted)
		{
			Debug.LogError("Make unpast, but proxy.pasted == false");
			return;
		}

		proxy.pasted_tex.paste(proxy.pasted_x, proxy.pasted_y, proxy.pasted_size_w, proxy.pasted_size_h, null);
		proxy.pasted        = false;
		proxy.pasted_sliceIdx = 0;
		proxy.pasted_tex    = null;
	}


	/// <summary>
	/// Sizes are counted in 32-pixel cells, so 96 by 64 becomes 3 by 2. A job already placed at the
	/// same cell size keeps its spot; otherwise it is freed and the slices are tried in order,
	/// first fit wins. Returns false if no slice has room, leaving the job unplaced.
	/// </summary>
	internal bool CheckJunk(ImposterJob proxy)
	{
		var sizeW = proxy.texSizeW / 32;
		var sizeH = proxy.texSizeH / 32;

		if (proxy.pasted &&
		    proxy.pasted_size_w == sizeW && proxy.pasted_size_h == sizeH)
		{
			return true;
		}

		if (proxy.pasted)
		{
			UnPast(proxy);
		}

		for (var i = 0; i < fillMapsByTexture.Length; i++)
		{
			if (fillMapsByTexture[i].CheckJunk(proxy, sizeW, sizeH))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Adds the elapsed milliseconds to the imposter camera statistic.
	/// </summary>
	public void ResetBuffers()
	{
		var watch = nTime.Cur;
		if (fillMapsByTexture == null)
		{
			return;
		}

		for (var i = 0; i < fillMapsByTexture.Length; i++)
		{
			fillMapsByTexture[i].ResetBuffer();
		}

		Statistics.up_imposters_cam += watch.Ms;
	}

	/// <summary>
	/// One slice as a square grid of full_map_count cells per side; each cell holds the job
	/// covering it, or null.
	/// </summary>
	internal class FillMapByTexture
	{
		private int                           usedSize;
		public  RenderTargetSetup             rtSetup;
		private CommandBuffer                 buff;
		private ImposterJob[,]                full_map;
		private int                           full_map_count;
		private bool                          canReset = true;
		private bool                          needSetupRT = true;
		private int                           sliceIdx;
		private int                           renderCount;
		private RenderTexture                 rt;
		private RenderTargetBinding           b;
		private bool                          isAdded;

		public FillMapByTexture(RenderTargetSetup renderTargetSetup, int set_TextureSize, int set_sliceIdx,
			RenderTexture setRt, RenderTargetBinding setB)
		{
			this.rt = setRt;
			b   = setB;
			buff = new CommandBuffer();
			buff.name = "ImposterAtlas_Slice_" + set_sliceIdx;
			rtSetup = renderTargetSetup;
			usedSize          = set_TextureSize;
			this.sliceIdx     = set_sliceIdx;
			// A 1024 atlas gives a grid of 32 by 32 cells.
			this.full_map_count = usedSize / 32;
			full_map = new ImposterJob[full_map_count, full_map_count];
			ResetBuffer(true);
		}

		internal void ResetBuffer(bool forceReset = false)
		{
			if (this.renderCount <= 0 && !forceReset)
			{
				return;
			}

			this.renderCount = 0;
			needSetupRT      = true;
			this.buff?.Clear();
		}

		/// <summary>
		/// Each call counts as a render, so ResetBuffer knows the buffer needs clearing. The first
		/// call after a reset records the render target and probe setup again; the buffer is added
		/// to the camera only once in this object's life.
		/// </summary>
		internal CommandBuffer GetCommandBuffer()
		{
			renderCount++;
			if (needSetupRT)
			{
				needSetupRT = false;
                buff.SetRenderTarget(this.b);
				Probe.SetupCommandBuffer(this.buff);
                if (!isAdded)
                {
                    isAdded = true;
                    Cam.me.unityCam.AddCommandBuffer(CameraEvent.BeforeSkybox, this.buff);
                }
			}

			return this.buff;
		}

		/// <summary>
		/// Large jobs skip the top rows: more than 4 cells on either side starts at row 8,
		/// otherwise more than 2 cells wide starts at row 3, and anything smaller at row 0. Slices
		/// past index 2 always start at row 0. The scan goes row by row and takes the first free
		/// rectangle.
		/// </summary>
		internal bool CheckJunk(ImposterJob proxy, int sizeW, int sizeH)
		{
			var gap = 2;
			var small = 4;
			var div = 0;
			if (sizeW > small || sizeH > small)
			{
				div = 8;
			}
			else if (sizeW > gap || sizeH > small)
			{
				div = 3;
			}

			if (this.sliceIdx > 2)
			{
				div = 0;
			}


			for (var y = div; y < this.full_map_count; y++)
			for (var x = 0; x < this.full_map_count; x++)
			{
				if (canPast(x, y, sizeW, sizeH))
				{
					this.paste(x, y, sizeW, sizeH, proxy);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rejects a rectangle that runs past the grid, then any rectangle with a taken cell.
		/// </summary>
		private bool canPast(int to_x, int to_y, int sizeW, int sizeH)
		{
			if (to_x + sizeW > this.full_map_count)
			{
				return false;
			}

			if (to_y + sizeH > this.full_map_count)
			{
				return false;
			}

			for (var y = 0; y < sizeH; y++)
			{
				for (var x = 0; x < sizeW; x++)
				{
					if (this.full_map[to_y + y, to_x + x] != null)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Writes job into every covered cell and stores its rectangle as fractions of the grid; x
		/// 4 of 32 cells gives tx 0.125. A null job only frees the cells and, in debug mode, clears
		/// that area, with y flipped so row 0 is at the top of the viewport.
		/// </summary>
		internal void paste(int to_x, int to_y, int sizeW, int sizeH, ImposterJob job)
		{
			for (var y = 0; y < sizeH; y++)
			{
				for (var x = 0; x < sizeW; x++)
				{
					this.full_map[to_y + y, to_x + x] = job;
				}
			}

			var tw = sizeW / (float)this.full_map_count;
			var th = sizeH / (float)this.full_map_count;
			var tx = to_x / (float)this.full_map_count;
			var ty = to_y / (float)this.full_map_count;

			if (job == null)
			{
				if (ImposterManager.debugMode)
				{
					Rect rect = new Rect(tx * this.usedSize, this.usedSize - th * this.usedSize - ty * this.usedSize, tw * this.usedSize, th * this.usedSize);
					this.FillBlacck(rect);
				}
				return;
			}

			job.pasted = true;

			job.pasted_tex    = this;

			job.pasted_sliceIdx = this.sliceIdx;
			job.pasted_x      = to_x;
			job.pasted_y      = to_y;
			job.pasted_size_w = sizeW;
			job.pasted_size_h = sizeH;
			job.tw            = tw;
			job.th            = th;
			job.tx            = tx;
			job.ty            = ty;
		}

		/// <summary>
		/// Counts as a render so that the next ResetBuffer clears these commands.
		/// </summary>
		private void FillBlacck(Rect rect)
		{
			this.buff.SetViewport(rect);
			this.buff.ClearRenderTarget(false, true, Color.gray, 0);
			this.renderCount++;
		}
	}
}
