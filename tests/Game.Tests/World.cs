using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine and its own saved data, as a fresh start of the player.
public abstract class World : IDisposable
{
	protected World()
	{
		EngineLoop.Reset();
		NetworkTransport.Shutdown();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Application.persistentDataPath);
		PlayerPrefs.DeleteAll();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		NetworkTransport.Shutdown();
	}
}
