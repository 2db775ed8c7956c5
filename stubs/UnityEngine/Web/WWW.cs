// Stand-in for UnityEngine's WWW: done at once, with a connection error unless the URL is file://; the file may be a bundle.
using System;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		readonly byte[] data;
		readonly string url;
		AssetBundle loaded;

		WWW(string url)
		{
			this.url = url;
			data = WebFiles.Fetch(url, out string err);
			error = err;
		}

		public bool isDone => true;
		public string error { get; }

		public AssetBundle assetBundle => loaded ? loaded : (loaded = data == null ? null : AssetBundle.FromBytes(data, url));

		// There is no cache: the version is not kept.
		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

		public void Dispose() { }
	}

	// Stand-in for UnityEngine's Caching: nothing to wait for.
	public static class Caching
	{
		public static bool ready => true;
	}

	// Stand-in for UnityEngine's StackTraceUtility.
	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
	}
}
