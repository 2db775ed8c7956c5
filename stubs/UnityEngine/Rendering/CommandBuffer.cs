// Stand-in for UnityEngine.Rendering's CommandBuffer, render-target types and UnityEngine's RenderBuffer: a buffer records the names of its calls;
// run (Graphics.ExecuteCommandBuffer), only its clears of a render texture's colour do something.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RenderBuffer { internal RenderTexture rt; }
}

namespace UnityEngine.Rendering
{
	// Names a render target; nothing is ever drawn into it here.
	public struct RenderTargetIdentifier
	{
		internal RenderTexture rt;
		public RenderTargetIdentifier(RenderBuffer buf, int mipLevel, CubemapFace cubeFace, int depthSlice) { rt = buf.rt; }
		/// <summary>
		/// A built-in target type or an integer name id converts to a default identifier that holds
		/// no texture. In Unity the identifier still names that target.
		/// </summary>
		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => default;
		public static implicit operator RenderTargetIdentifier(int nameID) => default;
		public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier { rt = tex as RenderTexture };
		public static implicit operator RenderTargetIdentifier(RenderBuffer buf) => new RenderTargetIdentifier { rt = buf.rt };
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
		public RenderBufferLoadAction depthLoad;
		public RenderBufferStoreAction depthStore;
		/// <summary>
		/// Colour, depth, mip level, face and slice are all ignored; only the depth load and store
		/// actions are set. Unity keeps the buffers and the other arguments in the setup.
		/// </summary>
		public RenderTargetSetup(RenderBuffer color, RenderBuffer depth, int mipLevel, CubemapFace face, int depthSlice)
		{
			depthLoad = RenderBufferLoadAction.Load;
			depthStore = RenderBufferStoreAction.Store;
		}
	}

	public class CommandBuffer
	{
		// The names of the recorded calls, in order (for a test's eyes; nothing executes them).
		internal readonly List<string> calls = new List<string>();
		// The clears that running the buffer does: the target's colour.
		internal readonly List<System.Action> run = new List<System.Action>();
		RenderTexture target;

		public string name { get; set; } = "";

		public void Clear() { calls.Clear(); run.Clear(); }
		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) => calls.Add("DrawMesh");
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => calls.Add("Blit");
		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0) => calls.Add("GetTemporaryRT");
		public void ReleaseTemporaryRT(int nameID) => calls.Add("ReleaseTemporaryRT");
		public void SetRenderTarget(RenderTargetIdentifier rt) => calls.Add("SetRenderTarget");
		public void SetRenderTarget(RenderTargetIdentifier rt, RenderBufferLoadAction loadAction, RenderBufferStoreAction storeAction) => calls.Add("SetRenderTarget");
		/// <summary>
		/// Only this overload records a target for ClearRenderTarget, so a colour clear reaches a
		/// texture only when it follows this call. The other overloads leave the earlier target in
		/// place.
		/// </summary>
		public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth, int mipLevel, CubemapFace cubemapFace, int depthSlice) { calls.Add("SetRenderTarget"); target = color.rt; }
		public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth) => calls.Add("SetRenderTarget");
		public void SetRenderTarget(RenderTargetBinding binding) => calls.Add("SetRenderTarget");
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
		{
			calls.Add("ClearRenderTarget");
			var rt = target;
			// The depth flag and depth value are dropped. Running the buffer only sets the
			// texture's colour to the background colour that was given.
			if (clearColor && rt != null) run.Add(() => rt.color = backgroundColor);
		}
		public void SetViewport(Rect pixelRect) => calls.Add("SetViewport");
		public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) => calls.Add("SetViewProjectionMatrices");
		public void SetGlobalMatrix(int nameID, Matrix4x4 value) => calls.Add("SetGlobalMatrix");
		public void SetGlobalMatrix(string name, Matrix4x4 value) => calls.Add("SetGlobalMatrix");
		public void SetGlobalVector(string name, Vector4 value) => calls.Add("SetGlobalVector");
		public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => calls.Add("SetGlobalTexture");
		public void EnableShaderKeyword(string keyword) => calls.Add("EnableShaderKeyword");
	}
}
