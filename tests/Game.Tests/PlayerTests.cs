using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The player's jobs (P1-P19) on a game started as the player starts it (World.Play): the user's human "Male"
// stands at home in the city; other humans come from the same pool.
public class PlayerTests : World
{
	// The game started as the player starts it; what went wrong before the player stood in the city is not ours.
	PlayerControl Game()
	{
		var player = Play();
		// Errors logged while the game was starting are dropped, so NoErrors only judges what the
		// test itself does.
		errors.Clear();
		return player;
	}

	/// <summary>
	/// The failure message lists every error that was collected.
	/// </summary>
	void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

	// Another human from the people's pool, standing at pos (no input: nobody drives it).
	static PlayerControl Human(Vector3 pos)
	{
		// GetOrCreateByName may hand back a human from the cache (see P12), so the position is
		// always set here.
		var human = (PlayerControl)ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName("Male").control;
		human.SetPosAndRot(pos, Quaternion.identity);
		return human;
	}

	static ImpactHandler.Data Hit(ImpactHandler.Type type, Control from, Vector3 pos, float damage, float impulse = 0)
	{
		// from may be null, as it is for the crash in P6.
		return new ImpactHandler.Data { type = type, pos = pos, dir = Vector3.forward, impVal = impulse, humanDamage = damage, who = WhoKill.Init(from), from = from };
	}

	// P1: the user's human wakes with its fists selected and a head, plays with root motion and is named for the
	// saves; a human given back to the pool hides its body far below the city.
	[Fact]
	public void P1_OnFootController_UserHumanWakesArmedAndPooledHumansHide()
	{
		var player = Game();
		Assert.IsType<PlayerWeaponeHand>(player.selectWeapone);
		Assert.True(player.GetComponent<PlayerHead>());
		Assert.True(player.animator.applyRootMotion);
		Assert.Equal("Male", PlayerControl.curPlayerPrefabName);

		var other = Human(player.body_pos + new Vector3(5, 0, 0));
		other.GetComponent<TrafficItem>().MoveToCache();
		Assert.False(other.gameObject.activeSelf);
		// A pooled human's body is parked at y = -5000, far below the city.
		Assert.Equal(-5000, other.animator.transform.position.y);
		NoErrors();
	}

	// P2: W runs along the camera (move_y 4), with Shift it walks (move_y 1, slower), D turns the body to the
	// camera's right; a human dropped from 20 m flies (FlyDown 1, then 2 past -11.5 m/s, whose clip drops him into
	// the ragdoll) and lands on the ground.
	[Fact]
	public void P2_WalkRunFall_StickMovesTheBodyAndAnimatorAndAFallLands()
	{
		var player = Game();
		var start = player.body_pos;
		Input.SetKey(KeyCode.W, true);
		EngineLoop.Frames(50);
		Assert.Equal(4, player.animator.GetFloat("move_y"), 2);
		Assert.True(player.animator.GetBool("now_move"));
		float run = (player.body_pos - start).magnitude;
		// At least 90% of the distance run lies along the camera's forward direction.
		Assert.True(Vector3.Dot(player.body_pos - start, player.cur_cam_dir * Vector3.forward) > run * 0.9f);
		Input.SetKey(KeyCode.LeftShift, true);
		// The walk is measured only after 30 frames, so the change from running does not count
		// towards it.
		EngineLoop.Frames(30);
		var walkStart = player.body_pos;
		EngineLoop.Frames(50);
		Assert.Equal(1, player.animator.GetFloat("move_y"), 2);
		// Over the same 50 frames, walking must cover less than half of the running distance.
		Assert.True((player.body_pos - walkStart).magnitude < run / 2);
		Input.SetKey(KeyCode.LeftShift, false);
		Input.SetKey(KeyCode.W, false);
		Input.SetKey(KeyCode.D, true);
		EngineLoop.Frames(50);
		Input.SetKey(KeyCode.D, false);
		// Holding D leaves the body within 30 degrees of the camera's right.
		Assert.True(Quaternion.Angle(player.body_rot, player.cur_cam_dir * Quaternion.Euler(0, 90, 0)) < 30);

		player.SetPosAndRot(player.body_pos + new Vector3(0, 20, 0), player.body_rot);
		EngineLoop.Frames(30);
		Assert.Equal(1, player.animator.GetInteger("FlyDown"));
		EngineLoop.Frames(35);
		Assert.Equal(2, player.animator.GetInteger("FlyDown"));
		EngineLoop.Frames(25);
		Assert.True(player.ragdoll.isRagdolled);	// the fall's clip turned him into the ragdoll
		EngineLoop.Frames(35);
		Assert.InRange(player.body_pos.y, -1.1f, 0.2f);
	}

