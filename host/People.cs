// The people's prefabs: the human "Male" that the player and the pedestrians are made from (and "Girl02", the user
// in VR), with the parts that PlayerControl drives, its physics body and a humanoid skeleton (bones named as Unity's
// HumanBodyBones). Its animations are placeholders whose root motion is move_y (1 walking, 4 running) times 1.5 m/s.
using System.Linq;
using RootMotion.FinalIK;
using UnityEngine;

static class People
{
	internal static PlayerControl Human(string name, bool man)
	{
		return Kit.Prefab<PlayerControl>(name, (go, p) =>
		{
			var body = Kit.Child(go, "Body");
			p.body = Kit.Add<Rigidbody>(body, b => b.mass = 70);
			p.body_collider = Kit.Add<CapsuleCollider>(body, c => { c.height = 1.8f; c.radius = 0.3f; c.center = new Vector3(0, 0.9f, 0); });
			Kit.Add<ControlLink>(body, l => l.control = p);
			var near = Kit.Child(body, "Triggers");
			near.layer = LayerMask.NameToLayer("Triggers");
			near.transform.localPosition = new Vector3(0, 1, 2);
			Kit.Add<BoxCollider>(near, c => { c.isTrigger = true; c.size = new Vector3(2, 2, 6); });
			Kit.Add<ControlLink>(near, l => l.control = p);
			p.triggers = Kit.Add<ControlTriggers>(near, t => t.control = p);

			var model = Kit.Child(go, "Model");
			p.tr_view = model.transform;
			p.animator = Kit.Add<Animator>(model, a =>
			{
				a.rootSpeedParameter = "move_y";
				a.rootSpeed = 1.5f;
				GunStates(a);
				JumpStates(a);
				a.controllerStates.Add(new Animator.State { param = "CarPeresadca", length = 1f, exitAtEnd = true, behaviours = new StateMachineBehaviour[] { new AnimDisableParametr { Param = "CarPeresadca" }, new AnimCarPeresadka() } });
			});
			Clips(model);
			p.ik = Kit.Add<FullBodyBipedIK>(model);
			var hips = Skeleton(model);
			Transform Bone(HumanBodyBones b) => Find(hips, b.ToString());

			p.ragdoll = Kit.Add<PlayerRagDoll>(go, r =>
			{
				r.Hips = hips;
				r.Head = Bone(HumanBodyBones.Head);
				r.rootBodyParts = RagDollItem(hips, p);
			});
			p.player_ik = Kit.Add<PlayerIK>(go, k =>
			{
				k.player = p;
				k.ik = p.ik;
				k.ik_hand_left = Hold(go, "IK Hand Left", p);
				k.ik_hand_right = Hold(go, "IK Hand Right", p);
				k.ik_hand_left.handPoser = Kit.Add<HandPoser>(Bone(HumanBodyBones.LeftHand).gameObject);
				k.ik_hand_right.handPoser = Kit.Add<HandPoser>(Bone(HumanBodyBones.RightHand).gameObject);
				k.ik_body = Hold(go, "IK Body", p);
				k.door_ik = Kit.Add<PlayerDoorIK>(go, d => d.player = p);
				k.Aim = Kit.Add<AimIK>(model, a => a.solver.target = Kit.Child(model, "AimTarget").transform);
			});
			p.physics = Kit.Add<PlayerPhysics>(body, f => f.player = p);
			Kit.Add<PlayerJump>(go, j => j.player = p);
			p.enterTo = Kit.Add<PlayerEnterTo>(go);
			p.sound = Kit.Add<PlayerSound>(go);
			p.saveLoad = Kit.Add<PlayerSaveLoad>(go, s =>
			{
				s.player = p;
				s.prefabName = name;
				s.previewInEditor = Kit.Add<MeshRenderer>(Kit.Child(model, "Preview"));
			});
			p.armor.player = p;
			p.InCar = Kit.Add<PlayerInCar>(go, c => c.player = p);
			p.head = Kit.Add<PlayerHead>(go, h =>
			{
				h.player = p;
				h.headTr = Bone(HumanBodyBones.Head);
				h.SpineTr = Bone(HumanBodyBones.Spine);
			});
			p.ShotBones = Kit.Add<PlayerShotsBones>(go, s =>
			{
				s.playerControl = p;
				s.bones = ShotBones(Bone);
			});
			p.anims = Kit.Add<PlyaerAnimEventsReciver>(model, a =>
			{
				a.player = p;
				a.hips = hips;
				a.spine = Bone(HumanBodyBones.Spine);
				a.Chest = Bone(HumanBodyBones.Chest);
				a.head = Bone(HumanBodyBones.Head);
				a.lHand = Bone(HumanBodyBones.LeftHand);
				a.rHand = Bone(HumanBodyBones.RightHand);
				a.lArm = Bone(HumanBodyBones.LeftUpperArm);
				a.rArm = Bone(HumanBodyBones.RightUpperArm);
				a.lShoulder = Bone(HumanBodyBones.LeftShoulder);
				a.rShoulder = Bone(HumanBodyBones.RightShoulder);
			});
			Kit.Add<ClipMove>(model, m => m.hips = hips);
			p.log = Kit.Add<ControlLog>(body, l => l.control = p);
			p.meshes_loader = Kit.Add<MeshesLoader>(go, m => { m.control = p; m.res_name = "Male"; });
			// the body's mesh, loaded from Resources "Characters/Male" (both humans' placeholder) when the human comes into view
			var mesh = Kit.Child(model, "BodyMesh");
			Kit.Add<MeshFilter>(mesh);
			Kit.Add<MeshRenderer>(mesh);
			Kit.Add<MeshLoadFromResources>(mesh, m => m.mesh_guid = "male_body");
			Engine.BlobShadow(go, p);
			p.prefabName = name;
			p.view.isMan = man;
			p.view.Vitality = 100;
		});
	}

