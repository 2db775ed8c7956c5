/*
 * Base component for controllable entities such as CarControl and PlayerControl: it tracks health,
 * weapons, parent and child seating, a cached copy of rigidbody state and camera-distance
 * visibility. Each enabled instance joins the static controls list in OnEnable and leaves it on
 * disable or destroy. Health changes go through SetLive, which applies them on the server and then
 * broadcasts through net_control, or applies them locally when there is no net_control. Weapon
 * selection likewise goes through net_control when present, otherwise straight to
 * _ActualSelectWeapone. UpBodyInfo copies rigidbody pose and velocities into the body_* fields
 * that the velocity, transform and view-distance methods read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Control : MonoBehaviour, InputBut.IEvent {
	internal static bool ManIs;
	/// <summary>
	/// When true, CheckWeapone ignores the fire button completely, both press and release.
	/// </summary>
	internal static bool NeedSkipOneFire_Or_Beat_Frame;
	/// <summary>
	/// When this is set to null, _ActualSelectWeapone falls back to the first weapon in weapones
	/// that reports isDefWeapone.
	/// </summary>
	internal Weapone selectWeapone;
	public string prefabName;
	/// <summary>
	/// Order matters: that fallback picks the first default weapon, and SetSelectWeapone can move
	/// the chosen weapon to the end.
	/// </summary>
	internal List<Weapone> weapones = new List<Weapone>();

	/// <summary>
	/// Registry of enabled controls; the isAdded flag keeps each instance in it at most once.
	/// </summary>
	static internal List<Control> controls = new List<Control>();

	private InputControl _input;

	public InputControl input { get { return _input; } set { _input = value; } }

	internal float ang;
	/// <summary>
	/// The four CarLines2D helpers are built in Awake, each bound to this control; the offsets on
	/// bbox_h and temp_offset_bbox are also set there.
	/// </summary>
	internal CarLines2D bbox;
	internal CarLines2D bbox_h;
	internal CarLines2D temp_bbox;
	internal CarLines2D temp_offset_bbox;

	private bool is_traffic_fixed;
	/// <summary>
	/// Cached rigidbody state, refreshed by UpBodyInfo and SetPosAndRot; body_rot_inv is always
	/// recomputed together with body_rot.
	/// </summary>
	internal Vector3 body_pos;
	internal Quaternion body_rot = Quaternion.identity;
	internal Quaternion body_rot_inv = nHelp.Inverse(Quaternion.identity);
	internal Vector3 body_dir;
	/// <summary>
	/// World velocity rotated into body-local axes by body_rot_inv.
	/// </summary>
	internal Vector3 body_linear;
	internal Vector3 body_linearW;
	internal Vector3 body_angularW;
	/// <summary>
	/// linM and angM are the magnitudes of body_linearW and body_angularW.
	/// </summary>
	internal float linM;
	internal float angM;
	public bool isLocked;

	/// <summary>
	/// _live only changes through _ActualSetLive, which turns anything at or below Epsilon into 0,
	/// so isAlive and !isDead agree.
	/// </summary>
	internal bool isAlive { get { return _live > 0; } }
	/// <summary>
	/// Starting health; OnDisable resets it to the same 85 through SetLive.
	/// </summary>
	private float _live = 85f;
	internal float live { get { return _live; } }
	internal float distToCam;
	/// <summary>
	/// Added to the measured camera distance; on the server or in a menu it becomes distToCam by
	/// itself.
	/// </summary>
	internal float test_dist2camOffset = 0;
	internal bool is_view_visibled_in_cam = true;
	internal float timeCheckBodySleep;
	internal float lastCollisionSound;
	internal bool isBodySleep;
	internal NetControl net_control;
	internal Control parent_control;
	/// <summary>
	/// Kept in step with parent_control by SetParentControlV: a child appears here exactly when its
	/// parent_control is this control.
	/// </summary>
	internal List<Control> child_controls = new List<Control>();
	/// <summary>
	/// Game time of the last drop to zero; timeLiveOverZero records the last rise back above zero.
	/// </summary>
	internal float timeLiveZero;
	internal float timeLiveOverZero;

	public Transform tr_view;
	public Transform tr_data;
	public Rigidbody body;
	public Collider body_collider;
	public Sitdown[] sitdowns;
	public MeshesLoader meshes_loader;
	public ControlTriggers triggers;
	public Transform CamViewBox;
	public Bounds bounds;
	public ControlLog log;
	internal List<WeaponeCollisionMesh> weaponeCollisonMeshes = new List<WeaponeCollisionMesh>();

	internal bool isUsedInMenu;

	internal DistType2Cam Dist2CamType;
	internal Quaternion cur_cam_dir = Quaternion.identity;
	/// <summary>
	/// Extends the show distance in isNeedUpdateViewPos, and any positive value forces the control
	/// visible.
	/// </summary>
	public float AdditionalyViewDistance;

	internal InputControl inputOwner;

	public Vector3 body_shape_center_offset;
	public Vector3 body_shape_scale;

	/// <summary>
	/// Arguments for SetParentControlV, bundled so they can be built from network data or locally.
	/// </summary>
	public struct SetParentData {
		internal Control control;
		internal Sitdown.SitID sitID;
		internal bool resetPosRot;
		internal Vector3 pos;
		internal uint rot;
		internal int needAnimEnter;
		internal PlayerEnterTo.CarExitType ExitType;

		/// <summary>
		/// A null GameObject, or one without a NetControl, yields a null control, which detaches
		/// from the parent; ExitType keeps its default.
		/// </summary>
		public static SetParentData FromNetControl(GameObject netControlGo, Sitdown.SitID setSitData, bool resetPosRot, Vector3 pos, uint rot, int animEnter) {
			SetParentData r = new SetParentData();
			NetControl ctrl = netControlGo ? netControlGo.GetComponent<NetControl>() : null;
			r.control = ctrl ? ctrl.control : null;
			r.sitID = setSitData;
			r.resetPosRot = resetPosRot;
			r.pos = pos;
			r.rot = rot;
			r.needAnimEnter = animEnter;
			return r;
		}

		/// <summary>
		/// Reverse of FromNetControl: null unless the control has a net_control.
		/// </summary>
		internal GameObject netControlGo {
			get {
				return !control || !control.net_control ? null : control.net_control.gameObject;
			}
		}

		public static SetParentData Def(Control enterToControl, Sitdown.SitID sitName, PlayerEnterTo.CarExitType exitType) {
			return new SetParentData() { control = enterToControl, sitID = sitName, ExitType = exitType };
		}
	}

	/// <summary>
	/// On the server, friendly fire is dropped, and the RPC and LiveChanget broadcast happen only
	/// when _ActualSetLive reports a real change. A networked client does nothing here and waits
	/// for the server. With no net_control the value is applied locally.
	/// </summary>
	internal void SetLive(float value, bool isInitLive = false, WhoKill who = default(WhoKill)) {//server side
		if(NetManager.isServer) {
			float wasLive = _live;
			if(net_control && net_control.isFriendlyFire(who.netInputControl))
				return;

			if(_ActualSetLive(value, isInitLive, who)) {
				if(net_control && net_control.netIdentity.isServer) {///do not use isServer!!!
					net_control.Rpc_SetLive(value, isInitLive, who.net);
					net_control.LiveChanget(wasLive, live, isInitLive, ref who.net);
				}
			}
		} else if(!net_control) {//offline mode
			_ActualSetLive(value, isInitLive, who);
		}
	}

	/// <summary>
	/// Treats tiny or negative health as zero, e.g. 1e-8 or -5 both become 0.
	/// </summary>
	static internal float CheckMinVal(float live) {
		return live <= Mathf.Epsilon ? 0 : live;
	}

	static internal bool isLiveZero(float live) {
		return live <= Mathf.Epsilon;
	}

	/// <summary>
	/// Returns false when the clamped value equals the current one, so callers skip broadcasts.
	/// Example: _live 30 and value -10 give 0, so now_dead is set, timeLiveZero is stamped and loot
	/// spawns.
	/// </summary>
	internal bool _ActualSetLive(float value, bool isInitLive, WhoKill who) {
		float wasLive = _live;
		value = CheckMinVal(value);
		if(_live == value)
			return false;

		bool now_dead = false, was_dead = false;
		if(!isLiveZero(_live) && isLiveZero(value)) {
			timeLiveZero = nTime.GameThisFrame;
			now_dead = true;
		}	else if(isLiveZero(_live) && !isLiveZero(value)) {
			timeLiveOverZero = nTime.GameThisFrame;
			was_dead = true;
		}

		_live = value;
		// _live is assigned before loot spawns and before the hook runs, so both see the new
		// value.
		if(now_dead)
			Loot.SpawnLootFromDeadPlayer(this);
		LiveChanget(wasLive, now_dead, was_dead, isInitLive, who);
		return true;
	}

	internal virtual bool isUseThisSit(Sitdown sit) {
		return false;
	}

	internal bool isDead { get { return live < Mathf.Epsilon; } }
	public enum DistType2Cam {
		Unknow,
		Near,
		Far,
		Far_Unvisible
	}

	protected virtual void LiveChanget(float wasLive, bool now_dead, bool was_dead, bool isInitLive, WhoKill who) {
		
	}
	virtual internal bool isConllisionValid() {
		return true;
	}

	/// <summary>
	/// Outside debug builds any attached log is silenced. The name is cut at the first "(", e.g.
	/// "Car(Clone)" becomes "Car".
	/// </summary>
	virtual internal void Awake() {
		if(log) {
			if(!Debug.isDebugBuild)
				log.logLevel = ControlLog.None;
			
		}


		bbox = new CarLines2D(this);
		bbox_h = new CarLines2D(this);
		temp_bbox = new CarLines2D(this);
		temp_offset_bbox = new CarLines2D(this);
		temp_offset_bbox.offset_w = temp_offset_bbox.offset_h = 1.5f;
		bbox_h.offset_h = 2;
		bbox_h.offset_w -= 0.5f;

		int indexOfSkob = name.IndexOf("(", StringComparison.Ordinal);
		if(indexOfSkob != -1)
			name = name.Substring(0, indexOfSkob);
	}

	virtual internal void ImpactCallBack(ref ImpactHandler.Data data) {

	}

	virtual internal void Start() {

	}

	bool isAdded;
	/// <summary>
	/// Camera distance is computed from the cached body_pos before the view is placed on the body.
	/// </summary>
	virtual protected void OnEnable() {
		if(!isAdded)
			controls.Add(this);
		isAdded = true;
		is_view_visibled_in_cam = true;
		if(meshes_loader) meshes_loader.enabled = true;
		distToCam = hCamera.GetMinDist(ref body_pos);
		SetViewPosOnBody();
	}
	/// <summary>
	/// Resets the instance for reuse. net_control is cleared before SetLive(85), so the reset takes
	/// the local branch on clients and skips the RPC on the server.
	/// </summary>
	virtual protected void OnDisable() {
		if(isAdded)controls.Remove(this);
		isAdded = false;

		RemoveWeapones();
		if(meshes_loader) meshes_loader.enabled = false;

		isLocked = false;
		SetParentControlV(new SetParentData(){ control = null });
		child_controls.Clear();
		net_control = null;
		SetLive(85);

		AdditionalyViewDistance = 0;

		inputOwner = null;
		body.gameObject.SetActive(true);

		test_dist2camOffset = 0;
	}

	/// <summary>
	/// skipSaves stops the deselection from saving the player's weapons. Clearing the selection
	/// still falls back to a default weapon, and hand weapons are kept.
	/// </summary>
	void RemoveWeapones() {
		PlayerWeaponesOwn.me.skipSaves = true;
		_ActualSelectWeapone(null);
		PlayerWeaponesOwn.me.skipSaves = false;

		for(int i = 0; i < weapones.Count;i++) {
			int weaponesCount = weapones.Count;
			Weapone weap = weapones[i];
			if(weap is PlayerWeaponeHand)
				continue;
			Destroy(weap);
			// If destroying changed the list length, i steps back so the element that shifted into
			// slot i isn't skipped.
			if(weaponesCount != weapones.Count)
				i--;
		}
	}

	virtual protected void OnDestroy() {
		if(isAdded) nHelp.RemoveFast<Control>(controls, this);
		isAdded = false;
	}

	/// <summary>
	/// A networked control routes the change through net_control; otherwise it is applied at once.
	/// </summary>
	internal void SetParentControl(Control _parent) {//server side
		if(net_control) {
			net_control.SetParentControl(_parent);
		} else
			SetParentControlV(new SetParentData() { control = _parent });
	}
	///call by net,
	protected internal virtual void SetParentControlV(SetParentData data) {
		// Setting the same parent again returns early, so no duplicate child entries appear; the
		// old link is removed before the new one is added, and a null control only detaches.
		if(data.control == parent_control) return;
		if(parent_control) {
			parent_control.child_controls.Remove(this);
		}

		parent_control = data.control;

		if(parent_control) {
			parent_control.child_controls.Add(this);
		}
	}
	protected internal virtual void SetInputState(InputControl set) {
		if(input == set) return;
	}

	internal virtual bool isPossibleToHandleParent() {
		return false;
	}

	internal bool Intersection(Control with) {
		return false;
	}

	internal void UpdateBBOX() {
		
	}

	/// <summary>
	/// Only acts below 100, and the result is clamped to 0..100, e.g. live 90 plus 25 gives 100.
	/// The return value says only that live was below 100.
	/// </summary>
	internal bool AddLive(int val) {
		if(live < 100.0f) {
			SetLive(Mathf.Clamp(live + val, 0, 100));
			return true;
		}
		return false;
	}

	private string GetName() { return name; }

	private void StartBodyFreeze(float alpha) {
	}

	/// <summary>
	/// Rigid-body point velocity v + ω × r. Example: ω (0,1,0), r (1,0,0) and v (2,0,0) give
	/// (2,0,-1).
	/// </summary>
	internal Vector3 GetBodyVelocityAtPointW(Vector3 worldpos) {
		Vector3 vel = body_linearW;
		Vector3 ang = body_angularW;
		Vector3 r = worldpos - body_pos;
		Vector3 vel2 = Vector3.Cross(ang, r);
		return vel + vel2;
	}

	/// <summary>
	/// Converts a body-local point to world space with the cached pose, then uses the world
	/// version.
	/// </summary>
	private Vector3 GetBodyVelocityAtPoint(Vector3 localpos) {
		return GetBodyVelocityAtPointW(body_pos + body_rot * localpos);
	}

	/// <summary>
	/// When reactivated, the body is moved to the cached pose with forces reset before the cache is
	/// refreshed, so it doesn't resume stale motion.
	/// </summary>
	protected void SetBodyEnable(bool setActive) {
		if(body.gameObject.activeSelf != setActive) {
			body.gameObject.SetActive(setActive);
			if(setActive) {
				body.position = body_pos;
				body.rotation = body_rot;
				nHelp.ResetForces(body);
				UpBodyInfo();
			}
		}
	}

	/// <summary>
	/// An inactive body updates only the pose. An active body also refreshes velocities and guards
	/// its position first.
	/// </summary>
	internal void UpBodyInfo() {
		if(!body.gameObject.activeSelf) {
			body_pos = body.position;
			body_rot = body.rotation;
			body_rot_inv = Quaternion.Inverse(body_rot);
			body_dir = body_rot * Consts.vec3_forward;
		} else {
			bool cathMono = false;
			try {
				body_pos = body.position;
			} catch(Exception) {
				Debug.LogError("ERRM_NaN: cach error, when get position for body " + name, gameObject);
				cathMono = true;
			}
			// A position that can't be read, or is infinite, NaN or too far from the origin,
			// teleports the control to the origin and kills it.
			if(cathMono
				|| float.IsInfinity(body_pos.x)
				|| float.IsNaN(body_pos.x)
				|| float.IsInfinity(body_pos.y)
				|| float.IsNaN(body_pos.y)
				|| float.IsInfinity(body_pos.z)
				|| float.IsNaN(body_pos.z)
				|| body_pos.magnitude > 2.111e+06f
				) {
				Debug.Log("Cath NaN pos for bbody " + name + " body_pos: " + body_pos, gameObject);
				{
					SetPosAndRot(Vector3.zero, Quaternion.identity);
					if(!isDead)
						SetLive(0.0f);
					body_pos = Vector3.zero;
				}
			} else if(body_pos.y < WaterSettings.fallDown && !parent_control) {
				ContolFallDown();

				//one thyc
				body_pos = body.position;
			}
			body_rot = body.rotation;
			body_rot_inv = Quaternion.Inverse(body_rot);
			body_dir = body_rot * Consts.vec3_forward;

			Vector3 body_lin = body.velocity;
			// The difference is taken before body_linearW is overwritten, so it holds the change
			// since the previous call.
			body_linear_diff = body_lin - body_linearW;
			body_linearW = body_lin;
			linM = (float)System.Math.Sqrt((body_linearW.x * body_linearW.x) + (body_linearW.y * body_linearW.y) + (body_linearW.z * body_linearW.z));

			body_angularW = body.angularVelocity;
			angM = (float)System.Math.Sqrt((body_angularW.x * body_angularW.x) + (body_angularW.y * body_angularW.y) + (body_angularW.z * body_angularW.z));
			body_linear = body_rot_inv * (body_linearW);
		}
	}

	internal Vector3 locaToGlobal(Vector3 p) {
		return body_pos + (body_rot * p);
	}

	internal virtual void ContolFallDown() {

	}

	internal CarControl ToCar() {
		return this as CarControl;
	}

	public virtual bool ParentAskCanIUseControl() {
		return false;
	}

	/// <summary>
	/// Searches this control's input and then, depending on the child's own input, each child
	/// recursively.
	/// </summary>
	public bool isContainUser() {
		if(input != null && input.isUser())
			return true;
		for(int i = 0;i < child_controls.Count;i++) {
			if(child_controls[i].isContainUser())
				return true;
		}
		return false;
	}

	public bool isContainAiRacing() {
		if(input && input.ai.isAiRacing())
			return true;
		for(int i = 0;i < child_controls.Count;i++) {
			if(child_controls[i].isContainAiRacing())
				return true;
		}
		return false;
	}

	/// <summary>
	/// Uses GetHandleInput, which subclasses may override to answer for a different input.
	/// </summary>
	virtual public bool isInputFromUserOrCarHandleByUser() {
		InputControl handle = GetHandleInput();
		return handle != null && handle.isUser();
	}

	virtual public InputControl GetHandleInput() {
		return input;
	}


	public bool isInputFromUser() {
		return input != null && input.isUser();
	}

	public bool isParentInputFromUser() {
		return parent_control && parent_control.isInputFromUser();
	}

	/// <summary>
	/// Health is floored at 0; the result is isAlive after SetLive, which on a networked client is
	/// the unchanged current state.
	/// </summary>
	internal virtual bool MinusLive(Vector3 position, float val, WhoKill who) {
		SetLive(Mathf.Max(live - val, 0), false, who);
		return isAlive;
	}

	internal virtual void ExitFromParent() {
	}
	//HANDLER
	internal virtual void ChildStartExist(Control child) {
	}

	internal virtual bool GetCanKill() { return isAlive; }

	public virtual void EventButStart(InputBut.But but, InputControl state) {
		CheckWeapone(but, true);

		if(but == InputBut.But.Camera && isInputFromUser())
			Cam.me.NextSlot();

		// Only a user-driven PlayerControl toggles locks; a networked target is toggled by a
		// command through the handle input, an offline one directly.
		if(but == InputBut.But.LockUnlock && isInputFromUser() && this is PlayerControl) {
			Control near = TouchBut_LockUnlock.CanLockCar(this);
			if(near && near.net_control) {
				GetHandleInput().netInput.Cmd_Lock(near.net_control.gameObject, !near.isLocked);
			} else if(near) {
				near.SetLocked(!near.isLocked, GetHandleInput());
			}
		}
		if(but == InputBut.But.Human_ReloadWeapone && selectWeapone)
			selectWeapone.DoReload();
	}
	/// <summary>
	/// The car-shop menu opens on release and only where canShowSomeMenu allows it.
	/// </summary>
	public virtual void EventButEnd(InputBut.But but, InputControl state) {
		CheckWeapone(but, false);

		if(but == InputBut.But.CarShop && canShowSomeMenu()) {
			MenuEsc showed;
			showed = MenuEsc.OpenIt().ResetAllShowAs();
			showed.needShowCarsOnStart = true;
			showed.IgnoreBackButton = true;
		} else if(but == InputBut.But.Ditonator)
			Bomb.Activate(input);
	}

	/// <summary>
	/// isCar means no parent. The fire button depends on whether this is a CarControl, and the
	/// select button on whether it is seated.
	/// </summary>
	internal virtual void CheckWeapone(InputBut.But but, bool isStart) {
		bool isCar = !parent_control;
		InputBut.But butWeaponeFire, butWeaponeSelect;
		butWeaponeFire = this is CarControl ? InputBut.But.Car_Fire : InputBut.But.Human_Fire;
		butWeaponeSelect = isCar ? InputBut.But.Car_Weapone : InputBut.But.Human_Weapone;
		if(but == InputBut.But.OnlineListPlayers) {
			if(canShowSomeMenu() && !NetManager.isOnlineClient) {	// online its key opens the players list (NetChat)
				GamePhone.Show();
			}
		} else if(but == InputBut.But.Car_Mine && !isCar) {
			// Fires only the first mine weapon of the parent that still has bullets.
			for(int i = 0;i < parent_control.weapones.Count;i++) {
				Weapone weapone = parent_control.weapones[i];
				if((weapone is WeaponeMine1) && weapone.totalBulletsCount > 0) {
					weapone.Fire();
					break;
				}
			}
		} else if(but == InputBut.But.Car_Respaum && !isCar) {
			UI_EventProgressCenter.RespaumPressed(this, isStart);
		} else if(but == butWeaponeFire) {
			if(NeedSkipOneFire_Or_Beat_Frame)
				return;
			// A seated control fires every WeaponeRocket1 of its parent on press only. Otherwise
			// firePressed tracks the hold and a shot fires on press.
			if(parent_control) {
				foreach(Weapone weaponeSlot in parent_control.weapones) {
					if(weaponeSlot is WeaponeRocket1 && isStart) {
						weaponeSlot.Fire();
					}
				}
			} else if(selectWeapone) {
				selectWeapone.firePressed = isStart;
				if(isStart)
					selectWeapone.Fire();
			}
		} else if(but == butWeaponeSelect) {
			if(canShowSomeMenu())
				GameUI.me.weaponeSelect.SetVisible(isStart && !FlyCamera.me, GetHandleInput());
		} else if(but == InputBut.But.EnterToVehice) {
			if(canShowSomeMenu())
				GameUI.me.sitSelect.SetVisible(isStart && !FlyCamera.me, input);
		} else if(isStart && but == InputBut.But.Car_Nitro && parent_control && isPossibleToHandleParent()) {
			if(canShowSomeMenu()) {
				WeaponeAzot1 azot = parent_control.GetWeapone(Weapone.Type.CarAzot) as WeaponeAzot1;
				if(azot)
					azot.FireAzotPressed();
			}
		}
	}

	/// <summary>
	/// Offline always allowed; the server never shows menus; a networked client needs an input and
	/// authority.
	/// </summary>
	bool canShowSomeMenu() {//client side
		if(!net_control)
			return true;
		
		if(NetManager.isServer)
			return false;
		if(!input)
			return false;
		
		return net_control.hasAuthority;
	}

	/// <summary>
	/// Returns the first weapon of that type, or null.
	/// </summary>
	internal Weapone GetWeapone(Weapone.Type byType) {
		for(int i = 0;i < weapones.Count;i++) {
			Weapone w = weapones[i];
			if(w.type == byType)
				return w;
		}
		return null;
	}

	// a control that cannot take new guns (a car) answers with the weapon of this type it already has
	internal virtual Weapone TakeGun(Weapone.Type type, int bulletsCount = -1, bool disableAutoSelect = false) {
		return GetWeapone(type);
	}

	internal virtual bool canSelectWeapone(Weapone set) {
		return true;
	}

	/// <summary>
	/// Flips the flag and stamps the time only when the rigidbody's sleep state has changed.
	/// </summary>
	internal void CheckBodySleep() {
		if(isBodySleep != body.IsSleeping()) {
			isBodySleep = !isBodySleep;
			timeCheckBodySleep = nTime.GameThisFrame;
			mEditorUtility.SetDirty(this);
		}
	}

	virtual internal void WakeUpBody() {
		if(isBodySleep) {
			body.WakeUp();
			timeCheckBodySleep = nTime.GameThisFrame;
			isBodySleep = false;
		}
	}

	/// <summary>
	/// Picks the first weapon of the type, optionally moving it to the end; with no match nothing
	/// changes.
	/// </summary>
	internal void SetSelectWeapone(Weapone.Type set, bool moveSelectWeaponeToLastIndex = false) {
		for(int i = 0;i < weapones.Count;i++) {
			Weapone weapone = weapones[i];
			if(weapone.type == set) {
				if(moveSelectWeaponeToLastIndex && i != weapones.Count - 1) {
					weapones.RemoveAt(i);
					weapones.Add(weapone);
				}
				SetSelectWeapone(weapone);
				return;
			}
		}
	}

	internal void SetSelectWeapone(Weapone set) {
		if(net_control) {
			// A null selection is sent as Player_Hand for players and as Unknow otherwise.
			net_control.NetWeapones.SetSelectWepone(set ? set.type : (this is PlayerControl ? Weapone.Type.Player_Hand : Weapone.Type.Unknow));
		} else
			_ActualSelectWeapone(set);
	}

	/// <summary>
	/// A null request is ignored while a default weapon is selected. Otherwise it selects the first
	/// default weapon. If the old weapon was firing and Human_Fire is still held, the new one keeps
	/// firing at once.
	/// </summary>
	internal void _ActualSelectWeapone(Weapone set) {
		if(set==selectWeapone)
			return;
		if(!set && selectWeapone && selectWeapone.isDefWeapone())
			return;
		bool wasFire = selectWeapone && selectWeapone.firePressed; 
		if(selectWeapone) {
			selectWeapone.YouSelect(false);
			selectWeapone.firePressed = false;
		}
		selectWeapone = set;
		if(!selectWeapone) {
			for(int i = 0;i < weapones.Count;i++) {
				Weapone wap = weapones[i];
				if(wap.isDefWeapone()) {
					selectWeapone = wap;
					break;
				}

			}

		}
		if(selectWeapone) {
			selectWeapone.YouSelect(true);
			if(wasFire && input && input.buts.isPressed(InputBut.But.Human_Fire)) {
				selectWeapone.firePressed = true;
				selectWeapone.Fire();
			}
		}
		PlayerControl player = this as PlayerControl;
		if(isInputFromUser() && player) {
			// Picking a non-default weapon on foot resets the player's pending enter target before
			// the choice is saved.
			if(set && !set.isDefWeapone() && !parent_control)
				player.enterTo.ResetInterTo();
			PlayerWeaponesOwn.me.Save();
		}
		SelectWeaponeChanget();
	}

	virtual protected void SelectWeaponeChanget() {

	}

	public virtual void EventButChange(InputBut.But but, InputControl state) {

	}

	virtual internal void InitCameras(Cam gameCam) {
	}

	/// <summary>
	/// Only a root object's body is shifted, but the cache is refreshed in every case.
	/// </summary>
	public void ApplyOffset(ref Vector3 offset) {
		if(transform.parent == null)
			body.position = body.position + offset;
		UpBodyInfo();
	}

	public virtual void FixIt(bool isNowAppear) {
		SetLive(100);

		foreach(FixIt findComp in GetComponentsInChildren<FixIt>(true)) {
			findComp.Fix(isNowAppear);
		}
	}

	/// <summary>
	/// Server and menu always count as visible. Otherwise the show distance is 90 for cars and 70
	/// for others, or the setting while seated in a car.
	/// </summary>
	internal virtual bool isNeedUpdateViewPos() {
		bool result = false;
		if(NetManager.isServer || isUsedInMenu) {
			result = true;
			distToCam = test_dist2camOffset;
		} else {
			bool isCar = this is CarControl;
			float dist2cam_for_show = isCar ? 90.0f : 70.0f;
			if(parent_control) {
				PlayerControl Player2Sit = this as PlayerControl;
				if(!Player2Sit || (Player2Sit.InCar.carState == PlayerInCar.CarState.InCar)) {
					dist2cam_for_show = SettingsValues.Render.DistanceView.GetDistViewForPlayerInCar();
				}
			}
			dist2cam_for_show += AdditionalyViewDistance;

			bool isParent = parent_control != null;
			Vector3 body_pos_boost = isParent ? parent_control.body_pos : body_pos;

			distToCam = hCamera.GetMinDist(ref body_pos_boost) + test_dist2camOffset;
		
			// Hysteresis: Far_Unvisible starts only past 110% of the show distance. For a car at
			// 90, distance 95 changes nothing, 100 hides it, 50 is Far (over 36) and 30 is Near.
			if(distToCam > dist2cam_for_show) {
				if(Dist2CamType != DistType2Cam.Far_Unvisible && distToCam > dist2cam_for_show * 1.1f)
					SetDistType(DistType2Cam.Far_Unvisible);
			} else {
				SetDistType(distToCam > dist2cam_for_show * 0.4f ? DistType2Cam.Far : DistType2Cam.Near);
			}

			if(Dist2CamType != Control.DistType2Cam.Far_Unvisible) {
				// A seated control inherits the parent's visibility; otherwise a cube of side 7
				// for cars, 4 otherwise, around the body or tr_view is tested against the camera
				// planes.
				if(isParent)
					result = parent_control.is_view_visibled_in_cam;
				if(!result) {
					float boxSize = isCar ? 7 : 4;
					Vector3 boxSizeVec3 = new Vector3(boxSize, boxSize, boxSize);
					Bounds viewNameBounds = new Bounds(tr_view.position, boxSizeVec3);
					Bounds bodyBounds = new Bounds(body_pos, boxSizeVec3);
					result = hCamera.isVisible(hCamera.cameraPlanes, ref bodyBounds) || hCamera.isVisible(hCamera.cameraPlanes, ref viewNameBounds);
				}
			}
		}

		result |= AdditionalyViewDistance > Mathf.Epsilon;

		if(is_view_visibled_in_cam != result) {
			is_view_visibled_in_cam = result;
			ViewVisibleInCamChanged();
		}

		if(is_view_visibled_in_cam)
			meshes_loader.LoadIt();

		return result;
	}

	virtual protected void ViewVisibleInCamChanged() {

	}

	/// <summary>
	/// The hook fires only on real changes and receives the previous type.
	/// </summary>
	void SetDistType(DistType2Cam set) {
		if(Dist2CamType == set)
			return;
		DistType2Cam wasTypeBeforeChange = Dist2CamType;
		Dist2CamType = set;
		Dist2CamWasChanget(wasTypeBeforeChange);
	}

	virtual protected void Dist2CamWasChanget(DistType2Cam wasTypeBeforeChange) {

	}

	virtual internal void SetViewPosOnBody() {

	}

	/// <summary>
	/// Children are updated through the parent with calledFromParent set to true.
	/// </summary>
	virtual internal void mFixedUpdate(bool calledFromParent) {
		for(int i = 0;i < child_controls.Count;i++)
			child_controls[i].mFixedUpdate(true);
	}

	internal void SetCamDirByVector(Vector3 setDir) {
		// Height is dropped so the camera direction is a pure yaw around the up axis.
		setDir.y = 0;
		float ang_ = nVec2.GetAngeInRadiansXZ(setDir);
		SetCamDir(nNode.FromAngleAxis(ang_, Vector3.up));
	}

	internal void SetCamDirByWorldPoint(Vector3 worldPos) {
		SetCamDirByVector(worldPos - body_pos);
	}

	internal void SetCamDir(Quaternion setCurDir) {
		cur_cam_dir = setCurDir;
		// Only an owning online client sends, and only after turning more than 3 degrees from the
		// last sent direction, which limits traffic.
		if(net_control && net_control.hasAuthority && NetManager.isOnlineClient && Quaternion.Angle(net_control.net_camDir, cur_cam_dir) > 3.0f) {
			net_control.net_camDir = cur_cam_dir;
			net_control.Cmd_CamDir(NetCompress.Rotation.Compress(cur_cam_dir));
		}
	}

	internal virtual void EventAllMeshesLoaded() {
		   
	}

	/// <summary>
	/// The rigidbody, its transform and the cache are all set before forces are reset, so the next
	/// physics step starts from rest at the new pose.
	/// </summary>
	public void SetPosAndRot(Vector3 pos, Quaternion rot) {
		body.position = body_pos = pos;
		body.rotation = body_rot = rot;
		body.transform.SetPositionAndRotation(pos, rot);

		nHelp.ResetForces(body);
		UpBodyInfo();
		SetViewPosOnBody();
	}

	public InputControl GetInputFromMinusLive() {
		return input;
	}

	/// <summary>
	/// Only removable weapons are taken out; a selected one is deselected without a fallback, and a
	/// user's loadout is saved.
	/// </summary>
	public void RemoveWeapone(Weapone.Type type) {
		Weapone remWeapone = GetWeapone(type);
		if(remWeapone && remWeapone.isCanRemove()) {
			if(selectWeapone && selectWeapone==remWeapone) {
				remWeapone.YouSelect(false);
				selectWeapone = null;
			}
			weapones.Remove(remWeapone);
			GameObject.Destroy(remWeapone);
			if(isInputFromUser()) {
				PlayerWeaponesOwn.me.Save();
			}
		}
	}

	internal virtual void SetLocked(bool setLocked, InputControl whoChange = null) {
		if(isLocked == setLocked)
			return;
		isLocked = setLocked;
		// The UI prompt appears only when the first user made the change or owns this control; the
		// opposite prompt is cancelled first.
		if(InputControl.firstUser == whoChange || inputOwner == InputControl.firstUser) {
			UI_EventProgressCenter.me.Cancel(isLocked? UI_EventProgressCenter.Type.CarUnLocked : UI_EventProgressCenter.Type.CarLocked);

			UI_EventProgressCenter.me.Begin(isLocked ? UI_EventProgressCenter.Type.CarLocked : UI_EventProgressCenter.Type.CarUnLocked);
		}
	}

	internal virtual bool isCanWeaponDoFire() {
		return true;
	}

	internal virtual bool TryBodyMoveToSleep(List<Rigidbody> alreadyChecked) {
		return false;
	}

	/// <summary>
	/// Change in world velocity between the last two active UpBodyInfo calls.
	/// </summary>
	internal Vector3 body_linear_diff;
	internal Vector3 vel;
}
