// Stand-in for the Google Play OBB downloader plugin: not available here, finds no expansion file and fetches nothing.
namespace GooglePlayDownloader
{
	public interface IGooglePlayObbDownloader
	{
		string PublicKey { get; set; }
		string GetExpansionFilePath();
		string GetMainOBBPath();
		string GetPatchOBBPath();
		void FetchOBB();
	}

	public static class GooglePlayObbDownloadManager
	{
		public static bool IsDownloaderAvailable() => false;
		public static IGooglePlayObbDownloader GetGooglePlayObbDownloader() => new NoObbDownloader();

		// No external storage: no path, nothing to fetch.
		class NoObbDownloader : IGooglePlayObbDownloader
		{
			public string PublicKey { get; set; }
			public string GetExpansionFilePath() => null;
			public string GetMainOBBPath() => null;
			public string GetPatchOBBPath() => null;
			public void FetchOBB() { }
		}
	}
}