	// The host's "near [metres]" line: the player's seat state and each car within 30 m or as asked (its distance,
	// its bearing from the camera's forward, clockwise, its speed and who sits at its wheel), so that a user can
	// walk to one; the people on foot within reach (their life), each police officer within reach, each police road
	// barricade (its mark, the barriers and cones laid), and the wanted stars with the star panel's state.
	internal static void Near(float metres)
	{
		var player = PlayerControl.curPlyaer;
		if (!player)
			return;
		var gun = player.selectWeapone;
		System.Console.WriteLine("host: player at " + player.body_pos + ", " + player.InCar.carState + (player.parent_control ? " in " + player.parent_control.name + ", seat " + (player.enterTo.sit_data ? player.enterTo.sit_data.name : "none") : "")
			+ (gun ? ", life " + player.live.ToString("0.#") + ", in hand " + gun.type + " " + gun.bulletsInMagazin + " of " + gun.totalBulletsCount : ""));
		var ahead = Cam.me.unityCam.transform.forward;
		foreach (var c in Control.controls)
		{
			var to = c.body_pos - player.body_pos;
			if (!c.ToCar() || !c.isActiveAndEnabled || to.magnitude > metres)
				continue;
			var seat = System.Array.Find(c.sitdowns, s => s.steering_wheel);
			System.Console.WriteLine("host:   " + c.name + " " + to.magnitude.ToString("0.0") + " m at " + Bearing(to, ahead)
				+ " deg, " + (c.body_linearW.magnitude * 3.6f).ToString("0") + " km/h, life " + c.live.ToString("0.#") + (seat && seat.who_sit_here ? ", driven by " + seat.who_sit_here.name : "") + Weapones(c));
		}
		foreach (var c in Control.controls)
		{
			var to = c.body_pos - player.body_pos;
			if (c is PlayerControl && c != player && c.isActiveAndEnabled && !c.parent_control && to.magnitude <= metres)
				System.Console.WriteLine("host:   " + c.name + " on foot " + to.magnitude.ToString("0.0") + " m at " + Bearing(to, ahead) + " deg, life " + c.live.ToString("0.#") + Aim(((PlayerControl)c).animator.GetBoneTransform(HumanBodyBones.Chest)));
		}
		foreach (var p in Object.FindObjectsOfType<AI_Police>())
		{
			var to = p.BodyPos - player.body_pos;
			if (to.magnitude <= metres)
				System.Console.WriteLine("host:   officer " + to.magnitude.ToString("0.0") + " m at " + Bearing(to, ahead)
					+ " deg, " + (p.IsPoliceInCar() ? "in a car" : "on foot") + ", " + p.CurrentState);
		}
		foreach (var l in Object.FindObjectsOfType<Loot>())
		{
			var to = l.transform.position - player.body_pos;
			if (to.magnitude <= metres)
				System.Console.WriteLine("host:   loot " + (l.type == Loot.Type.Weapone ? l.weponeType.ToString() : l.type.ToString()) + " " + to.magnitude.ToString("0.0") + " m at " + Bearing(to, ahead) + " deg");
		}
		// what the crosshair is on: the first solid collider along the camera's aim, not the player's own nor his car's
		var hits = new RaycastHit[16];
		int n = Physics.RaycastNonAlloc(new Ray(Cam.me.unityCam.transform.position, ahead), hits, metres);
		var on = hits.Take(n).OrderBy(h => h.distance).FirstOrDefault(h => !h.collider.isTrigger && h.collider.GetComponentInParent<Control>() is var c && c != player && (!c || c != player.parent_control));
		if (on.collider)
			System.Console.WriteLine("host: crosshair on " + on.collider.name + " " + on.distance.ToString("0.0") + " m");
		var laid = Object.FindObjectsOfType<BoxCollider>();
		foreach (var b in PoliceRoadBarricade.me ? PoliceRoadBarricade.me.barricadePoints : new System.Collections.Generic.List<GameObject>())
			System.Console.WriteLine("host:   barricade " + (b.transform.position - player.body_pos).magnitude.ToString("0.0") + " m at " + Bearing(b.transform.position - player.body_pos, ahead) + " deg, "
				+ laid.Count(c => c.name.StartsWith("RoadBarrage")) + " barriers, " + laid.Count(c => c.name.StartsWith("Cone")) + " cones");
		if (PoliceManager.me && StarsManager.me)
			System.Console.WriteLine("host: stars " + PoliceManager.me.Stars + ", star panel " + (StarsManager.me.GetComponent<UnityEngine.UI.Image>().enabled ? "on" : "off"));
	}

