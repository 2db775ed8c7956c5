using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

public class ServicesTests : World
{
	// V1: the game marks its run (CrashDetect) and finds the mark of a run that died without quitting.
	[Fact]
	public void V1_Analitics_MarksTheRunAndFindsTheCrashOfTheLastRun()
	{
		Boot();
		Assert.False(Analitics.isRunAfterCrash);
		Assert.Equal(1, PlayerPrefs.GetInt("CrashDetect"));

		// Reset keeps PlayerPrefs, so the mark written by the first Boot is still there for the
		// second.
		EngineLoop.Reset();	// the game dies without quitting: the mark stays
		Boot();
		Assert.True(Analitics.isRunAfterCrash);

		// Only the quit message clears the mark; without it the next start would report a crash
		// again.
		EngineLoop.SendMessageToAll("OnApplicationQuit");
		Assert.Equal(0, PlayerPrefs.GetInt("CrashDetect"));
	}

	// What the game logs while it acts.
	static List<string> Logged(Action act)
	{
		var log = new List<string>();
		// The log type is dropped, so warnings and errors land in the list as plain messages.
		Action<string, LogType> keep = (m, t) => log.Add(m);
		Debug.Logged += keep;
		act();
		Debug.Logged -= keep;
		return log;
	}

	// V2: the menu's Restore Purchases asks the store, which has nothing bought (this build shows no Remove Ads button:
	// Ads.canUseAds is off). The store's answers (its callback: no input; only a test's own call may pay): another product
	// leaves the ads on; the remove-ads product is saved and turns them off.
	[Fact]
	public void V2_Purchases_OnlyAPaidRemoveAdsTurnsTheAdsOff()
	{
		Boot();
		Assert.Contains("InApp.RestorePurchases: nothing to restore", Logged(() => Click("RestorePurchases")));
		InApp.me.Purchased(GameType.InAppName(InApp.Type.Diamonds), true);
		// The remove-ads product with false as its second argument saves nothing, so only
		// remove-ads with true turns the ads off.
		InApp.me.Purchased(GameType.InAppName(InApp.Type.RemoveAds), false);
		Assert.True(Ads.adsNotDisabled);
		Assert.False(PlayerPrefs.HasKey("WR"));

		InApp.me.Purchased(GameType.InAppName(InApp.Type.RemoveAds), true);
		Assert.Equal(1, PlayerPrefs.GetInt("WR"));
		Assert.True(Ads.adsWasDisabled);
	}

	// The events' catalogue as the menu's events page loads it (Sprint_1, Circuit_1, ...).
	static EventsData Events()
	{
		Boot();
		Click("Events");
		// The page loads the catalogue over frames; after 20 frames EventsData.me may still be
		// null and the caller fails on it.
		for (int i = 0; i < 20 && !EventsData.me; i++)
			EngineLoop.Frame();
		return EventsData.me;
	}

	// V3: an event completed (its mission's end calls it: no input) is saved, and the next start loads it back: complete,
	// and the next event open.
	[Fact]
	public void V3_EventsData_CompletedEventIsSavedAndLoadsBack()
	{
		var data = Events();
		// Before any completion the second event is closed; it opens only once the first is
		// complete.
		Assert.True(data.eventsInfo[1].isEventClosed());

		data.CompliteEvent(data.eventsInfo[0]);

		Assert.Contains("Sprint_1", PlayerPrefs.GetString("Events_new"));
		// The in-memory catalogue goes but PlayerPrefs stays, so the reload sees only what was
		// saved under "Events_new".
		EngineLoop.Reset();
		data = Events();
		Assert.True(data.eventsInfo[0].isComplite);
		Assert.False(data.eventsInfo[1].isComplite);
		Assert.False(data.eventsInfo[1].isEventClosed());
	}

