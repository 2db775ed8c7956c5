// Stand-in for UnityEngine's SystemInfo: fixed values of a desktop machine.
using System;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// A new id per persistent data folder, kept in a file there.
		public static string deviceUniqueIdentifier
		{
			// Unity takes this id from the device, not from a file in the data folder.
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device_id");
				if (File.Exists(file)) return File.ReadAllText(file).Trim();
				string id = Guid.NewGuid().ToString("N");
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(file, id);
				return id;
			}
		}
		public static string deviceModel => "Desktop PC";
		public static string deviceName => "player";
		public static string processorType => "x86_64 CPU";
		public static int processorCount => 8;
		public static int processorFrequency => 3000;
		public static int systemMemorySize => 16384;
		public static int graphicsMemorySize => 4096;
		public static string graphicsDeviceName => "Stand-in GPU";
		public static string graphicsDeviceVendor => "Stand-in";
		public static string graphicsDeviceVersion => "OpenGL 4.5";
		public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.OpenGLCore;
		public static int supportedRenderTargetCount => 8;
		public static bool supports2DArrayTextures => true;
		public static bool supports3DRenderTextures => true;
		public static bool supportsCubemapArrayTextures => true;
		public static bool supportsRenderToCubemap => true;
		public static bool supportsMipStreaming => true;
		public static bool supportsMotionVectors => true;
		/// <summary>
		/// Answers true for every format, while Unity answers for the actual device.
		/// </summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
	}
}