	// A car's weapons with their charges, the one selected and the car it aims at (", weapons CarRocket 2 CarMine 4, selected CarRocket at Lexi").
	static string Weapones(Control c)
	{
		if (c.weapones.Count == 0)
			return "";
		var w = c.selectWeapone;
		return ", weapons" + string.Concat(c.weapones.ConvertAll(x => " " + x.type + " " + x.totalBulletsCount))
			+ (w ? ", selected " + w.type + (w.to_fire ? " at " + w.to_fire.name : "") : "");
	}

	// The turn from the camera's aim to that point, right and up, in degrees (", aim 2.5 -0.4").
	static string Aim(Transform at)
	{
		if (!at)
			return "";
		var cam = Cam.me.unityCam.transform;
		Vector3 to = at.position - cam.position, f = cam.forward;
		double up = System.Math.Atan2(to.y, new Vector2(to.x, to.z).magnitude) - System.Math.Atan2(f.y, new Vector2(f.x, f.z).magnitude);
		return ", aim " + ((Yaw(to) - Yaw(f) + 540) % 360 - 180).ToString("0.0") + " " + (up * Mathf.Rad2Deg).ToString("0.0");
	}

	static float Yaw(Vector3 v) => (float)System.Math.Atan2(v.x, v.z) * Mathf.Rad2Deg;
	// The bearing of a direction from the camera's forward, clockwise, in whole degrees (-180 to 180).
	static string Bearing(Vector3 to, Vector3 ahead) => ((Yaw(to) - Yaw(ahead) + 540) % 360 - 180).ToString("0");

