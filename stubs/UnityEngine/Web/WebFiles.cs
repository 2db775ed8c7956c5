// Stand-in for the engine's web access: no network here, a file:// URL reads the file, any other URL fails to connect.
using System;
using System.IO;

namespace UnityEngine
{
	static class WebFiles
	{
		internal const string NoConnection = "Cannot connect to destination host";

		// The bytes of a file:// URL, or null with the error.
		internal static byte[] Fetch(string url, out string error)
		{
			error = null;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(url.Substring(7));
				if (File.Exists(path)) return File.ReadAllBytes(path);
				error = "Cannot find file " + path;
				return null;
			}
			error = NoConnection;
			return null;
		}
	}
}
