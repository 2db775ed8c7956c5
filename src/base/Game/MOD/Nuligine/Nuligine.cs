using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// The game's main object: it lives in scene "Misc", holds the shared prefabs and materials, and drives
// each frame the parts that have no Update of their own.
public class Nuligine : MonoBehaviour
{
	internal static Nuligine me;
	internal static bool RealGame;
	internal static bool nowInFocus = true;
	internal static Control g_createControlFrom;
	internal static List<Material> tmp_matList = new List<Material>();

	public UI ui;
	public Weapones weapones;
	public Materials materials;
	public Destruction destruction;
	public MapProLoader map;
	public bool Init_TouchsUI_InEditor;

	internal bool isPaused;
	internal Vector3 lastEditorCamPos;

	[Serializable]
	public class UI
	{
		public GameObject menuEsc;
		public MenuBuy menuBuy;
		public AskBoxUI askBoxUI;
		public PopupMessage PupuMessage;
		public ParkingMessage ParkMessage;
		public Touchs menuTouchs;
		public GamePhone gamePhone;
		public MissionResultUI missionResutUI;
		public DeliveryCarUI deliveryUI;
		public UI_EventIcon EventIconDead;
		public UI_EventIcon EventLiveChanget;
		public TargetPointerData targetPointerData;
		public NetUI_PlayersList netPalyersList;
		public NetUI_ServerInfo netUiServerInfo;
		public CPC_CameraPath testCamPath;

		int skipEscFrame = -1;

		// The key that closed a menu this frame must not open the Esc menu again.
		internal void SkipEsc()
		{
			skipEscFrame = Time.frameCount;
		}

		internal bool isEscSkipped { get { return skipEscFrame == Time.frameCount; } }
	}

	[Serializable]
	public class Weapones
	{
		public WeaponeInfo hand, gun, usp, deagle, uzi, mp5, bison, ak47, m4a1, famas, bomb;
		public GameObject[] bullets;
		public GameObject[] rockets;
		public GameObject[] mines;

		internal IEnumerable<WeaponeInfo> humanWeapones
		{
			get
			{
				foreach (var info in new[] { hand, gun, usp, deagle, uzi, mp5, bison, ak47, m4a1, famas, bomb })
					if (info)
						yield return info;
			}
		}

		internal WeaponeInfo TryFindByType(Weapone.Type type)
		{
			foreach (var info in humanWeapones)
				if (info.type == type)
					return info;
			return null;
		}
	}

	[Serializable]
	public class Materials
	{
		public Material trassa;
		public Material trassa_in_editor;
		public Material motionBlurSkining;
	}

	[Serializable]
	public class DestructionCarWindows
	{
		public ParticleSystem medium;
		public ParticleSystem big;
	}

	[Serializable]
	public class Destruction
	{
		public DestructionCarWindows CrashCarWindows;
		public ParticleSystem CarExplosionLow;
		public ParticleSystem CarExplosionHi;
	}

	void Awake()
	{
		me = this;
		RealGame = SceneManager.GetActiveScene().name == "Misc";
	}

	void Start()
	{
		if (GameUI.me)
			GameUI.me.Init();
	}

	void OnDestroy()
	{
		if (me == this)
			me = null;
	}

	void OnApplicationFocus(bool hasFocus)
	{
		nowInFocus = hasFocus;
	}

	void Update()
	{
		nTime.UpTime();
		nTime.UpTimeScale();
		nTime.curFrameID++;
		Scenes.CheckOnLoad();
		Probe.Check();
		if (Settings.me)
			Settings.me.Up();
		if (SettingsValues.me != null)
			SettingsValues.me.Update();

		bool isServer = NetManager.isServer;
		for (int i = 0; i < InputControl.inputs.Count; i++)
			InputControl.inputs[i].UpdateManual(isServer);
		if (Cam.me)
			Cam.me.ManualUpdate();

		if (hFPS.me)
			hFPS.me.mUpdate();

		for (int i = 0; i < Control.controls.Count; i++)
		{
			Control control = Control.controls[i];
			for (int w = 0; w < control.weapones.Count; w++)
				control.weapones[w].mUpdate();
			PlayerControl player = control as PlayerControl;
			if (player && player.sound && player.sound.enabled)
				player.sound.mUpdate();
		}

		// Each control works out how far the camera is and whether it sees it, and puts its view (model, wheels, a
		// seated player) on its body: a human's view turns with it, its animator moving it by root motion, seen or not.
		for (int i = 0; i < Control.controls.Count; i++)
		{
			Control control = Control.controls[i];
			control.isNeedUpdateViewPos();
			control.SetViewPosOnBody();
		}

		Loot.UpdateGlobal();
		DistanceView.UpdateAllInstances();

		if (Input.GetKeyDown(KeyCode.Escape) && !ui.isEscSkipped && !FlyCamera.me)	// photo mode takes its own Escape
			Esc(true);
	}

	void LateUpdate()
	{
		UI_EventIcon.ManualLateUpdate();
		DistanceManager.Update();
	}

	void FixedUpdate()
	{
		Cam.FixedUpdate();
		FixedUpForControls(false);
		// then the humans' hands and bodies reach for their IK targets (wheel, door handle)
		for (int i = 0; i < PlayerIK.arr.Count; i++)
			PlayerIK.arr[i].FixedUpAfterControls();
	}

	// Every root control steps its physics; the children are stepped by their parents.
	internal void FixedUpForControls(bool calledFromParent)
	{
		for (int i = 0; i < Control.controls.Count; i++)
		{
			Control control = Control.controls[i];
			if (!control.parent_control)
				control.mFixedUpdate(calledFromParent);
		}
	}

	// Opens the pause menu, or goes back to the game from it.
	internal void Esc(bool fromKey)
	{
		if (MenuEsc.me)
		{
			if (fromKey && !MenuEsc.me.IgnoreBackButton)
				MenuEsc.me.BackToGame();
			return;
		}
		MenuEsc.OpenIt();
	}
}
