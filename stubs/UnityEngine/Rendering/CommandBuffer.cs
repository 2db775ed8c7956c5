// Stand-in for UnityEngine.Rendering's CommandBuffer and render-target types: a buffer records the names of its calls, nothing runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RenderBuffer { }
}

namespace UnityEngine.Rendering
{
	public struct RenderTargetIdentifier
	{
		internal BuiltinRenderTextureType type;
		internal int nameID;
		internal Texture texture;
		internal RenderBuffer buffer;

		public RenderTargetIdentifier(BuiltinRenderTextureType type) : this() { this.type = type; }
		public RenderTargetIdentifier(int nameID) : this() { this.nameID = nameID; }
		public RenderTargetIdentifier(Texture tex) : this() { texture = tex; }
		public RenderTargetIdentifier(RenderBuffer buf, int mipLevel = 0, CubemapFace cubeFace = CubemapFace.Unknown, int depthSlice = 0) : this() { buffer = buf; }

		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
		public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
		public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
		public static implicit operator RenderTargetIdentifier(RenderBuffer buf) => new RenderTargetIdentifier(buf);
	}

	public struct RenderTargetBinding
	{
		public RenderTargetIdentifier[] colorRenderTargets { get; set; }
		public RenderTargetIdentifier depthRenderTarget { get; set; }
		public RenderBufferLoadAction[] colorLoadActions { get; set; }
		public RenderBufferStoreAction[] colorStoreActions { get; set; }
		public RenderBufferLoadAction depthLoadAction { get; set; }
		public RenderBufferStoreAction depthStoreAction { get; set; }
	}

	public struct RenderTargetSetup
	{
		public RenderBuffer[] color;
		public RenderBuffer depth;
		public int mipLevel;
		public CubemapFace cubemapFace;
		public int depthSlice;
		public RenderBufferLoadAction[] colorLoad;
		public RenderBufferStoreAction[] colorStore;
		public RenderBufferLoadAction depthLoad;
		public RenderBufferStoreAction depthStore;

		public RenderTargetSetup(RenderBuffer color, RenderBuffer depth, int mipLevel, CubemapFace face, int depthSlice)
		{
			this.color = new[] { color };
			this.depth = depth;
			this.mipLevel = mipLevel;
			cubemapFace = face;
			this.depthSlice = depthSlice;
			colorLoad = new[] { RenderBufferLoadAction.Load };
			colorStore = new[] { RenderBufferStoreAction.Store };
			depthLoad = RenderBufferLoadAction.Load;
			depthStore = RenderBufferStoreAction.Store;
		}
	}

	public class CommandBuffer
	{
		// The names of the recorded calls, in order (for a test's eyes; nothing executes them).
		internal readonly List<string> calls = new List<string>();

		public string name { get; set; } = "";
		public int sizeInBytes => calls.Count * 16;

		public void Clear() => calls.Clear();
		public void Release() => calls.Clear();
		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) => calls.Add("DrawMesh");
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => calls.Add("Blit");
		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0) => calls.Add("GetTemporaryRT");
		public void ReleaseTemporaryRT(int nameID) => calls.Add("ReleaseTemporaryRT");
		public void SetRenderTarget(RenderTargetIdentifier rt) => calls.Add("SetRenderTarget");
		public void SetRenderTarget(RenderTargetIdentifier rt, RenderBufferLoadAction loadAction, RenderBufferStoreAction storeAction) => calls.Add("SetRenderTarget");
		public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth, int mipLevel, CubemapFace cubemapFace, int depthSlice) => calls.Add("SetRenderTarget");
		public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth) => calls.Add("SetRenderTarget");
		public void SetRenderTarget(RenderTargetBinding binding) => calls.Add("SetRenderTarget");
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) => calls.Add("ClearRenderTarget");
		public void SetViewport(Rect pixelRect) => calls.Add("SetViewport");
		public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) => calls.Add("SetViewProjectionMatrices");
		public void SetGlobalMatrix(int nameID, Matrix4x4 value) => calls.Add("SetGlobalMatrix");
		public void SetGlobalMatrix(string name, Matrix4x4 value) => calls.Add("SetGlobalMatrix");
		public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => calls.Add("SetGlobalTexture");
		public void SetGlobalVector(int nameID, Vector4 value) => calls.Add("SetGlobalVector");
		public void SetGlobalVectorArray(int nameID, Vector4[] values) => calls.Add("SetGlobalVectorArray");
		public void EnableShaderKeyword(string keyword) => calls.Add("EnableShaderKeyword");
		public void DisableShaderKeyword(string keyword) => calls.Add("DisableShaderKeyword");
	}
}