	// The hit spheres on the skeleton's bones that a shot is tested against.
	static PlayerShotsBones.Bone[] ShotBones(System.Func<HumanBodyBones, Transform> bone)
	{
		PlayerShotsBones.Bone Sphere(HumanBodyBones b, float radius) => new PlayerShotsBones.Bone { bone = b, radius = radius, tr = bone(b), offsets = new[] { Vector3.zero } };
		return new[]
		{
			Sphere(HumanBodyBones.Head, 0.12f), Sphere(HumanBodyBones.Chest, 0.18f), Sphere(HumanBodyBones.Spine, 0.16f),
			Sphere(HumanBodyBones.Hips, 0.16f), Sphere(HumanBodyBones.LeftUpperLeg, 0.1f), Sphere(HumanBodyBones.RightUpperLeg, 0.1f),
			Sphere(HumanBodyBones.LeftLowerLeg, 0.08f), Sphere(HumanBodyBones.RightLowerLeg, 0.08f),
			Sphere(HumanBodyBones.LeftUpperArm, 0.07f), Sphere(HumanBodyBones.RightUpperArm, 0.07f),
		};
	}

	// The controller's states that fire and reload a gun: "Weapone_Shot" while its bool is set (its behaviour
	// fires the shot), "Weapone_Reload" for a second (its behaviours unset the bool and run the gun's reload).
	static void GunStates(Animator a)
	{
		var unset = new AnimDisableParametr { Param = "Weapone_Reload" };
		a.controllerStates.Add(new Animator.State { param = "Weapone_Shot", layer = 1, length = 0.1f, behaviours = new StateMachineBehaviour[] { new AnimWeaponeShot() } });
		a.controllerStates.Add(new Animator.State { param = "Weapone_Reload", layer = 1, length = 1f, exitAtEnd = true, behaviours = new StateMachineBehaviour[] { unset, new AnimWeaponeReload() } });
	}

	// The jump's states, one a Jump_Type (None, VeryLow, Low, Over, Hide), each for its clip's length and root
	// motion (up, across, down; the highest climbs onto the obstacle): AnimJump starts the jump on entering and sizes
	// the capsule; the state is left at the clip's end. The hit reactions (Body_Hit 1 from the right, 2 from the
	// left) take the parameter back on entering.
	static readonly (string name, float length, float up, float ahead, float down)[] jumps =
		{ ("Jump_None", 1f, 0.5f, 0, 0.5f), ("Jump_Move", 1f, 0.5f, 1.2f, 0.5f), ("Jump_Low", 1.2f, 1.2f, 1.6f, 1.2f), ("Jump_Medium", 1.6f, 1.63f, 2f, 1.63f), ("Jump_High", 2.2f, 2.6f, 0.8f, 0) };
	static void JumpStates(Animator a)
	{
		for (int i = 0; i < jumps.Length; i++)
		{
			var j = jumps[i];
			var moves = new[] { new Vector3(0, j.up, j.ahead / 3), new Vector3(0, 0, j.ahead / 3), new Vector3(0, -j.down, j.ahead / 3) };
			a.controllerStates.Add(new Animator.State { name = j.name, param = "Jump_Type", value = i + 1, length = j.length, exitAtEnd = true, moves = moves, behaviours = new StateMachineBehaviour[] { new AnimJump() } });
		}
		for (int i = 1; i <= 2; i++)
			a.controllerStates.Add(new Animator.State { name = "Body_Hit_" + i, param = "Body_Hit", value = i, layer = 1, length = 0.5f, exitAtEnd = true, behaviours = new StateMachineBehaviour[] { new AnimSetIntParametr { Param = "Body_Hit" } } });
	}

	// The clips whose events move the human on (PlyaerAnimEventsReciver), by PlayerInCar's state "Car": getting in
	// (1.5 s), pulling out the one who sits there first (2 s), getting out (the door at 0.2 s, on foot at 2.5 s);
	// the magnet bomb's throw ("Bomb" drawn, "Weapone_Shot"), played to its end once the fire key took it up; each
	// jump state's landing (gravity back); the fists' blows, while Fight_Anim is set (a fist lands at 0.25 s, a kick
	// hits till 0.4 s, the hands are free at 0.6 s); and the long fall (FlyDown 2) turning into the ragdoll.
	static void Clips(GameObject model)
	{
		void Clip(float time, string method, bool toEnd, params string[] state)
		{
			var e = model.AddComponent<ClipEvent>();
			e.time = time;
			e.method = method;
			e.toEnd = toEnd;
			e.state = state;
		}
		string Car(PlayerInCar.CarState s) => "Car=" + (int)s;
		Clip(1.5f, "car_end_enter", false, Car(PlayerInCar.CarState.CarStartEnter));
		Clip(2f, "car_end_out", false, Car(PlayerInCar.CarState.OutOfCar));
		Clip(0.2f, "car_start_exit", false, Car(PlayerInCar.CarState.StartCarExit));
		Clip(2.5f, "car_end_exit", false, Car(PlayerInCar.CarState.StartCarExit));
		Clip(0.3f, "AnimEvent_Shot", true, "Bomb=1", "Weapone_Shot=1");
		foreach (var j in jumps)
			Clip(j.length * 0.8f, "AddPhysicsEvent", false, j.name);
		Clip(0.25f, "hit_begin", false, "Fight_Anim!=0");
		Clip(0.4f, "hit_end", false, "Fight_Anim!=0");
		Clip(0.6f, "hit_can_restart", false, "Fight_Anim!=0");
		Clip(0.5f, "AnimEvent_Player_ToRagdoll", false, "FlyDown=2");
	}

