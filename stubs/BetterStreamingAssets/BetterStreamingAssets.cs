// Stand-in for the Better Streaming Assets plugin: reads files under Application.streamingAssetsPath with plain file IO.
using System.IO;
using UnityEngine;

public static class BetterStreamingAssets
{
	static string root;

	public static void Initialize() => root = Application.streamingAssetsPath;

	static string Full(string path) => Path.Combine(root ?? Application.streamingAssetsPath, path.TrimStart('/', '\\'));

	public static bool FileExists(string path) => File.Exists(Full(path));
	public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(Full(path));
	public static Stream OpenRead(string path) => File.OpenRead(Full(path));
}
