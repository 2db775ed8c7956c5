using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests : World
{
	// W1: with a Deagle in hand, holding the fire button shoots: each shot spends a bullet and kicks the camera;
	// an empty magazine reloads by itself from the bullets left; a gun shot dry gives way to the best gun left.
	[Fact]
	public void W1_Firearms_FireSpendsAmmoKicksAndReloads()
	{
		var player = Play();
		var uzi = player.TakeGun(Weapone.Type.Player_Uzi, 30);	// the guns as dead men's loot hands them, with their bullets (Loot's call, no input)
		var gun = player.TakeGun(Weapone.Type.Player_Deagle, 20);
		Input.SetKey(KeyCode.Mouse1, true);
		// Holding Mouse1 opens the wheel; three frames let it show before the pick.
		EngineLoop.Frames(3);
		PickOnWheel("Player_Deagle");
		Assert.Same(gun, player.selectWeapone);
		Assert.Equal(12, gun.bulletsInMagazin);
		Input.SetKey(KeyCode.Mouse0, true);
		// The Deagle came with 20 bullets and 12 in the magazine, so stopping at 8 left means the
		// whole magazine was fired.
		for (int i = 0; i < 3000 && gun.totalBulletsCount > 8; i++)
		{
			EngineLoop.Frame();
			if (i == 10)
			{
				Assert.InRange(gun.bulletsInMagazin, 6, 11);
				// The 8 bullets outside the magazine stay untouched while it empties.
				Assert.Equal(gun.bulletsInMagazin + 8, gun.totalBulletsCount);
				Assert.True(WeaponeData.me.curSprey > 0);
			}
		}
		Assert.Equal(0, gun.bulletsInMagazin);
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frames(5);
		Assert.True(gun.isReloading());
		for (int i = 0; i < 100 && gun.isReloading(); i++)
			EngineLoop.Frame();
		// The reload can only take the 8 bullets left, not a full 12.
		Assert.Equal(8, gun.bulletsInMagazin);
		Input.SetKey(KeyCode.Mouse0, true);
		// The gun check goes first: a gun shot dry may be destroyed, and a destroyed Unity object
		// tests false.
		for (int i = 0; i < 3000 && gun && gun.totalBulletsCount > 0; i++)	// the gun fires by the real clock
			EngineLoop.Frame();
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frames(2);
		// Only the Uzi is left, so it takes the hand.
		Assert.Same(uzi, player.selectWeapone);
	}

	// W2: the user's shot (Mouse0, along the camera's aim) that reaches a man hurts him by the gun's damage times the
	// body part's factor (head 1.5, lower leg 0.5); his vest takes part of a chest hit and wears down (worn out, it comes
	// off, and a new one protects again); the man the user hurt is marked as the user's enemy.
	[Fact]
	public void W2_HitResolution_BodyPartAndVestSetTheDamageAndTheShooterIsKnown()
	{
		var player = Play();
		Buy("Ak47");
		var man = PasserBy(player, 5);
		// the traffic dresses its passers-by at random (PlayerSaveLoad.RandomView, no input): this one in a vest
		man.saveLoad.SetSelectSkin(PlayerSkin.Type.BodyArmor, PlayerSkins.me.GetGroup(PlayerSkin.Type.BodyArmor, PlayerSkins.Sex.Male).TryFindByName("vest_2"));
		Assert.Equal(2, man.armor.bodyArmorLevel);
		float Shoot(HumanBodyBones at)
		{
			float was = man.live;
			for (int i = 0; i < 4 && man.live == was; i++)	// the spread (half the body's speed in degrees, PlayerWeapons.DoShot; a standing body keeps 1.1 m/s down under gravity) can carry a shot past the thin leg
				ShootAt(man.animator.GetBoneTransform(at));
			return was - man.live;
		}
		float ak = WeaponeData.GetHumanDamage(Weapone.Type.Player_Ak47);
		// Each hit may land from 79% up to the full damage times the body part's factor.
		Assert.InRange(Shoot(HumanBodyBones.LeftLowerLeg), ak * 0.5f * 0.79f, ak * 0.5f);
		Assert.InRange(Shoot(HumanBodyBones.Head), ak * 1.5f * 0.79f, ak * 1.5f);
		// With the vest on, a chest hit passes 0.46 of the damage.
		Assert.InRange(Shoot(HumanBodyBones.Chest), ak * 0.46f * 0.79f, ak * 0.46f);
		// The vest starts at 100 and loses 0.6 of the damage, within the same 79% to 100% range.
		Assert.InRange(man.armor.bodyArmorLive, 100 - ak * 0.6f, 100 - ak * 0.6f * 0.79f);
		Assert.True(man.isMarkAsAnamyForCurUser > 0);
		// A damage of 1000 outruns any vest life.
		man.armor.GetBulletHitMul(HumanBodyBones.Chest, 1000);	// a hit that wears the vest out takes it off; a new vest protects again
		Assert.Equal(0, man.armor.bodyArmorLevel);
		man.saveLoad.SetSelectSkin(PlayerSkin.Type.BodyArmor, PlayerSkins.me.GetGroup(PlayerSkin.Type.BodyArmor, PlayerSkins.Sex.Male).TryFindByName("vest_2"));
		// The new vest again passes 0.46 of a chest hit, checked to three decimals.
		Assert.Equal(0.46f, man.armor.GetBulletHitMul(HumanBodyBones.Chest, 0), 3);
	}

	// W3: the magnet bomb thrown at a car with the fire key (the throw clip's event) sticks to it, the
	// detonator button (Q) shows, and pressing it from a safe distance blows the bomb up with the car.
	[Fact]
	public void W3_MagnetBomb_SticksToTheCarAndTheDetonatorBlowsItUp()
	{
		var player = Play();
		var bomb = Buy("Bomb");
		int bombs = bomb.totalBulletsCount;
		EngineLoop.Frames(20);
		var ahead = Cam.me.unityCam.transform.forward;
		ahead.y = 0;
		// The car is turned 90° so its side faces the player.
		var car = PoolCar(player.body_pos + ahead.normalized * 3.5f, Quaternion.LookRotation(ahead) * Quaternion.Euler(0, 90, 0));
		Hold(KeyCode.Mouse0, 1);
		for (int i = 0; i < 100 && Bomb.ListActiveBombs.Count == 0; i++)
			EngineLoop.Frame();
		Assert.Equal(bombs - 1, bomb.totalBulletsCount);
		var thrown = Bomb.ListActiveBombs.Single();
		for (int i = 0; i < 100 && thrown.transform.parent != car.body.transform; i++)
			EngineLoop.Frame();
		Assert.Same(car.body.transform, thrown.transform.parent);
		Assert.True(Bomb.isNeedShowDitonatorButUI(player.input));
		Input.SetKey(KeyCode.S, true);	// walks back off the blast
		// 22 m is taken as clear of the blast.
		for (int i = 0; i < 1000 && (player.body_pos - car.body_pos).magnitude < 22; i++)
			EngineLoop.Frame();
		Input.SetKey(KeyCode.S, false);
		Hold(KeyCode.Q, 2);
		EngineLoop.Frames(2);
		Assert.True(car.isDead);
		Assert.Empty(Bomb.ListActiveBombs);
		Assert.Equal(85, player.live);
	}

	// W6: an armed passer-by whom the user shoots dead drops his gun as loot with his bullets; the player who walks
	// onto it takes the gun, and the loot goes; an aspirin loot heals by its count (15), up to 100.
	[Fact]
	public void W6_Loot_DeadManDropsHisGunThePlayerPicksItUpAspirinHeals()
	{
		var player = Play();
		Buy("Ak47");
		var man = PasserBy(player, 5);
		var uzi = man.TakeGun(Weapone.Type.Player_Uzi, 40);	// as a man arms himself to fight (AI_Attack_System.GivePlayerWeapon, no input)
		man.SetSelectWeapone(uzi);
		for (int i = 0; i < 6 && man.isAlive; i++)
			ShootAt(man.animator.GetBoneTransform(HumanBodyBones.Head));
		Assert.True(man.isDead);
		var loot = Created.me.Loots.GetComponentInChildren<Loot>();
		Assert.Equal(Weapone.Type.Player_Uzi, loot.weponeType);
		// The dropped gun leaves the dead man's weapons.
		Assert.Null(man.GetWeapone(Weapone.Type.Player_Uzi));
		WalkOnto(loot);
		Assert.Equal(40, player.GetWeapone(Weapone.Type.Player_Uzi).totalBulletsCount);
		Assert.False(loot.gameObject.activeSelf);

		player.SetLive(40);	// the user, hurt in a fight (no input)
		// a dead police officer drops an aspirin box (AI_Police.OnDead, no input)
		var aspirin = LootGlobalData.me.TryCreateOne(new LootGlobalData.InitData { lootType = Loot.Type.Aspirine, setBulletsCount = 15, setPos = player.body_pos + player.body_dir * 3 }, null);
		WalkOnto(aspirin);
		// 40 + 15 = 55, under the cap of 100.
		Assert.Equal(55, player.live);
		Assert.Empty(errors);	// the box's take particles played
	}

	// W10: the HUD's weapon button shows the gun in hand with its magazine and the bullets left; shots widen
	// the crosshair.
	[Fact]
	public void W10_WeaponeHud_ShowsTheAmmoAndShotsWidenTheCrosshair()
	{
		Play();
		var gun = Buy("Deagle");
		EngineLoop.Frames(5);
		var item = WeaponeUI_Tool.me.mainItem;
		// The Deagle's magazine holds 12; the second count shows the bullets outside it.
		Assert.Equal("12", item.count.text);
		Assert.Equal((gun.totalBulletsCount - 12).ToString(), item.count2.text);
		// The crosshair's right arm at rest, before any spread.
		float calm = WeaponePointer_UI.me.moveRight.anchoredPosition.x;
		Input.SetKey(KeyCode.Mouse0, true);
		EngineLoop.Frames(12);
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frames(2);
		Assert.Equal(gun.bulletsInMagazin.ToString(), item.count.text);
		Assert.NotEqual("12", item.count.text);
		Assert.True(WeaponePointer_UI.me.moveRight.anchoredPosition.x > calm);
	}

	// W8: the menu's gun shop lists the guns; Take on one without the diamonds sells nothing, with them it pays the
	// price, puts the gun in the player's hand and goes back to the game.
	[Fact]
	public void W8_GunShop_TakePaysAndArmsThePlayer()
	{
		var player = Play();
		// With no diamonds, Take sells nothing and the menu moves to the diamond shop.
		Take("Ak47");
		Assert.Null(player.GetWeapone(Weapone.Type.Player_Ak47));

		// One diamond over the price, so exactly 1 is left after paying.
		Diamonds.Add(Nuligine.me.weapones.ak47.cost + 1, "test");	// the user's diamonds, saved from earlier play
		Take("Ak47", true);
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
		var uzi = Buy("Uzi");
		Buy("Deagle");
		Assert.NotSame(uzi, player.selectWeapone);
		Input.SetKey(KeyCode.Mouse1, true);
		EngineLoop.Frames(3);
		Assert.True(WeaponeSelect.isStartSelect);
		// The game stays paused for as long as the wheel is open.
		Assert.Equal(0, Time.timeScale);
		PickOnWheel("Player_Uzi");
		Assert.False(WeaponeSelect.isStartSelect);
		Assert.Equal(1, Time.timeScale);
		Assert.Same(uzi, player.selectWeapone);
	}

	// W7: the guns the player owns are saved (PlayerPrefs "ownWeapone", Base64 XML) when one is bought, and the
	// next game gives them back with their bullets, the selected one in hand.
	[Fact]
	public void W7_OwnedWeapones_SavedAndGivenBackNextGame()
	{
		Play();
		int bullets = Buy("Uzi").totalBulletsCount;
		var xml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("ownWeapone")));
		Assert.Contains("select=\"Player_Uzi\"", xml);
		Assert.Contains("type=\"Player_Uzi\" bulletsCount=\"" + bullets + "\"", xml);

		// The reset stands for quitting, so the next Play loads only what PlayerPrefs kept.
		EngineLoop.Reset();
		var player = Play();
		var again = player.GetWeapone(Weapone.Type.Player_Uzi);
		Assert.Equal(bullets, again.totalBulletsCount);
		Assert.Same(again, player.selectWeapone);
	}

	// W4: in the combat race (the menu's Events, its fourth tile Fire_1) the car that drives through the fire zone
	// gets its kit; Mouse0 fires a rocket off its launcher; LeftShift's nitro doubles the engine for 2.5 s; LeftControl
	// drops a mine that waits while its layer drives off it, then blows up under the next car onto it (this one, backing).
	[Fact]
	public void W4_CarCombatKit_TheFireZoneArmsTheCarRocketNitroAndMineByTheKeys()
	{
		var player = Play();
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frame();
		// a tile not yet open wants three presses, here at once (in a process younger than a second of the real clock
		// the tile forgets one press each frame)
		for (int i = 0; i < 3; i++)
			Click("Event#4");
		for (int i = 0; i < 3000 && !(Race.cur && player.parent_control && !InputControl.firstUser.buts.isInputBlocked); i++)
		{
			EngineLoop.Frame();
			System.Threading.Thread.Sleep(2);	// the screen's fade and the start wait on the real clock
		}
		var car = (CarControl)player.parent_control;
		Input.SetKey(KeyCode.W, true);
		for (int i = 0; i < 500 && !RaceFireZone.isOpened; i++)
			EngineLoop.Frame();
		Input.SetKey(KeyCode.W, false);
		var rocket = car.GetWeapone(Weapone.Type.CarRocket);
		var nitro = car.GetWeapone(Weapone.Type.CarAzot);
		// The fire zone's kit: 2 rockets, 4 mines and 5 nitro charges.
		Assert.Equal(2, rocket.totalBulletsCount);
		Assert.Equal(4, car.GetWeapone(Weapone.Type.CarMine).totalBulletsCount);
		Assert.Equal(5, nitro.totalBulletsCount);

		Hold(KeyCode.Mouse0, 1);
		Assert.Equal(1, rocket.totalBulletsCount);
		var shell = UnityEngine.Object.FindObjectsOfType<WeaponRoket>().OrderBy(r => (r.transform.position - car.body_pos).magnitude).First();
		Hold(KeyCode.LeftShift, 1);
		Assert.Equal(2, car.azot_mul);
		Assert.Equal(4, nitro.totalBulletsCount);
		var laid = WeaponMine.mines.FindAll(m => m.gameObject.activeSelf);
		Hold(KeyCode.LeftControl, 1);
		// Mines laid before this press are left out, so the one nearest the car is the one just
		// dropped.
		var mine = WeaponMine.mines.Where(m => m.gameObject.activeSelf && !laid.Contains(m)).OrderBy(m => (m.transform.position - car.body_pos).magnitude).First();	// (the bot may drop one in the same frame)
		// The mine lands under the car, within 1.5 m of it.
		Assert.True((mine.transform.position - car.body_pos).magnitude < 1.5f);
		float full = car.live;
		// Counts the frames with nitro on, starting with those already spent in the holds above.
		int boosted = 4;
		Input.SetKey(KeyCode.S, true);	// brakes, then backs onto the mine
		for (int i = 0; i < 600 && mine.gameObject.activeSelf; i++)
		{
			boosted += car.azot_mul == 2 ? 1 : 0;
			EngineLoop.Frame();
			Assert.True(car.live == full || !mine.gameObject.activeSelf);	// not while over it, nor while driving off
		}
		Input.SetKey(KeyCode.S, false);
		Assert.False(mine.gameObject.activeSelf);
		// The mine costs at least 15 health but leaves the car alive.
		Assert.InRange(car.live, 1, full - 15);
		// By now the rocket has flown more than 50 m off.
		Assert.True((shell.transform.position - car.body_pos).magnitude > 50);
		for (int i = 0; i < 200 && car.azot_mul == 2; i++, boosted++)
			EngineLoop.Frame();
		// Each frame is counted as one fixed step: at 0.02 s a step, 125 to 150 boosted frames
		// pass.
		Assert.InRange(boosted * Time.fixedDeltaTime, 2.5f, 3);
		Assert.Empty(errors);
	}

	// W4: a racer's homing rocket flies to the car it aims at and takes 36 of its health. The racer bots fire so
	// (AI_Race_FireTo aims, WeaponeRocket1.UpdateAi fires; no input), here at a car of the pool 25 m ahead.
	[Fact]
	public void W4_HomingRocket_FliesToTheCarItAimsAtAndTakes36()
	{
		var player = Play();
		var shooter = PoolCar(player.body_pos + new Vector3(4, 0.6f, 0), Quaternion.identity);
		var target = PoolCar(player.body_pos + new Vector3(8, 0.6f, 25), Quaternion.identity, "Lexi");
		var rockets = (WeaponeRocket1)shooter.tr_view.Find("Weapone_Rocket").GetComponent<WeaponeSetup>().Create();
		rockets.FillFull();
		rockets.to_fire = target;
		float live = target.live;
		// FillFull gives 2 rockets, so the loop runs until the first one is off.
		for (int i = 0; i < 100 && rockets.totalBulletsCount == 2; i++)
		{
			rockets.Fire();	// each update, as the bot's AI does; no sooner than 0.8 s of game time
			EngineLoop.Frame();
		}
		Assert.Equal(1, rockets.totalBulletsCount);
		for (int i = 0; i < 150 && target.live == live; i++)
			EngineLoop.Frame();
		// The homing hit takes 36 health, checked to three decimals.
		Assert.Equal(live - 36, target.live, 3);
	}

	// W11: a car that the user drives (E gets him in, W) into the city's hydrant breaks it: the hydrant goes, its
	// broken parts take its place, and the car loses some health for the hit.
	[Fact]
	public void W11_Destruction_ACarDrivenIntoTheHydrantBreaksIt()
	{
		var player = Play();
		var hydrant = UnityEngine.Object.FindObjectOfType<Destruction>();
		var stood = hydrant.transform.position;
		// The car stands 3 m beside the player and 0.5 m up, facing the hydrant level.
		var at = player.body_pos + new Vector3(3, 0.5f, 0);
		var to = stood - at;
		to.y = 0;
		var car = PoolCar(at, Quaternion.LookRotation(to));
		Hold(KeyCode.E, 1);
		for (int i = 0; i < 600 && player.InCar.carState != PlayerInCar.CarState.InCar; i++)
			EngineLoop.Frame();
		Assert.Same(car, player.parent_control);
		Input.SetKey(KeyCode.W, true);
		// A destroyed hydrant tests false, which ends the drive.
		for (int i = 0; i < 300 && hydrant; i++)
			EngineLoop.Frame();
		Input.SetKey(KeyCode.W, false);
		Assert.False(hydrant);
		var broken = UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == "HydrantBroken(Clone)");
		Assert.Equal(2, broken.GetComponentsInChildren<Rigidbody>().Length);
		// The broken parts spawn within 1 cm of where the hydrant stood.
		Assert.True(Vector3.Distance(broken.position, stood) < 0.01f);
		// The crash leaves the car between 50 and 84 health.
		Assert.InRange(car.live, 50, 84);
		Assert.Empty(errors);
	}

	// W11: a bullet (the user's Ak47, Mouse0 aimed at it) breaks the hydrant too: its broken parts take its place.
	[Fact]
	public void W11_Destruction_AShotBreaksTheHydrant()
	{
		Play();
		Buy("Ak47");
		var hydrant = UnityEngine.Object.FindObjectOfType<Destruction>();
		// Aimed 0.5 m above the base so the shot reaches the hydrant's body.
		ShootAt(hydrant.transform, 0.5f);
		Assert.False(hydrant);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "HydrantBroken(Clone)");
	}

	// The menu's gun shop (Escape, But_Gun): Take on the gun of that name, as the user reads the list.
	static void Take(string gun, bool fromShop = false)
	{
		Hold(KeyCode.Escape, 1);
		if (fromShop)
			Click("Back");	// the menu opens on the diamond shop that too little money asked for
		Click("But_Gun");
		EngineLoop.Frame();
		var takes = UnityEngine.Object.FindObjectsOfType<MenuPress>().Where(b => b.name == "Take").ToList();
		// Click names are 1-based, hence the +1; a gun missing from the list gives FindIndex -1
		// and so "Take#0".
		Click("Take#" + (takes.FindIndex(b => b.GetComponentInParent<GunShop_Item>().car_name.text == gun) + 1));
		EngineLoop.Frame();
	}

	// The gun bought in the gun shop with the user's diamonds (saved from earlier play): in hand, full.
	static Weapone Buy(string gun)
	{
		var info = Nuligine.me.weapones.humanWeapones.Single(w => w.name == gun);
		Diamonds.Add(info.cost, "test");
		Take(gun);
		Assert.Equal(info.type, PlayerControl.curPlyaer.selectWeapone.type);
		return PlayerControl.curPlyaer.selectWeapone;
	}

	// A passer-by of the traffic's pool standing that far ahead of the camera (the traffic places him; no input).
	static PlayerControl PasserBy(PlayerControl player, float metres)
	{
		var man = (PlayerControl)ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName("Male").control;
		var ahead = Cam.me.unityCam.transform.forward;
		ahead.y = 0;
		man.SetPosAndRot(player.body_pos + ahead.normalized * metres, Quaternion.identity);
		EngineLoop.Frames(5);
		return man;
	}

	// A car of the traffic's pool parked there (the traffic places it; no input).
	static CarControl PoolCar(Vector3 pos, Quaternion rot, string name = "Sedan")
	{
		var car = (CarControl)ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName(name).control;
		car.SetPosAndRot(pos, rot);
		EngineLoop.Frames(5);
		return car;
	}

	// The mouse turns the camera towards the point (yaw and pitch); true once it looks there.
	static bool Turn(Vector3 at)
	{
		var cam = Cam.me.unityCam.transform;
		var to = at - cam.position;
		var f = cam.forward;
		float yaw = Vector3.SignedAngle(new Vector3(f.x, 0, f.z), new Vector3(to.x, 0, to.z), Vector3.up);
		// Pitch is the target's elevation minus the camera's, taken from the vertical part of its
		// unit forward.
		float pitch = (float)(Math.Atan2(to.y, new Vector2(to.x, to.z).magnitude) - Math.Asin(f.y)) * Mathf.Rad2Deg;
		// The mouse moves 0.2 per degree of error, clamped to ±1: 3° gives 0.6, while 10°
		// saturates at 1.
		Input.SetAxis("Mouse X", Mathf.Clamp(yaw * 0.2f, -1, 1));
		Input.SetAxis("Mouse Y", Mathf.Clamp(pitch * 0.2f, -1, 1));
		// The view counts as aimed within 0.2° on both axes.
		return Mathf.Abs(yaw) < 0.2f && Mathf.Abs(pitch) < 0.2f;
	}

	// Aims the gun in hand with the mouse at that point (or that far above it) and, once the aim holds, fires one shot
	// (Mouse0 until the magazine drops).
	static void ShootAt(Transform at, float up = 0)
	{
		var gun = PlayerControl.curPlyaer.selectWeapone;
		int mag = gun.bulletsInMagazin, still = 0;
		// The loop ends once the magazine drops by one, so each call spends exactly one shot, or
		// gives up after 300 frames.
		for (int i = 0; i < 300 && gun.bulletsInMagazin == mag; i++)
		{
			still = Turn(at.position + Vector3.up * up) ? still + 1 : 0;
			// Fire is held only after the aim has stayed on the point four frames in a row; any
			// frame off target resets the count, so a turn still settling never fires.
			Input.SetKey(KeyCode.Mouse0, still > 3);
			EngineLoop.Frame();
		}
		Input.SetKey(KeyCode.Mouse0, false);
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse Y", 0);
		// Ten idle frames let the hit land and the health settle before the caller reads it.
		EngineLoop.Frames(10);
	}

	// The player turns to the loot and walks (W) onto it until it is taken.
	static void WalkOnto(Loot loot)
	{
		// A taken loot goes inactive, which ends the walk.
		for (int i = 0; i < 500 && loot.gameObject.activeSelf; i++)
		{
			Turn(loot.transform.position);
			Input.SetKey(KeyCode.W, true);
			EngineLoop.Frame();
		}
		Input.SetKey(KeyCode.W, false);
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse Y", 0);
		EngineLoop.Frame();
	}
}
