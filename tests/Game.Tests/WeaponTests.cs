using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class WeaponTests : World
{
	readonly ITestOutputHelper output;

	public WeaponTests(ITestOutputHelper output)
	{
		this.output = output;
	}

	// W1: with a Deagle in hand, holding the fire button shoots: each shot spends a bullet and kicks the camera;
	// an empty magazine reloads by itself from the bullets left; a gun shot dry gives way to the best gun left.
	[Fact]
	public void W1_Firearms_FireSpendsAmmoKicksAndReloads()
	{
		var player = Play();
		var uzi = player.TakeGun(Weapone.Type.Player_Uzi, 30, false);
		var gun = player.TakeGun(Weapone.Type.Player_Deagle, 20, false);
		player.SetSelectWeapone(gun);
		EngineLoop.Frames(5);
		Assert.Equal(12, gun.bulletsInMagazin);
		Input.SetKey(KeyCode.Mouse0, true);
		for (int i = 0; i < 3000 && gun.totalBulletsCount > 8; i++)
		{
			EngineLoop.Frame();
			if (i == 10)
			{
				Assert.InRange(gun.bulletsInMagazin, 6, 11);
				Assert.Equal(gun.bulletsInMagazin + 8, gun.totalBulletsCount);
				Assert.True(WeaponeData.me.curSprey > 0);
			}
		}
		Assert.Equal(0, gun.bulletsInMagazin);
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frames(5);
		Assert.True(gun.isReloading());
		EngineLoop.Frames(60);
		Assert.Equal(8, gun.bulletsInMagazin);
		Assert.False(gun.isReloading());
		Input.SetKey(KeyCode.Mouse0, true);
		for (int i = 0; i < 3000 && gun && gun.totalBulletsCount > 0; i++)	// the gun fires by the real clock
			EngineLoop.Frame();
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frames(2);
		Assert.Same(uzi, player.selectWeapone);
	}

	// W2: a bullet that reaches a human hurts by the gun's damage times the body part's factor (head 1.5, lower
	// leg 0.5); a vest takes part of a chest hit and wears down; the one who shot is remembered as the enemy.
	[Fact]
	public void W2_HitResolution_BodyPartAndVestSetTheDamageAndTheShooterIsKnown()
	{
		var player = Play();
		var shooter = (PlayerControl)ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName("Male").control;
		shooter.SetPosAndRot(player.body_pos + player.body_rot * new Vector3(0, 0, 10), Quaternion.identity);
		EngineLoop.Frames(2);
		var who = WhoKill.Init(shooter, Weapone.Type.Player_Ak47);
		float Shoot(HumanBodyBones at)
		{
			float was = player.live;
			Vector3 from = shooter.body_pos + new Vector3(0, 1.5f, 0), to = player.animator.GetBoneTransform(at).position;
			Shots.me.Add(from, (to - from).normalized, 715, 8, who, Weapone.Type.Player_Ak47);
			return was - player.live;
		}
		float ak = WeaponeData.GetHumanDamage(Weapone.Type.Player_Ak47);
		Assert.InRange(Shoot(HumanBodyBones.Head), ak * 1.5f * 0.79f, ak * 1.5f);
		Assert.InRange(Shoot(HumanBodyBones.LeftLowerLeg), ak * 0.5f * 0.79f, ak * 0.5f);
		player.armor.bodyArmorLevel = 2;
		Assert.InRange(Shoot(HumanBodyBones.Chest), ak * 0.46f * 0.79f, ak * 0.46f);
		Assert.InRange(player.armor.bodyArmorLive, 100 - ak * 0.6f, 100 - ak * 0.6f * 0.79f);
		Assert.True(shooter.isMarkAsAnamyForCurUser > 0);
	}

	// W3: the magnet bomb thrown at a car with the fire key (the throw clip's event) sticks to it, the
	// detonator button (Q) shows, and pressing it from a safe distance blows the bomb up with the car.
	[Fact]
	public void W3_MagnetBomb_SticksToTheCarAndTheDetonatorBlowsItUp()
	{
		var player = Play();
		var bomb = player.TakeGun(Weapone.Type.Player_BombMagnet, 2, false);
		player.SetSelectWeapone(bomb);
		EngineLoop.Frames(20);
		var ahead = Cam.me.unityCam.transform.forward;
		ahead.y = 0;
		var car = CarWorld.Car(player.body_pos + ahead.normalized * 3.5f, Quaternion.LookRotation(ahead).eulerAngles.y + 90);
		EngineLoop.Frames(5);
		Hold(KeyCode.Mouse0, 1);
		for (int i = 0; i < 100 && Bomb.ListActiveBombs.Count == 0; i++)
			EngineLoop.Frame();
		Assert.Equal(1, bomb.totalBulletsCount);
		EngineLoop.Frames(30);
		var thrown = Bomb.ListActiveBombs.Single();
		Assert.Same(car.body.transform, thrown.transform.parent);
		Assert.True(Bomb.isNeedShowDitonatorButUI(player.input));
		player.SetPosAndRot(player.body_pos - ahead.normalized * 25, player.body_rot);
		EngineLoop.Frames(2);
		Input.SetKey(KeyCode.Q, true);
		EngineLoop.Frames(2);
		Input.SetKey(KeyCode.Q, false);
		EngineLoop.Frames(2);
		Assert.True(car.isDead);
		Assert.Empty(Bomb.ListActiveBombs);
	}

	// W6: an armed passer-by who dies drops his gun as loot with his bullets; the player who walks onto it
	// takes the gun, and the loot goes; an aspirin loot heals.
	[Fact]
	public void W6_Loot_DeadManDropsHisGunThePlayerPicksItUpAspirinHeals()
	{
		var player = Play();
		var man = (PlayerControl)ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName("Male").control;
		man.SetPosAndRot(player.body_pos + new Vector3(0, 0, 6), Quaternion.identity);
		var uzi = man.TakeGun(Weapone.Type.Player_Uzi, 40, false);
		man.SetSelectWeapone(uzi);
		EngineLoop.Frames(2);
		man.SetLive(0);
		var loot = Created.me.Loots.GetComponentInChildren<Loot>();
		Assert.Equal(Weapone.Type.Player_Uzi, loot.weponeType);
		Assert.Null(man.GetWeapone(Weapone.Type.Player_Uzi));
		player.SetPosAndRot(loot.transform.position, player.body_rot);
		EngineLoop.Frames(3);
		Assert.Equal(uzi.totalBulletsCount, player.GetWeapone(Weapone.Type.Player_Uzi).totalBulletsCount);
		Assert.False(loot.gameObject.activeSelf);

		player.SetLive(40);
		var aspirin = LootGlobalData.me.TryCreateOne(new LootGlobalData.InitData { lootType = Loot.Type.Aspirine, setBulletsCount = 15, setPos = player.body_pos + new Vector3(3, 0, 0) }, null);
		player.SetPosAndRot(aspirin.transform.position, player.body_rot);
		EngineLoop.Frames(3);
		Assert.Equal(55, player.live);
		Assert.Empty(errors);	// the box's take particles played
	}

	// W10: the HUD's weapon button shows the gun in hand with its magazine and the bullets left; shots widen
	// the crosshair.
	[Fact]
	public void W10_WeaponeHud_ShowsTheAmmoAndShotsWidenTheCrosshair()
	{
		var player = Play();
		var uzi = player.TakeGun(Weapone.Type.Player_Uzi, 30, false);
		var gun = player.TakeGun(Weapone.Type.Player_Deagle, 20, false);
		player.SetSelectWeapone(gun);
		EngineLoop.Frames(5);
		var item = WeaponeUI_Tool.me.mainItem;
		Assert.Equal("12", item.count.text);
		Assert.Equal("8", item.count2.text);
		float calm = WeaponePointer_UI.me.moveRight.anchoredPosition.x;
		Input.SetKey(KeyCode.Mouse0, true);
		EngineLoop.Frames(12);
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frames(2);
		Assert.Equal(gun.bulletsInMagazin.ToString(), item.count.text);
		Assert.NotEqual("12", item.count.text);
		Assert.True(WeaponePointer_UI.me.moveRight.anchoredPosition.x > calm);
	}

	// W8: the menu's gun shop lists the guns; Take on one without the diamonds sells nothing, with them it pays the price, puts the gun in the player's hand and goes back to the game.
	[Fact]
	public void W8_GunShop_TakePaysAndArmsThePlayer()
	{
		var player = Play();
		var ak = Nuligine.me.weapones.ak47;
		Hold(KeyCode.Escape, 1);
		Click("But_Gun");
		EngineLoop.Frame();
		var item = UnityEngine.Object.FindObjectsOfType<GunShop_Item>().Single(i => i.car_name.text == "Ak47");
		item.take.MakeActive(true);
		EngineLoop.Frame();
		Assert.Null(player.GetWeapone(Weapone.Type.Player_Ak47));

		Diamonds.Add(ak.cost + 1, "test");
		Hold(KeyCode.Escape, 1);
		Click("But_Gun");
		EngineLoop.Frame();
		item.take.MakeActive(true);
		EngineLoop.Frame();
		Assert.Same(player.GetWeapone(Weapone.Type.Player_Ak47), player.selectWeapone);
		Assert.Equal(1, Diamonds.Count);
		Assert.False(MenuEsc.me);
	}

	// W9: holding the weapon button (right mouse) opens the radial quick menu and pauses the game; the mouse
	// moved towards an owned gun's slot picks it, and letting go closes the menu with that gun in hand.
	[Fact]
	public void W9_RadialMenu_HoldingTheWeaponButtonPausesTheGameAndSwitchesTheGun()
	{
		var player = Play();
		player.SetSelectWeapone(player.TakeGun(Weapone.Type.Player_Uzi, 50, false));
		var deagle = player.TakeGun(Weapone.Type.Player_Deagle, 10, false);
		Assert.NotSame(deagle, player.selectWeapone);
		Input.SetKey(KeyCode.Mouse1, true);
		EngineLoop.Frames(3);
		Assert.True(WeaponeSelect.isStartSelect);
		Assert.Equal(0, Time.timeScale);
		PickOnWheel("Player_Deagle");
		Assert.False(WeaponeSelect.isStartSelect);
		Assert.Equal(1, Time.timeScale);
		Assert.Same(deagle, player.selectWeapone);
	}

	// W7: the guns the player owns are saved (PlayerPrefs "ownWeapone", Base64 XML) when one is taken, and the
	// next game gives them back with their bullets, the selected one in hand.
	[Fact]
	public void W7_OwnedWeapones_SavedAndGivenBackNextGame()
	{
		var player = Play();
		var uzi = player.TakeGun(Weapone.Type.Player_Uzi, 50, false);
		player.SetSelectWeapone(uzi);
		var xml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("ownWeapone")));
		Assert.Contains("select=\"Player_Uzi\"", xml);
		Assert.Contains("type=\"Player_Uzi\" bulletsCount=\"50\"", xml);

		EngineLoop.Reset();
		player = Play();
		var again = player.GetWeapone(Weapone.Type.Player_Uzi);
		Assert.Equal(50, again.totalBulletsCount);
		Assert.Same(again, player.selectWeapone);
	}

	// W4: a race car's homing rocket flies to the car it aims at and takes 36 of its health; a dropped mine
	// waits until its layer has driven off, then blows up under the next car; nitro doubles the engine for 2.5 s.
	[Fact]
	public void W4_CarCombatKit_RocketHitsTheTargetMineBlowsUpUnderTheNextCarNitroBoosts()
	{
		var shooter = CarWorld.Car();
		var target = CarWorld.Car(new Vector3(0, 0, 25));
		EngineLoop.Frames(45);
		var rockets = CarWorld.Weapone<WeaponeRocket1>(shooter, "Weapone_Rocket");
		rockets.FillFull();
		Assert.Equal(2, rockets.totalBulletsCount);
		rockets.to_fire = target;
		rockets.Fire();
		Assert.Equal(1, rockets.totalBulletsCount);
		EngineLoop.Frames(120);
		Assert.Equal(85 - 36, target.live, 3);

		var mines = CarWorld.Weapone<WeaponeMine1>(shooter, "Weapone_Mine");
		mines.FillFull();
		EngineLoop.Frames(50);
		mines.Fire();
		Assert.Equal(3, mines.totalBulletsCount);
		EngineLoop.Frames(2);
		shooter.SetPosAndRot(new Vector3(20, 0, 0), Quaternion.identity);
		EngineLoop.Frames(2);
		var next = CarWorld.Car(new Vector3(0, 0, 0.5f));
		EngineLoop.Frames(2);
		Assert.True(next.live < 60);
		Assert.Equal(85, shooter.live);

		var nitro = (WeaponeAzot1)WeaponeAzot1.FillNitro(shooter);
		Assert.Equal(5, nitro.totalBulletsCount);
		nitro.FireAzotPressed();
		EngineLoop.Frames(10);
		Assert.Equal(2, shooter.azot_mul);
		Assert.Equal(4, nitro.totalBulletsCount);
		EngineLoop.Frames(150);
		Assert.Equal(1, shooter.azot_mul);
		Assert.Empty(errors);
	}

	// W11: a car that runs into the city's hydrant breaks it: the hydrant goes, its broken parts take its place,
	// and the car loses some health for the hit; a blast breaks a prop and throws its pieces; a light knock does not.
	[Fact]
	public void W11_Destruction_CarBreaksThePropAndABlastThrowsThePieces()
	{
		CarWorld.Game();
		var hydrant = UnityEngine.Object.FindObjectOfType<Destruction>();
		var car = CarWorld.Car(hydrant.transform.position + new Vector3(-8, 0.1f, 0), 90);
		EngineLoop.Frames(10);
		car.body.velocity = new Vector3(10, 0, 0);
		for (int i = 0; i < 60 && hydrant; i++)
			EngineLoop.Frame();
		Assert.False(hydrant);
		var pieces = Broken("Hydrant").GetComponentsInChildren<Rigidbody>();
		Assert.Equal(2, pieces.Length);
		Assert.True(car.live < 85);

		var at = car.body.position + new Vector3(0, 0.4f, 10);
		var box = Prop("Box", at);
		var hit = new ImpactHandler.Data { impVal = 20, pos = at };
		box.Impact(ref hit);
		Assert.True(box);
		hPhysics.Explosion(at + new Vector3(1, 0, 0), 10, default(WhoKill));
		EngineLoop.Frames(2);
		Assert.False(box);
		var thrown = Broken("Box").GetComponent<Rigidbody>();
		Assert.True(thrown.velocity.x < -0.1f);
		Assert.Empty(errors);
	}

	// The broken pieces that took the prop's place.
	static Transform Broken(string prop) => UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == prop + "Broken(Clone)" || t.name == prop + "_Broken(Clone)");

	static Destruction Prop(string name, Vector3 pos)
	{
		var broken = Kit.Prefab(name + "_Broken", g =>
		{
			g.AddComponent<BoxCollider>();
			g.AddComponent<Rigidbody>().mass = 20;
		});
		var go = new GameObject(name);
		go.transform.position = pos;
		go.AddComponent<BoxCollider>();
		var prop = go.AddComponent<Destruction>();
		prop.DestroedObject = broken;
		return prop;
	}
}
