using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

public class ServicesTests : World
{
	// The store and the ads as the main scene holds them.
	static void LayStoreAndAds()
	{
		var go = Kit.Obj("Services");
		Kit.Add<InApp>(go);
		Kit.Add<Ads>(go);
		go.SetActive(true);
	}

	// The wall clock moves on by that many milliseconds (the game's timers read nTime.Ms, the time since the start).
	static void Clock(float ms)
	{
		var start = typeof(nTime).GetField("initMs", BindingFlags.NonPublic | BindingFlags.Static);
		start.SetValue(null, (long)start.GetValue(null) - (long)(ms * 10000));
	}

	// V1: the game marks its run (CrashDetect) and finds the mark of a run that died without quitting.
	[Fact]
	public void V1_Analitics_MarksTheRunAndFindsTheCrashOfTheLastRun()
	{
		Boot();
		Assert.False(Analitics.isRunAfterCrash);
		Assert.Equal(1, PlayerPrefs.GetInt("CrashDetect"));

		EngineLoop.Reset();	// the game dies without quitting: the mark stays
		Boot();
		Assert.True(Analitics.isRunAfterCrash);

		EngineLoop.SendMessageToAll("OnApplicationQuit");
		Assert.Equal(0, PlayerPrefs.GetInt("CrashDetect"));
	}

	// V1: after 15 minutes of single play the rate box asks once; "Yes" opens the store page and marks the game rated.
	[Fact]
	public void V1_RateApp_AsksAfter15MinutesOnceRatedNeverAgain()
	{
		Play();
		// the FPS the game measured: on a busy test machine the frames' real pace is no player's, so the game's start value
		UnityEngine.Object.FindObjectOfType<Analitics>().enabled = false;
		AnaliticsFps.avarageFps = 30;
		Clock(15 * 60 * 1000 + 1000);
		for (int i = 0; i < 300 && AskBoxUI.createdCount == 0; i++)
			EngineLoop.Frame();
		var box = UnityEngine.Object.FindObjectOfType<AskBoxUI>();
		Assert.Equal("rate_txt", box.msg.text);
		Click("Yes");
		Assert.Equal(1, PlayerPrefs.GetInt("WasRated"));
		Assert.False(UnityEngine.Object.FindObjectOfType<RateApp>().enabled);
	}

	[Fact]
	public void V2_Purchases_UnpaidUntilTheStorePaysAndRewardedVideosNeverPay()
	{
		LayStoreAndAds();
		EngineLoop.Frame();
		string removeAds = GameType.InAppName(InApp.Type.RemoveAds);

		InApp.me.Buy(removeAds);
		var video = Ads.me.ShowRewardedVideo("FreeMoney", Ads.Rewarded.Type.NoAds25Min_AndFreeMoney);
		video.AddCoins = 2500;
		EngineLoop.Frames(50);
		Assert.False(PlayerPrefs.HasKey("WR"));
		Assert.True(Ads.adsNotDisabled);
		Assert.Equal(0, Money.Count);

		InApp.me.Purchased(removeAds, true);
		Assert.Equal(1, PlayerPrefs.GetInt("WR"));
		Assert.True(Ads.adsWasDisabled);
	}

	// Only the remove-ads product removes ads; restoring finds nothing on a store with no purchases.
	[Fact]
	public void V2_Purchases_OtherProductsAndRestoreLeaveAdsOn()
	{
		LayStoreAndAds();
		InApp.me.Purchased(GameType.InAppName(InApp.Type.Diamonds), true);
		InApp.me.RestorePurchases();
		Assert.True(Ads.adsNotDisabled);
	}

	// The events' catalogue as the events menu loads it (Sprint_1, Circuit_1, ...).
	static EventsData LayEvents()
	{
		return UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Missions_BCO/EventsData")).GetComponent<EventsData>();
	}

	[Fact]
	public void V3_EventsData_CompletedEventIsSavedAndLoadsBack()
	{
		var data = LayEvents();
		Assert.True(data.eventsInfo[1].isEventClosed());

		data.CompliteEvent(data.eventsInfo[0]);

		Assert.Contains("Sprint_1", PlayerPrefs.GetString("Events_new"));
		EngineLoop.Reset();
		data = LayEvents();
		Assert.True(data.eventsInfo[0].isComplite);
		Assert.False(data.eventsInfo[1].isComplite);
		Assert.False(data.eventsInfo[1].isEventClosed());
	}

	// Saves of the old game (one key per mission kind) are taken over into the new key and removed.
	[Fact]
	public void V3_EventsData_OldSavesMoveToTheNewKey()
	{
		PlayerPrefs.SetString("EventsRaces", "<Complited><Event Name=\"Circuit_1\" /></Complited>");
		var data = LayEvents();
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
		string name = "blocks-" + Guid.NewGuid().ToString("N") + ".bytes";
		string path = StreamingFile(name, writer.GetResultDataBytes());
		try
		{
			var blocks = new FileBlocks(name);
			Assert.Equal(3, blocks.itemsCount);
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
		while (clock.ElapsedMilliseconds < 10000 && !(Pool() && Pool().controls.Count > 0 && Pool().controls.TrueForAll(c => c.isLoaded())))
			EngineLoop.Frame();
		Assert.Equal(new[] { "Sedan", "Lexi" }, Pool().controls.Select(c => c.name));
		Assert.True(Pool().GetByName("Sedan").control is CarControl);
		Assert.NotSame(Resources.Load<CarControl>("Cars/Sedan"), Pool().GetByName("Sedan").control);
		Assert.Equal("Lexi", Pool().GetOrCreateByGUID("Lexi").name);
		DownloadAssetBundle.Bundle unknown = null;
		DownloadAssetBundle.DownloadByGUID("NoSuchGuid", bundle => unknown = bundle);
		Assert.Null(unknown.mainAsset);
	}

	// The links of the scene fill the pools, whichever of them wakes first.
	[Fact]
	public void V5_ControlLinks_FillThePoolsInAnyOrder()
	{
		var male = Kit.Prefab("Male", g => g.AddComponent<PlayerControl>()).GetComponent<PlayerControl>();
		var go = Kit.Obj("Controls");
		Kit.Add<ControlLinks>(Kit.Child(go, "HumanLinks"), l => l.links = new[] { new ControlLinks.Link { name = "Male", file = male, GUID = "m" } });
		Kit.Add<ControlArray>(Kit.Child(go, "Humans"), a => a.type = ControlArray.Type.Human);
		go.SetActive(true);
		var item = ControlArray.byType(ControlArray.Type.Human).GetByName("Male");
		Assert.True(item.isLoaded());
		Assert.Same(male, item.control);
	}
}