	// Saves of the old game (one key per mission kind) are taken over into the new key and removed.
	[Fact]
	public void V3_EventsData_OldSavesMoveToTheNewKey()
	{
		// Set before Events() because the takeover runs when the catalogue loads.
		PlayerPrefs.SetString("EventsRaces", "<Complited><Event Name=\"Circuit_1\" /></Complited>");
		var data = Events();
		Assert.True(data.eventsInfo[1].isComplite);
		Assert.False(PlayerPrefs.HasKey("EventsRaces"));
		Assert.Contains("Circuit_1", PlayerPrefs.GetString("Events_new"));
	}

	static string StreamingFile(string name, byte[] bytes)
	{
		string path = Path.Combine(Application.streamingAssetsPath, name);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
		return path;
	}

	[Fact]
	public void V4_FileBlocks_PacksFilesAndReadsThemBack()
	{
		var writer = new FileBlocks_Writer();
		var a = new NetDataWriter();
		a.Put("first file");
		var b = new NetDataWriter();
		b.Put(12345);
		int ia = writer.AddFileBlock(a, "a"), ib = writer.AddFileBlock(b, "b");
		// A fresh name each run, so a file left behind by another run is never read.
		string name = "blocks-" + Guid.NewGuid().ToString("N") + ".bytes";
		string path = StreamingFile(name, writer.GetResultDataBytes());
		try
		{
			var blocks = new FileBlocks(name);
			// Two files added give an itemsCount of 3.
			Assert.Equal(3, blocks.itemsCount);
			// Each block is read back with the getter that matches its Put: a string for a, an int
			// for b.
			Assert.Equal("first file", blocks.LoadFileByIndex(ia).WaitLoading().GetString());
			Assert.Equal(12345, blocks.LoadFileByIndex(ib).WaitLoading().GetInt());
			blocks.Destroy();
		}
		finally { File.Delete(path); }
	}

	// The host's DownloadAssetBundle reads the shipped Bundles.xml: the car pool's cars, preloaded at the menu by their
	// GUIDs (one a second of the real clock), come from their bundle files, not from the prefabs of Resources; a mission
	// asks the pool for its car by GUID; a GUID that no bundle holds answers an empty bundle.
	[Fact]
	public void V4_AssetBundle_TheCarsComeByGuidFromTheShippedBundles()
	{
		HostScenes.Open();
		ControlArray Pool() => ControlArray.byType(ControlArray.Type.Car);
		var clock = System.Diagnostics.Stopwatch.StartNew();
		// Bounded by 10 s of the real clock, not by frames: the cars preload one a second, so
		// three need about 3 s.
		while (clock.ElapsedMilliseconds < 10000 && !(Pool() && Pool().controls.Count > 0 && Pool().controls.TrueForAll(c => c.isLoaded())))
			EngineLoop.Frame();
		Assert.Equal(new[] { "Sedan", "Lexi", "UAZ" }, Pool().controls.Select(c => c.name));
		Assert.True(Pool().GetByName("Sedan").control is CarControl);
		Assert.NotSame(Resources.Load<CarControl>("Cars/Sedan"), Pool().GetByName("Sedan").control);
		Assert.Equal("Lexi", Pool().GetOrCreateByGUID("Lexi").name);
		DownloadAssetBundle.Bundle unknown = null;
		// unknown is read right after the call, so for a GUID no bundle holds the callback has run
		// by then.
		DownloadAssetBundle.DownloadByGUID("NoSuchGuid", bundle => unknown = bundle);
		Assert.Null(unknown.mainAsset);
	}

	// V5: the links of "Misc" fill its pools: the human pool holds the Male of the human links, loaded.
	[Fact]
	public void V5_ControlLinks_FillThePools()
	{
		Boot();
		// Single fails if there is more than one ControlLinks that is not for cars.
		var links = UnityEngine.Object.FindObjectsOfType<ControlLinks>().Single(l => !l.isCars);
		var item = ControlArray.byType(ControlArray.Type.Human).GetByName("Male");
		Assert.True(item.isLoaded());
		Assert.Same(links.links[0].file, item.control);
	}
}
