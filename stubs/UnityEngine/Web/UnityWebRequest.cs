// Stand-in for UnityEngine.Networking's UnityWebRequest: completes at once, with a connection error unless the URL is file://.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class DownloadHandlerBuffer
	{
		internal byte[] bytes;
		public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
	}

	public class UploadHandlerRaw
	{
		internal readonly byte[] data;
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		public string url { get; set; }
		public string method { get; set; }
		/// <summary>
		/// Stored but never read in this stub, whereas Unity aborts a request that runs longer than
		/// this many seconds.
		/// </summary>
		public int timeout { get; set; }
		public UploadHandlerRaw uploadHandler { get; set; }
		public DownloadHandlerBuffer downloadHandler { get; set; }
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => responseCode >= 400;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

		public void SetRequestHeader(string name, string value) => headers[name] = value;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			byte[] got = WebFiles.Fetch(url, out string err);
			if (got == null)
			{
				error = err;
				isNetworkError = true;
			}
			else
			{
				responseCode = 200;
				if (downloadHandler != null) downloadHandler.bytes = got;
			}
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			op.Finish();
			return op;
		}

		/// <summary>
		/// Does nothing here; Unity releases the request's native resources.
		/// </summary>
		public void Dispose() { }
	}
}
