/*
 * Pickups that give a weapon or health when a player touches them. UpdateGlobal drives every Loot
 * in the static items list through UpdateManual. On clients this happens only after the camera has
 * moved far enough, with skipUpdateDits acting as a distance budget so far loot is skipped;
 * visible loot in viewArr bobs and spins every frame. Pickups are decided in single mode or on the
 * server: single mode applies the item and deactivates it, while the server applies it through the
 * player's net components, notifies the taker and destroys the object. SpawnLootFromDeadPlayer
 * drops weapons, plus health on the server, when a non-user player dies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

 public class Loot : MonoBehaviour {

	public enum Type {
		Weapone,
		Aspirine,
	}

	public Type type;

	public GameObject takeParticles;

	[HideInInspector] public Net_Loot NetLoot;

	public string call_event = "LootWeapone";

	public Weapone.Type weponeType;

	/// <summary>
	/// For Aspirine loot this is the health added on pickup.
	/// </summary>
	public int bulletsCount = -1;

	float createdTime;

	[HideInInspector] public Control ignoreWhoCreate;

	static List<Loot> items = new List<Loot>();

	static List<Loot> viewArr = new List<Loot>();

	private float basePosMeshY;

	public Transform mesh;

	public Transform plane;

	private bool isPlaneAligned;

	/// <summary>
	/// Distance still to cover before the next full check. It drops by camera movement on clients
	/// and by 1 per pass on the server.
	/// </summary>
	float skipUpdateDits;

	Transform tr;

	bool isView;

	bool isAddedToArr;

	public MoveUpDown moveCurve;

	public float spawnTime;
	public float liveTime;
	float lastTimeCheckLiveTime;

	bool isForceSelectWeapone;

	void Awake() {
		tr = transform;
		createdTime = nTime.GameThisFrame;
		plane.localPosition = new Vector3(0, 0.05f, 0);
		spawnTime = nTime.GameThisFrame;
		mesh.gameObject.SetActive(isView);
		plane.gameObject.SetActive(isView);
		// On the server, Awake does not register the item; Init does.
		if ( NetManager.isServer == false ) {
			basePosMeshY = mesh.localPosition.y;
			SetAddToArr(true);
		}
		// Online clients never resolve pickups themselves, so their trigger is turned off.
		if (NetManager.isOnlineClient) {
			GetComponent<Collider>().enabled = false;
		}
		// Loot never passed through Init is always selected on pickup; Init overwrites this.
		isForceSelectWeapone = true;
	}

	public void Init(Control setWhoCreate, bool setSelectWeapone=false) {
		isForceSelectWeapone = setSelectWeapone;
		ignoreWhoCreate = setWhoCreate;
		SetAddToArr(true);
		// Resetting the budget forces an immediate full check, so visibility and creator tracking
		// apply on spawn.
		skipUpdateDits = 0;
		float bigNum = 1;
		UpdateManual(ref bigNum, NetManager.isServer);
	}

	void Start () {
		float bigNum = 1;
		UpdateManual(ref bigNum, NetManager.isServer);
	}

	void OnDisable() {
		SetAddToArr(false);
	}

	void OnDestroy() {
		SetAddToArr(false);
		if ( NetLoot && NetManager.isServer ) {
			NetworkServer.Destroy(NetLoot.gameObject);
		}
		NetLoot = null;
		takeParticles = null;
		ignoreWhoCreate = null;
	}

	internal static void UpdateGlobal() {
		bool isServer = NetManager.isServer;
		// On clients, diff is the camera movement since the last full pass. A pass runs only above
		// 5 units, and each item's budget then drops by diff. Small moves accumulate because
		// lastCamPos is not updated between passes; a move of 7 lowers every budget by 7.
		float diff = hVec3.FastLen(ref hCamera.firstCamPos, ref lastCamPos);
		if ( isServer || diff > skipCamOffset ) {
			lastCamPos = hCamera.firstCamPos;
			for (int i=0; i<items.Count; i++) {
				items[i].UpdateManual(ref diff, isServer);
			}
		}
		if ( !isServer ) {
			float time = nTime.GameThisFrame / 1000;
			// Visible loot spins deltaTimeAlpha * 3 degrees around Y per frame, and its height
			// follows moveCurve over game time in seconds.
			Quaternion addRot = Quaternion.Euler(0, nTime.deltaTimeAlpha * 3, 0);
			foreach (Loot loot in viewArr) {
				loot.UpdateRotAndMove(time, ref addRot);
			}
		}
	}

	internal static void RemoveAllLoot() {
		foreach (Loot loot in items.ToArray()) {
			Destroy(loot.gameObject);
		}
	}

	void UpdateRotAndMove(float time, ref Quaternion addRot) {
		mesh.localPosition = new Vector3(0, basePosMeshY + moveCurve.curve.Evaluate(time), 0);
		mesh.localRotation *= addRot;
	}
	
	static Vector3 lastCamPos;
	
	const float skipCamOffset = 5;
	
	const float viewDist = 50;
	
	void UpdateManual(ref float camOffset, bool isServer) {
		skipUpdateDits -= isServer ? 1f : camOffset;
		if ( skipUpdateDits > 0 )
			return;

		Vector3 pos = tr.position;

		if ( isServer == false ) {
			float minDist = hCamera.GetMinDist(ref pos);
			// Far loot waits until the camera could have closed the gap. At minDist 80 the budget
			// becomes 80 - 50 - 5 = 25. Inside view distance the budget is negative, so the item
			// is checked on every pass.
			skipUpdateDits = minDist-viewDist-skipCamOffset;
			bool isView = minDist < viewDist;
			if ( isView != this.isView ) {
				SetView( isView );
			}
			if ( isPlaneAligned == false && minDist < 20) {
				isPlaneAligned = true;
				AlignPlane();
			}
		}
		// While the creator is within 1.1 units, checks keep running every pass. Once the creator
		// is farther, the field is cleared, which also ends Col's 1.5 s creator exclusion.
		if ( ignoreWhoCreate ) {
			if ( (ignoreWhoCreate.body_pos - pos).magnitude > 1.1f ) {
				ignoreWhoCreate = null;
			}
			else {
				skipUpdateDits = 0;
			}
		}

		// A liveTime above 1 turns on expiry, checked at most every 5000 ms. Expired loot is
		// destroyed unless a player with user or net input is within 10 units by hVec3.FastLen.
		if ( liveTime > 1 && nTime.GameThisFrame - lastTimeCheckLiveTime > 5000 ) {
			lastTimeCheckLiveTime = nTime.GameThisFrame;
			if ( nTime.GameThisFrame - spawnTime > liveTime ) {
				bool someone_near = false;
				foreach (Control control in Control.controls) {
					PlayerControl playerControl = control as PlayerControl;
					if ( playerControl && playerControl.input && hVec3.FastLen(ref pos, ref playerControl.body_pos) < 10 && playerControl.input.isUserOrNet() ) {
						someone_near = true;
						break;
					}
				}
				if ( !someone_near ) {
					Destroy(gameObject);
				}
			}
		}
	}

	void SetView(bool setView) {
		if ( isView == setView )
			return;
		isView = setView;
		mesh.gameObject.SetActive(isView);
		plane.gameObject.SetActive(isView);
		if ( isView ) {
			viewArr.Add(this);
		}
		else {
			viewArr.Remove(this);
		}
	}

	void SetAddToArr(bool setAdd) {
		if ( isAddedToArr == setAdd )
			return;
		isAddedToArr = setAdd;
		if ( isAddedToArr ) {
			items.Add(this);
		}
		else {
			items.Remove(this);
		}
		// Leaving items also hides the loot, so viewArr never holds unregistered loot.
		if ( !isAddedToArr ) {
			SetView(false);
		}
	}

	void AlignPlane() {
		if ( NetManager.isServer )
			return;
		// The ray starts 0.5 above and is 1 long. The plane is turned to face the hit normal, then
		// tilted 90 degrees about X. If the result is more than 30 degrees off vertical, it is
		// reset to flat.
		Ray ray = new Ray(tr.position + new Vector3(0, 0.5f, 0), new Vector3(0, -1, 0));
		RaycastHit hit = default(RaycastHit);
		if (hPhysics.RaycastOnlyStatic(ray, ref hit, 1)) {
			plane.rotation = Quaternion.LookRotation(hit.normal);
			plane.localRotation *= Quaternion.Euler(90, 0, 0);
			if (Vector3.Angle(plane.localRotation * Vector3.up, Vector3.up) > 30) {
				plane.localRotation = Quaternion.identity;
			}
		}
	}

	void OnTriggerEnter(Collider coll) {
		Col(coll);
	}	

	void Col(Collider coll) {
		if (NetManager.isOnlineClient)
			return;
		CapsuleCollider sphere = coll as CapsuleCollider;
		if (!sphere)
			return;
		ControlLink link = sphere.GetComponent<ControlLink>();
		if (!link)
			return;
		PlayerControl playerControl = link.control as PlayerControl;
		if ( !playerControl )
			return;
		// The creator cannot pick up its own drop within 1500 ms of creation.
		if ( playerControl == ignoreWhoCreate && (nTime.GameThisFrame - createdTime) < 1500 )
			return;
		if (isValidPlayer(playerControl)) {
			if ( type == Type.Weapone ) {
				TryTakeWeapone(playerControl);
			}
			else
			if ( type == Type.Aspirine ) {
				TryTakeAspirine(playerControl);
			}
		}
	}
	
	void TryTakeAspirine(PlayerControl player) {
		if ( NetManager.isSingleMode ) {
			// Health is capped at 100: 90 plus 15 gives 100.
			player.SetLive(Math.Min(player.live+bulletsCount,100), false);
			CallFsm();
			PlayTaked();
		}
		else
		if ( NetManager.isServer ) {
			// The server hands out pickups only to net-user players with a net_control. It
			// notifies that player's connection and destroys the loot.
			if ( player.input && player.input.type == InputControl.Type.NetUser && player.net_control ) {
				player.SetLive(Math.Min(player.live+bulletsCount,100), false);
				if ( NetLoot ) {
					NetLoot.Target_YouTaked( player.input.netInput.connect2player );
				}
				Destroy(gameObject);
			}
		}

	}

	void TryTakeWeapone(PlayerControl player) {
		// An Unknow weapon type cannot be given, so the loot just deactivates.
		if ( weponeType == Weapone.Type.Unknow ) {
			Debug.LogError("TryTakeLoot, but weaponeType is Unknow, loot type: "+type);
			gameObject.SetActive(false);
			
			return;
		}

		if ( NetManager.isSingleMode ) {
			if ( player.TakeGun(weponeType, bulletsCount, isNeedSelectWhenTake(player)) != null ) {
				CallFsm();
				PlayTaked();
			}
		}
		else {
			if ( NetManager.isServer ) {
				if ( player.input && player.input.type == InputControl.Type.NetUser && player.net_control ) {
					bool _isNeedSelectWhenTake = isForceSelectWeapone || player.net_control.NetWeapones.isNeedSelectWhenTake(weponeType);
					player.net_control.NetWeapones.AddWeapone(weponeType, (short)bulletsCount, false, _isNeedSelectWhenTake);
					if ( NetLoot ) {
						NetLoot.Target_YouTaked( player.input.netInput.connect2player );
					}
					Destroy(gameObject);
				}
			}
		}
	}

	/// <summary>
	/// The weapon is selected when forced, or when its level beats the best level carried. Best 2
	/// against loot 3 gives true.
	/// </summary>
	bool isNeedSelectWhenTake(Control control) {
		if ( isForceSelectWeapone )
			return true;
		int lev = 0;
		foreach ( Weapone weapone in control.weapones ) {
			if ( weapone ) {
				lev = Math.Max(lev, WeaponeInfo.GetLevel(weapone.type));
			}
		}
		return lev < WeaponeInfo.GetLevel(weponeType);
	}

	bool isValidPlayer(PlayerControl playerControl) {
		return playerControl && !playerControl.isDead;
	}
	
	public void PlayTaked() {
		gameObject.SetActive(false);
		CachParticles.me.PlayAll(transform, takeParticles);
	}
	
	void CallFsm() {
		PlayMakerFSM fsm = GetComponent<PlayMakerFSM>();
		if ( !fsm ) {
			fsm = GetComponentInParent<PlayMakerFSM>();
		}
		if ( fsm ) {
			fsm.Fsm.Event(call_event);
		}
	}

	public void RandomPosFromPlayer(Rigidbody playerBody) {
		Vector3 pos = transform.position;
		// A positive Euler X angle pitches the direction downward by 20 to 60 degrees. A static
		// hit within 3 units from 1.5 above becomes the spot; otherwise the loot is pushed 0.5 to
		// 1.5 units in a random horizontal direction.
		Vector3 random_way = Quaternion.Euler(mRandom.Range(20, 60), mRandom.Range(-180, 180), 0) * Vector3.forward;
		RaycastHit hitInfo = default(RaycastHit);
		if (hPhysics.RayCastOnlyStatic(new Ray(pos+new Vector3(0, 1.5f, 0), random_way), ref hitInfo, 3)) {
			pos = hitInfo.point;
		}
		else {
			Quaternion rot = Quaternion.Euler(0, mRandom.Range(-180, 180), 0);
			pos += rot * (new Vector3(0, 0, mRandom.Range(0.5f, 1.5f)));
		}
		transform.position = pos;
		if ( NetLoot ) {
			NetLoot.pos = pos;
		}
	}

	/// <summary>
	/// Nothing drops for null, for online clients, for non-players or for user-driven players.
	/// </summary>
	public static void SpawnLootFromDeadPlayer (Control control) {
		if ( !control || NetManager.isOnlineClient ) {
			return;
		}
		if ( !(control is PlayerControl) ) {
			return;
		}
		if ( control.isInputFromUser() ) {
			return;
		}
		Weapone.Type selectedType = control.selectWeapone ? control.selectWeapone.type : Weapone.Type.Unknow;
		// The player switches to bare hands before weapons are taken away.
		if ( control.net_control ) {
			control.net_control.NetWeapones.SetSelectWepone(Weapone.Type.Player_Hand);
		}
		else {
			control.SetSelectWeapone(null);
		}
		const float skipNeedWeapone_dt = 1000*5;
		for (int i=0; i<control.weapones.Count; i++) {
			Weapone weapone = control.weapones[i];
			if ( weapone.totalBulletsCount > 0 && weapone.isShowOnUIAmountOfItems() && weapone.type != Weapone.Type.Player_Hand ) {
				// Only the selected weapon and weapons used within the last 5000 ms drop, and only
				// if they have bullets, show on the UI and are not the hand.
				if ( weapone.type == selectedType || !(nTime.GameThisFrame - weapone.lastTimeUse > skipNeedWeapone_dt) ) {
					LootGlobalData.me.TryCreateOne(LootGlobalData.InitData.Init(weapone), control);
					if ( control.net_control ) {
						control.net_control.NetWeapones.RemoveByType(weapone.type);
					}
					else {
						control.RemoveWeapone(weapone.type);
					}
					i--;
				}
			}
		}
		// The 15-health Aspirine drop at the body position is created only when
		// NetManager.isServer is true.
		if ( !NetManager.isServer ) {
			return;
		}
		LootGlobalData.InitData initData = new LootGlobalData.InitData() {
			lootType = Type.Aspirine,
			setBulletsCount = 15,
			isNeedRandomPos = true,
			ignoreBody = control.body,
			setPos = control.body_pos
		};
		initData.InitRandomDropLive();
		LootGlobalData.me.TryCreateOne(initData, control);
	}
}