	// P5: a shot from another human takes its damage off the player's life, flashes the blood overlay, turns the
	// hit-direction arrow on and marks the shooter as the player's enemy; the player's blows on that human put a
	// life-lost icon over it, and the killing blow a dead icon, the dead mark on the minimap and its ragdoll.
	[Fact]
	public void P5_Damage_ShotHurtsThePlayerOnTheHudAndTheKillShowsOverTheVictim()
	{
		var player = Game();
		var other = Human(player.body_pos + new Vector3(0, 0, 6));
		EngineLoop.Frame();
		var shot = Hit(ImpactHandler.Type.Shot, other, player.body_pos + Vector3.up, 30);
		player.body.GetComponent<ImpactHandler>().Impact(ref shot);
		EngineLoop.Frames(2);
		// Life starts at 85 (see P6), and 85 - 30 = 55.
		Assert.Equal(55, player.live);
		Assert.True(GameUI.me.rectUI.Find("Blood").gameObject.activeSelf);
		Assert.Single(UI_PlayerHitDirection.me.used);
		Assert.True(other.isAnamyForCurUser());

		other.SetPosAndRot(player.body_pos + new Vector3(0, 0, 1), Quaternion.Euler(0, 180, 0));	// he comes up to the player
		Punch(other);
		// The man is hurt but still alive: one blow takes his life below 95 and leaves at least 1.
		Assert.InRange(other.live, 1, 94);
		Assert.Contains(UI_EventIcon.icons, i => i is UI_EventIcon_LiveChanget);
		// At most 20 more blows are thrown, stopping at his death.
		for (int i = 0; i < 20 && !other.isDead; i++)
			Punch(other);
		Assert.True(other.isDead);
		Assert.Contains(UI_EventIcon.icons, i => i is UI_EventIcon_Dead);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<MiniMap_Icon>(), i => i.name.StartsWith("PlayerDeadIcon"));
		Assert.True(other.ragdoll.isRagdolled);
		Assert.Equal(1, other.animator.GetFloat("isDead"));
		NoErrors();
	}

	// Mouse0 with fists at the man before the player till a blow lands (a press may pick no blow).
	static void Punch(PlayerControl man)
	{
		float life = man.live;
		// There are up to five presses, and each waits up to 40 frames. The loop stops as soon as
		// his life changes.
		for (int k = 0; k < 5 && man.live == life; k++)
		{
			Hold(KeyCode.Mouse0, 1);
			for (int i = 0; i < 40 && man.live == life; i++)
				EngineLoop.Frame();
		}
		// Twenty frames let the blow finish before the next press.
		EngineLoop.Frames(20);
	}

	// P6: a crash past 1100 throws the player into a ragdoll (the animator stops, the body turns trigger, life is
	// lost by the impulse); once the ragdoll lies still the player stands up (RagDoll_Up set) and plays on.
	// A faint (on the weapon wheel) keeps the ragdoll down until the stick moves after a second.
	[Fact]
	public void P6_Ragdoll_CrashKnocksDownThenStandsUpAndAFaintWaitsForTheStick()
	{
		var player = Game();
		// The crash carries no damage but an impulse of 1300, which is past the 1100 that knocks
		// the player down.
		var crash = Hit(ImpactHandler.Type.Impact, null, player.body_pos + Vector3.up, 0, 1300);
		player.body.GetComponent<ImpactHandler>().Impact(ref crash);
		Assert.True(player.ragdoll.isRagdolled);
		Assert.True(player.ragdoll.usedRagDoll);
		Assert.False(player.animator.enabled);
		EngineLoop.Frame();
		Assert.True(player.body_collider.isTrigger);
		// 85 - 50 = 35, the life left after the crash's impulse, checked to 1 decimal place.
		Assert.Equal(85 - 50, player.live, 1);
		for (int i = 0; i < 300 && player.ragdoll.isRagdolled; i++)
			EngineLoop.Frame();
		Assert.Equal(PlayerRagDoll.State.stand_uping, player.ragdoll.state);
		Assert.NotEqual(0, player.animator.GetInteger("RagDoll_Up"));
		Assert.False(player.ragdoll.usedRagDoll);
		EngineLoop.Frames(160);
		Assert.True(player.ragdoll.isNotUsed());
		Assert.False(player.body_collider.isTrigger);

		Input.SetKey(KeyCode.Mouse1, true);	// the weapon wheel's human group: faint
		EngineLoop.Frames(3);
		Hold(KeyCode.UpArrow, 1);
		PickOnWheel("Human_Faint");
		EngineLoop.Frames(150);
		Assert.True(player.ragdoll.isRagdolled);
		Hold(KeyCode.W, 5);
		EngineLoop.Frames(100);
		Assert.False(player.ragdoll.isRagdolled);
		NoErrors();
	}

	// P7: a picked-up pistol is added, filled and selected, and the user's guns are saved; taking it again adds
	// the bullets given; a gun the game does not know is refused with an error. (TakeGun's callers, the loot (W6),
	// the gun shop (W8), missions and the AI, hand it a type and bullets: called as they call it.)
	[Fact]
	public void P7_TakeGun_AddsSelectsAndSavesTheUsersGuns()
	{
		var player = Game();
		var gun = player.TakeGun(Weapone.Type.Player_Pistol);
		Assert.IsType<PlayerWeaponePistol>(gun);
		Assert.Same(gun, player.selectWeapone);
		Assert.True(gun.totalBulletsCount > 0);
		// The "ownWeapone" save is Base64 of UTF-8 text that names the gun type.
		Assert.Contains("Player_Pistol", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("ownWeapone"))));
		gun.totalBulletsCount = 10;
		// Taking the same gun again returns the same object and adds to its bullets: 10 + 12 = 22.
		Assert.Same(gun, player.TakeGun(Weapone.Type.Player_Pistol, 12));
		Assert.Equal(22, gun.totalBulletsCount);
		Assert.Null(player.TakeGun(Weapone.Type.CarRocket));
		NoErrors();
	}

	// The player stands 0.9 m before the host's wall of that height (west of home, its face to the north), facing it.
	static Transform AtWall(PlayerControl player, float h)
	{
		// The host's scene has exactly one wall named for each height.
		var wall = UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == "Wall " + h);
		player.SetPosAndRot(new Vector3(wall.position.x, 0.1f, -113.1f), Quaternion.Euler(0, 180, 0));
		EngineLoop.Frames(10);
		return wall;
	}

	/// <summary>
	/// Also true while layer 0 plays any named state, so the jump counts until its clip is over.
	/// </summary>
	static bool Jumping(PlayerControl player) => player.player_Jump.isJumping || player.animator.GetCurrentAnimatorStateInfo(0).shortNameHash != 0;

	// P3: Space before the 1.15 m wall: the 14 box casts find it low (Jump_Low); its state starts the jump (gravity
	// off), its clip carries the player over the wall, its landing event gives gravity back and he stands beyond it.
	// Space again in the air does not start another jump.
	[Fact]
	public void P3_Jump_SpaceVaultsTheLowWall()
	{
		var player = Game();
		var wall = AtWall(player, 1.15f);
		Hold(KeyCode.Space, 1);
		Assert.True(player.animator.GetCurrentAnimatorStateInfo(0).IsName("Jump_Low"));
		Assert.True(player.player_Jump.isJumping);
		Assert.False(player.body.useGravity);
		// A second Space in the air must leave this start time unchanged.
		float began = player.player_Jump.beginJumpTime;
		EngineLoop.Frames(10);
		Hold(KeyCode.Space, 1);
		Assert.Equal(began, player.player_Jump.beginJumpTime);
		for (int i = 0; i < 200 && Jumping(player); i++)
			EngineLoop.Frame();
		EngineLoop.Frames(20);
		Assert.True(player.body.useGravity);
		// The player must be more than 0.4 m past the wall's position towards -z, on its far side.
		Assert.True(player.body_pos.z < wall.position.z - 0.4f);
		Assert.InRange(player.body_pos.y, -0.2f, 0.2f);	// down on the ground
		NoErrors();
	}

	// P3's rules: the casts' heights tell the 0.45 m wall (VeryLow), the 1.9 m wall (Over), the 2.5 m block (Hide:
	// climbed onto); in the open a standing player jumps in place (None), a running one forward (VeryLow).
	[Fact]
	public void P3_JumpTypes_ByObstacleHeightAndMovement()
	{
		var player = Game();
		int Jump()
		{
			Hold(KeyCode.Space, 1);
			// The type is read right after the press, before the jump finishes.
			int type = (int)player.player_Jump.jumpType;
			for (int i = 0; i < 200 && Jumping(player); i++)
				EngineLoop.Frame();
			return type;
		}
		// Each entry is (wall height, jump type as an int): 2 is VeryLow, 4 is Over, 5 is Hide.
		// None is 1, as checked below.
		foreach (var (h, type) in new[] { (0.45f, 2), (1.9f, 4), (2.5f, 5) })
		{
			AtWall(player, h);
			Assert.Equal(type, Jump());
		}
		Assert.InRange(player.body_pos.y, 2.4f, 2.6f);	// on the block
		AtWall(player, 1.9f);
		// The player moves 5 m back towards +z, into the open, so no wall is in front of him.
		player.SetPosAndRot(player.body_pos + new Vector3(0, 0, 5), player.body_rot);
		EngineLoop.Frames(10);
		Assert.Equal(1, Jump());
		Input.SetKey(KeyCode.W, true);
		EngineLoop.Frames(10);
		Assert.Equal(2, Jump());
		Input.SetKey(KeyCode.W, false);
	}

	// P4: a tap of E beside a Lexi (a car of the street traffic) sends the player to the driver's door on his own (the
	// enter path presses forward in each physics step), he takes the seat (the car is his parent, his body a trigger),
	// the enter clip's end seats him; E gets him out again and the exit clip's end puts him back on foot beside the
	// car. Held, E opens the seat selector: pointed at the passenger seat he gets in there, pointed at the driver's
	// seat he moves over.
	[Fact]
	public void P4_EnterTo_WalksToTheDoorSitsAtTheWheelAndGetsOut()
	{
		var player = Game();
		// the traffic's car from the cars' pool, clear of its lane at z -100 (no input: the traffic places it)
		var car = (CarControl)ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName("Lexi").control;
		// The car is placed 4 m to the side and 2 m ahead of the player.
		car.SetPosAndRot(player.body_pos + new Vector3(4, 0, 2), Quaternion.identity);
		EngineLoop.Frames(5);
		var wheel = car.sitdowns.First(s => s.steering_wheel);
		float far = (player.body_pos - wheel.transform.position).magnitude;
		Hold(KeyCode.E, 1);
		EngineLoop.Frames(30);
		// After 30 frames the player must be at least 1 m nearer the wheel.
		Assert.True((player.body_pos - wheel.transform.position).magnitude < far - 1);
		for (int i = 0; i < 400 && !player.parent_control; i++)
			EngineLoop.Frame();
		Assert.Same(car, player.parent_control);
		Assert.Equal(PlayerInCar.CarState.CarStartEnter, player.InCar.carState);
		Assert.True(player.body_collider.isTrigger);
		for (int i = 0; i < 100 && player.InCar.carState == PlayerInCar.CarState.CarStartEnter; i++)
			EngineLoop.Frame();
		Assert.Equal(PlayerInCar.CarState.InCar, player.InCar.carState);
		Assert.Same(player, wheel.who_sit_here);

		Hold(KeyCode.E, 1);	// a tap: let go within 250 ms of the real clock
		Assert.Equal(PlayerInCar.CarState.StartCarExit, player.InCar.carState);
		for (int i = 0; i < 150 && player.parent_control; i++)
			EngineLoop.Frame();
		Assert.False(player.parent_control);
		Assert.Equal(PlayerInCar.CarState.None, player.InCar.carState);
		Assert.InRange((player.body_pos - car.body_pos).magnitude, 1, 4);	// out through the door

		var passenger = car.sitdowns.First(s => !s.steering_wheel);
		// The seat selector is used only once the door's IK is back to Unused.
		for (int i = 0; i < 200 && player.player_ik.door_ik.GetCurState() != PlayerDoorIK.State.Unused; i++)
			EngineLoop.Frame();	// the door closed behind him
		// A side of 1 moves the mouse right, towards the passenger seat, and -1 moves it left, to
		// the driver's seat.
		Pick(UI_SitSelect.Type.Sit_f_r, 1);
		for (int i = 0; i < 500 && !passenger.who_sit_here; i++)
			EngineLoop.Frame();	// in by the near door, then over to the seat picked
		Assert.Same(player, passenger.who_sit_here);
		Pick(UI_SitSelect.Type.Sit_f_l, -1);
		for (int i = 0; i < 100 && !wheel.who_sit_here; i++)
			EngineLoop.Frame();
		Assert.Same(player, wheel.who_sit_here);
		// Moving over to the wheel leaves the passenger seat empty.
		Assert.Null(passenger.who_sit_here);
		NoErrors();
	}

	// Holds E until the seat selector (shown after 250 ms of the real clock) points at the seat, the mouse moved
	// up and to the side, then lets go.
	static void Pick(UI_SitSelect.Type seat, float side)
	{
		Input.SetKey(KeyCode.E, true);
		Input.SetAxis("Mouse X", side);
		Input.SetAxis("Mouse Y", 1);
		// The selector appears after 250 ms of the real clock, so each frame also sleeps 5 ms.
		for (int i = 0; i < 200 && GameUI.me.sitSelect.txt.text != seat.ToString(); i++)
		{
			EngineLoop.Frame();
			System.Threading.Thread.Sleep(5);
		}
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse Y", 0);
		// Holding for 0 lets E go, which picks the seat the selector points at.
		Hold(KeyCode.E, 0);
	}

	static PlayerSkins.Item Skin(PlayerSkin.Type type, string name, PlayerSkins.Sex sex = PlayerSkins.Sex.Male) => PlayerSkins.me.GetGroup(type, sex).TryFindByName(name);

	// P8: the chosen clothes are saved as XML in PlayerPrefs ("PlayerXml" for him, "PlayerXml_FeMale" for her)
	// and loaded back into another human; the shoes raise the feet; police wear the look from Resources; a
	// random look takes its items from the sex's groups.
	[Fact]
	public void P8_Skins_SaveToPlayerPrefsLoadBackAndDressPoliceAndPassersBy()
	{
		var player = Game();
		var save = player.saveLoad;
		save.SetSelectSkin(PlayerSkin.Type.TShort, Skin(PlayerSkin.Type.TShort, "tshirt_red"));
		save.SetSelectSkin(PlayerSkin.Type.Shoes, Skin(PlayerSkin.Type.Shoes, "boots"));
		// The boots raise the feet by 0.07 m.
		Assert.Equal(0.07f, player.physics.cur_foots_size_y, 3);
		save.Save();
		Assert.Contains("tshirt_red", PlayerPrefs.GetString("PlayerXml"));

		// A different human loads the same "PlayerXml" and gets the player's look.
		var other = Human(player.body_pos + new Vector3(3, 0, 0)).saveLoad;
		other.Load();
		Assert.Equal("tshirt_red", other.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name);
		Assert.Equal("jeans", other.GetCurSkinByType(PlayerSkin.Type.Pants).skin.name);
		other.LoadSkinFromResources("policeman_simple");
		Assert.Equal("police_cap", other.GetCurSkinByType(PlayerSkin.Type.Hat).skin.name);
		Assert.Equal("police_shirt", other.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name);

		other.RandomView(PlayerSkins.Sex.FeMale);
		Assert.Equal(PlayerSkins.Sex.FeMale, other.curSex);
		Assert.Contains(other.GetCurSkinByType(PlayerSkin.Type.TShort).skin, PlayerSkins.me.GetGroup(PlayerSkin.Type.TShort, PlayerSkins.Sex.FeMale).skins);
		// With the female sex saved as last, Save writes "PlayerXml_FeMale", and the player's Load
		// below takes that look.
		PlayerSaveLoad.SetLastSavedSelectSex(PlayerSkins.Sex.FeMale);
		other.Save();
		Assert.Contains(other.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name, PlayerPrefs.GetString("PlayerXml_FeMale"));
		save.Load();
		Assert.Equal(PlayerSkins.Sex.FeMale, save.curSex);
		Assert.Equal(other.GetCurSkinByType(PlayerSkin.Type.TShort).skin, save.GetCurSkinByType(PlayerSkin.Type.TShort).skin);
		NoErrors();
	}

	// P9: owned clothes are kept per sex in PlayerPrefs ("OwnSkins_Male", '@' after each name); the old single
	// list "OwnSkins" moves to the men's list; a purchase is told to analytics once.
	[Fact]
	public void P9_OwnedSkins_SavedPerSexAndTheOldListMoves()
	{
		// The old list is set before the game starts, so the move to the men's list happens at
		// startup.
		PlayerPrefs.SetString("OwnSkins", "cap_red@");
		var events = new List<string>();
		Debug.Logged += (text, type) => { if (text.StartsWith("Analytics.CustomEvent PlayerSkin")) events.Add(text); };
		Game();
		Assert.True(PlayerSkinsOwn.isOwn("cap_red", PlayerSkins.Sex.Male));
		Assert.False(PlayerPrefs.HasKey("OwnSkins"));
		PlayerSkinsOwn.me.AddSkin(Skin(PlayerSkin.Type.TShort, "tshirt_red"), PlayerSkins.Sex.Male);
		// Adding the same shirt twice stores it once and reports it to analytics only once.
		PlayerSkinsOwn.me.AddSkin(Skin(PlayerSkin.Type.TShort, "tshirt_red"), PlayerSkins.Sex.Male);
		PlayerSkinsOwn.me.AddSkin(Skin(PlayerSkin.Type.TShort, "dress_red", PlayerSkins.Sex.FeMale), PlayerSkins.Sex.FeMale);
		// The old list's cap_red comes first, and each name is followed by '@'.
		Assert.Equal("cap_red@tshirt_red@", PlayerPrefs.GetString("OwnSkins_Male"));
		Assert.Equal("dress_red@", PlayerPrefs.GetString("OwnSkins_FeMale"));
		Assert.False(PlayerSkinsOwn.isOwn("dress_red", PlayerSkins.Sex.Male));
		Assert.Equal(new[] { "Analytics.CustomEvent PlayerSkin {skin_Male=tshirt_red}", "Analytics.CustomEvent PlayerSkin {skin_FeMale=dress_red}" }, events);
		Assert.True(Skin(PlayerSkin.Type.TShort, "tshirt_red").isOwnOrZeroPrice());
		// head_02 is neither owned nor free.
		Assert.False(Skin(PlayerSkin.Type.Head, "head_02").isOwnOrZeroPrice());
	}

	// P12: the people's pool makes a human under Created's Humans, takes it back when it goes to the cache and
	// gives the same one out again; clearing traffic near a point sends pooled humans back but never the user.
	[Fact]
	public void P12_Pool_ReusesCachedHumansAndClearingTrafficKeepsTheUser()
	{
		var player = Game();
		var pool = ControlArray.byType(ControlArray.Type.Human);
		var item = pool.GetOrCreateByName("Male");
		Assert.Same(Created.me.Humans, item.transform.parent);
		item.MoveToCache();
		Assert.Contains(item, pool.free_items);
		Assert.Same(item, pool.GetOrCreateByName("Male"));
		Assert.True(item.gameObject.activeSelf);
		item.control.SetPosAndRot(player.body_pos + new Vector3(2, 0, 0), Quaternion.identity);
		ControlArray.RemoveTrafficNear(player.body_pos, 10, pool);
		Assert.False(item.gameObject.activeSelf);
		Assert.True(player.gameObject.activeSelf);
		// A name the pool does not know gives null.
		Assert.Null(pool.GetOrCreateByName("Nobody"));
		NoErrors();
	}

	// The sound prefabs that the effect pool plays now.
	static bool Playing(string sound) => CachParticles.me.GetComponentsInChildren<AudioSource>().Any(a => a.isPlaying && a.name.StartsWith(sound));

	// P14: a hurt man groans, a badly hurt one shouts a word, a dead one gives his death cry; a woman has her own
	// voice. (Footsteps follow the feet's animation, which the stand-in's blank clips do not move.)
	[Fact]
	public void P14_Sounds_VoicesForHurtAndDeathByTheSex()
	{
		var player = Game();
		player.SetLive(70);
		Assert.True(Playing("HumanDamageSound"));
		Assert.True(Playing("Hey"));
		player.SetLive(0);
		Assert.True(Playing("HumanDeadSound"));
		var woman = Human(player.body_pos + new Vector3(3, 0, 0));
		woman.saveLoad.RandomView(PlayerSkins.Sex.FeMale);
		woman.SetLive(60);
		Assert.True(Playing("WomanDamageSound"));
		NoErrors();
	}

	// The menu's Events page (Escape, Events) and a press on its n-th tile (three on a tile not yet open); the fade
	// before the event runs on the real clock.
	static MissionBase StartEvent(int n, int presses = 1)
	{
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frame();
		for (int i = 0; i < presses; i++)
		{
			Click("Event#" + n);
			EngineLoop.Frame();
		}
		// Up to 300 frames with 10 ms sleeps wait about 3 s of the real clock for the fade and the
		// event to start.
		for (int i = 0; i < 300 && !MissionBase.me; i++)
		{
			EngineLoop.Frame();
			System.Threading.Thread.Sleep(10);
		}
		return MissionBase.me;
	}

	// P18: the time race (Time_1) puts on a random track, fading in; left alone its ten seconds run out, the race
	// fails, and when its result's animation takes it away the music fades out and stops.
	[Fact]
	public void P18_Music_PlaysDuringARaceAndFadesOutAfter()
	{
		Game();
		var music = UnityEngine.Object.FindObjectOfType<MusicPlayer>().GetComponent<AudioSource>();
		Assert.False(music.isPlaying);
		Assert.IsType<RaceTime>(StartEvent(3, 3));
		EngineLoop.Frame();
		Assert.True(music.isPlaying);
		Assert.NotNull(music.clip);
		// A volume below 1 means the music is still fading in.
		Assert.True(music.volume < 1);
		for (int i = 0; i < 2000 && MissionBase.me; i++)
		{
			EngineLoop.Frame();
			if (FadeUI.fadeState == FadeUI.FadeState.Faded)
				System.Threading.Thread.Sleep(5);	// behind the fade the race waits 1.5 s of the real clock for its cars
		}
		Assert.Null(MissionBase.me);
		// The music outlives the race and only stops after its fade-out.
		Assert.True(music.isPlaying);
		for (int i = 0; i < 300 && music.isPlaying; i++)
			EngineLoop.Frame();
		Assert.False(music.isPlaying);
		NoErrors();
	}

	// P19: the cut-scene that opens Drive_1 (Mis_Timeline) blocks the user's input: W does not move the player
	// until it ends.
	[Fact]
	public void P19_DisableInput_KeysDoNothingDuringTheMissionsCutScene()
	{
		var player = Game();
		Assert.NotNull(StartEvent(5, 3));
		var start = player.body_pos;
		Input.SetKey(KeyCode.W, true);
		EngineLoop.Frames(30);
		// With W held for 30 frames, the player must not move 5 cm while the cut-scene blocks
		// input.
		Assert.True((player.body_pos - start).magnitude < 0.05f);
		// The loop waits until no input blocker is left.
		for (int i = 0; i < 200 && DisablePlayerInput.CountCreated > 0; i++)
			EngineLoop.Frame();
		// W stays held for 30 more frames, so the player walks once input is back.
		EngineLoop.Frames(30);
		Input.SetKey(KeyCode.W, false);
		Assert.True((player.body_pos - start).magnitude > 1);
		NoErrors();
	}

	// P16: with a gun in hand the camera's player slot blends to the weapon slot (closer, narrower), with the
	// fists (picked on the weapon wheel) back to the base slot.
	[Fact]
	public void P16_CamSlot_BlendsToTheWeaponSlotWithAGun()
	{
		var player = Game();
		var limits = Cam.me.GetComponent<CamPlayerLimits>();
		EngineLoop.Frames(60);
		// The 60 frames let the camera settle on the base slot first.
		Assert.Equal(limits.baseSlot.fovy, limits.curSlot.fovy);
		player.TakeGun(Weapone.Type.Player_Pistol);	// as a pickup gives it (P7)
		EngineLoop.Frames(30);
		Assert.Equal(limits.weaponeSlot.fovy, limits.curSlot.fovy);
		Input.SetKey(KeyCode.Mouse1, true);	// the weapon wheel, the fists on it
		EngineLoop.Frames(3);
		PickOnWheel("Player_Hand");
		Assert.IsType<PlayerWeaponeHand>(player.selectWeapone);
		EngineLoop.Frames(7);
		// Seven frames after the fists are picked, the field of view must lie strictly between the
		// two slots, meaning the blend is under way.
		Assert.InRange(limits.curSlot.fovy, limits.weaponeSlot.fovy + 0.1f, limits.baseSlot.fovy - 0.1f);
		EngineLoop.Frames(60);
		Assert.Equal(limits.baseSlot.fovy, limits.curSlot.fovy);
		NoErrors();
	}

	// P17: the animator's helpers, as the player's controller plays them: the hit reaction of a man punched (Mouse0)
	// takes Body_Hit back on entering (AnimSetIntParametr), so he is no more stunned; the jump's clip gives gravity
	// back at its landing (AddPhysicsEvent) while its state still plays. (The long fall's clip drops the player into
	// the ragdoll: P2.)
	[Fact]
	public void P17_AnimHelpers_HitReactionAndJumpLanding()
	{
		var player = Game();
		var man = Human(player.body_pos + new Vector3(0, 0, 1));
		man.SetPosAndRot(man.body_pos, Quaternion.Euler(0, 180, 0));
		Punch(man);
		Assert.Contains(man.animator.GetCurrentAnimatorStateInfo(1).shortNameHash, new[] { Animator.StringToHash("Body_Hit_1"), Animator.StringToHash("Body_Hit_2") });
		// The hit state's entry sets Body_Hit back to 0, and _TimeHited is cleared with it.
		Assert.Equal(0, man.animator.GetInteger("Body_Hit"));
		Assert.Equal(0, man._TimeHited);
		// The man goes back to the cache so he is out of the way of the jump below.
		man.GetComponent<TrafficItem>().MoveToCache();

		Hold(KeyCode.Space, 1);
		for (int i = 0; i < 100 && !player.body.useGravity; i++)
			EngineLoop.Frame();
		// Gravity returns at the landing event, while Jump_None still plays but isJumping is
		// already false.
		Assert.False(player.player_Jump.isJumping);
		Assert.True(player.animator.GetCurrentAnimatorStateInfo(0).IsName("Jump_None"));
		NoErrors();
	}

	// P10: the menu's edit-player page dresses the podium's human; the shirts' icons show their prices; picking the
	// red shirt dresses the preview; Back asks to buy what is not owned ("Save Player"), and buying it pays the
	// coins, makes it owned and dresses the player in the city.
	[Fact]
	public void P10_EditPlayerShop_PickAShirtAndBuyItThroughMenuBuy()
	{
		var player = Game();
		// 1000 coins cover the 300 the shirt costs.
		Money.Add(1000, "test");
		Hold(KeyCode.Escape, 1);
		Click("But_Player");
		EngineLoop.Frame();
		var page = EditPlayer_UI.me;
		Click("GroupTShort");
		var red = page.createdIcons.Single(i => i.skinItem.name == "tshirt_red");
		Assert.Equal("300", red.txt_cost.text);
		// The shirt's button is addressed by its 1-based place among the MenuPress objects named
		// "Icon(Clone)".
		Click("Icon(Clone)#" + (Array.IndexOf(UnityEngine.Object.FindObjectsOfType<MenuPress>().Where(b => b.name == "Icon(Clone)").ToArray(), red) + 1));
		Assert.Equal("tshirt_red", page.preview.player.saveLoad.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name);
		Click("Back");
		var buy = UnityEngine.Object.FindObjectsOfType<MenuBuy>().Single(b => b.gameObject.activeSelf);
		Assert.Equal("Save Player", buy.set_text);
		Assert.Single(buy.items);
		Click("Buy");
		EngineLoop.Frame();
		// 1000 - 300 = 700.
		Assert.Equal(700, Money.Count);
		Assert.True(PlayerSkinsOwn.isOwn("tshirt_red", PlayerSkins.Sex.Male));
		Assert.Contains("tshirt_red", PlayerPrefs.GetString("PlayerXml"));
		Assert.Equal("tshirt_red", player.saveLoad.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name);
		NoErrors();
	}

	// P11: the podium behind the menu shows a human (not the player) in the look a former game saved, rendered by its
	// own camera into a texture of its image's size, which the image shows; the edit-player page uses it.
	[Fact]
	public void P11_MenuPreview_SavedLookRenderedIntoTheImage()
	{
		// This stands for a look that a former game saved before the menu's podium is built.
		PlayerPrefs.SetString("PlayerXml", "<root Name=\"Male\" SexType=\"0\"><skins><skin type=\"TShort\" select=\"tshirt_red\" /></skins></root>");
		var player = Game();
		Hold(KeyCode.Escape, 1);
		Click("But_Player");
		EngineLoop.Frame();
		var preview = EditPlayer_UI.me.preview;
		Assert.NotSame(player, preview.player);
		Assert.Equal("tshirt_red", preview.player.saveLoad.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name);
		var image = preview.GetComponent<UnityEngine.UI.RawImage>();
		var texture = Assert.IsType<RenderTexture>(image.texture);
		// The render texture is as wide as the image's rect.
		Assert.Equal(image.GetComponent<RectTransform>().sizeDelta.x, texture.width);
		Assert.Same(texture, preview.cam.targetTexture);
		NoErrors();
	}

	// P15: the worn head is a skinned mesh on the model; C (first person) hides it (its renderer off), C again
	// (third person) shows it.
	[Fact]
	public void P15_Head_HiddenInFirstPerson()
	{
		var player = Game();
		var head = player.tr_view.GetComponentsInChildren<MeshRenderer>().Single(r => r.name == "head_01");
		Assert.True(head.enabled);
		Assert.True(head.GetComponent<Anim2Shader>());
		Hold(KeyCode.C, 1);
		// Up to 50 frames are allowed for the switch to first person.
		for (int i = 0; i < 50 && head.enabled; i++)
			EngineLoop.Frame();
		Assert.False(head.enabled);
		Hold(KeyCode.C, 1);
		for (int i = 0; i < 50 && !head.enabled; i++)
			EngineLoop.Frame();
		Assert.True(head.enabled);
		NoErrors();
	}
}