	// The ragdoll that PlayerGlobalData instantiates for a knocked-down human: one body for the hips that the
	// skeleton's hips follow (a box, as long as the human lying down; its drag stands for the ground's friction).
	internal static RagDoll RagDoll()
	{
		return Kit.Prefab<RagDoll>("RagDoll", (go, r) =>
		{
			var hips = Kit.Child(go, "Hips");
			Kit.Add<Rigidbody>(hips, b => { b.mass = 70; Kit.Set(b, "drag", 3f); });
			Kit.Add<BoxCollider>(hips, c => c.size = new Vector3(0.5f, 0.3f, 1.8f));
			r.rootBodyParts = Kit.Add<RagDoll_Bone>(hips, b => { b.tr = hips.transform; b.boneType = HumanBodyBones.Hips; });
		});
	}

	// The body's parts, one on each bone of the skeleton with the parts of its child bones (a game server keeps the head's,
	// the hands' and the feet's and the parts up to them, PlayerRagDoll.RemoveUnusedBonesOnServer).
	static PlayerRagDoll_Item RagDollItem(Transform bone, PlayerControl p)
	{
		var childs = new PlayerRagDoll_Item[bone.childCount];
		for (int c = 0; c < childs.Length; c++)
			childs[c] = RagDollItem(bone.GetChild(c), p);
		return Kit.Add<PlayerRagDoll_Item>(bone.gameObject, i =>
		{
			i.player = p;
			i.tr = bone;
			i.boneType = (HumanBodyBones)System.Enum.Parse(typeof(HumanBodyBones), bone.name);
			i.boneExits = true;
			i.childs = childs;
		});
	}

	static PlyaerHoldIK Hold(GameObject go, string name, PlayerControl p)
	{
		var hold = Kit.Add<PlyaerHoldIK>(Kit.Child(go, name), h => h.player = p);
		hold.tr = hold.transform;
		return hold;
	}

	static Transform Find(Transform t, string name)
	{
		if (t.name == name)
			return t;
		for (int i = 0; i < t.childCount; i++)
		{
			var found = Find(t.GetChild(i), name);
			if (found)
				return found;
		}
		return null;
	}

	// Hips, spine, chest, neck and head; legs from the hips, arms from the chest.
	static Transform Skeleton(GameObject model)
	{
		Transform Bone(Transform parent, string name, float up)
		{
			var b = new GameObject(name).transform;
			b.SetParent(parent, false);
			b.localPosition = new Vector3(0, up, 0);
			return b;
		}
		var hips = Bone(model.transform, "Hips", 1f);
		var chest = Bone(Bone(hips, "Spine", 0.15f), "Chest", 0.2f);
		Bone(Bone(chest, "Neck", 0.25f), "Head", 0.1f);
		foreach (var side in new[] { "Left", "Right" })
		{
			Bone(Bone(Bone(hips, side + "UpperLeg", -0.1f), side + "LowerLeg", -0.45f), side + "Foot", -0.4f);
			Bone(Bone(Bone(Bone(chest, side + "Shoulder", 0.2f), side + "UpperArm", 0f), side + "LowerArm", -0.3f), side + "Hand", -0.25f);
		}
		return hips;
	}
}
