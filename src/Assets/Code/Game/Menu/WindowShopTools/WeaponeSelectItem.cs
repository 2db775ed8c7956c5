/*
 * A press-activated entry in a selection tool that, once chosen, charges its cost and runs one
 * in-game action picked by its subType. Awake turns the inspector string SubTypeStr into a
 * SubTypes value. The parent WeaponeSelect asks needFor whether the entry belongs to its current
 * mode and to the controlled object. MakeActive hides that parent and calls doEvent, which sends
 * an analytics event, takes the money and then dispatches to helpers for the camera, skins,
 * fainting, shop menus, car repairs, nitro, weapons, ghost and paint, weapon selection, radio and
 * voice lines. The static canUseCanDelivery flag is shared by every entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class WeaponeSelectItem : MenuPress {
    /// <summary>
    /// Parsed once in Awake; text that matches no SubTypes name leaves the entry as Unknown, and
    /// doEvent does nothing for Unknown.
    /// </summary>
    public string SubTypeStr;
    public string txt;

    /// <summary>
    /// Price checked against Money.Count in doEvent; 0 makes the action free.
    /// </summary>
    public int cost;

	public PlayerSkins.Sex curSex;

	/// <summary>
	/// doEvent plays PleaseWait only while this equals FeMale, so with the default the line plays
	/// unless the inspector changes it.
	/// </summary>
	public PlayerSkins.Sex curSexX = PlayerSkins.Sex.FeMale;

	/// <summary>
	/// Declaration order matters: the isShowFor methods and doEvent test ranges such as
	/// Human_Skin..Human_Car_Delivery and Car_Respaum..Car_Paint, so inserting a value inside a
	/// range changes which entries show and what they do.
	/// </summary>
	internal enum SubTypes {
        Unknown,
        //human
        Human_Skin,
        Human_Faint,
        Human_Car_Delivery,
        Human_Cam,
        //car
        Car_Catapulta,
        Car_Respaum,
        Car_Fix,
        Car_Nitro,
        Car_Weapones,
        Car_Ghost,//призрак
        Car_Paint,
        Car_Cam,


        //human weapone
        BeginWeapones,
		Player_Hand,
		Player_Gun,
		Player_Uzi,
		Player_Ak47,
		Player_Bomb,
		Player_M4A1,
		Player_MP5,
		Player_Deagle,
		Player_Famas,
		Player_Bison,
        Player_Usp,
        Player_Detonator,
        Player_Chainsaw,
		//car weapone
		Car_Weapone_Rocket,
		Car_Weapone_Bullets,
		Car_Weapone_Mine,
        EndWeapone,

        //car
        Car_Radio,

        //other
        Player_GunShop,
        GetOutOfHere,
		PleaseWait,
		OhYeah,
		ItsTheWeekend,
		Omg,
		OkeyLetsGoSound,
		Whaat,
		HolyCow,

		Count
	}

	/// <summary>
	/// Static, so one value is shared by all entries; in a real game any Human_Car_Delivery entry
	/// clears it in Awake, and DeliveryCar also clears it after spawning.
	/// </summary>
	internal static bool canUseCanDelivery = true; 

	internal SubTypes subType;

	internal RectTransform rect;
	internal Image image;

    private void Awake()
    {
        subType = SubTypeStr.ToEnum(SubTypes.Unknown);
        rect = this.GetComponent<RectTransform>();
        // The first child Image; CarRadioChange uses its sprite to pick the station.
        image = this.GetComponentInChildren<Image>();

        if (Nuligine.RealGame)
        {
            if (subType == SubTypes.Human_Car_Delivery)
            {
                canUseCanDelivery = false;
            }
        }
    }


    /// <summary>
    /// Press changes reuse the hover handler because lastSelectImage depends on both flags.
    /// </summary>
    internal override void isNowPressedChanget()
	{
        isUnderMouseChanget();
    }

    internal override void isUnderMouseChanget()
	{
        // lastSelectImage is NearImg only while the entry is both hovered and pressed, and null
        // otherwise.
        WeaponeSelect ws = GetComponentInParent<WeaponeSelect>();
        if (ws)
			ws.lastSelectImage = isUnderMouse && isNowPressed ? NearImg : null;
    }


    internal Image NearImg;
    /// <summary>
    /// Stores the paired image and makes its first child the intersection rect; that child's Image
    /// is disabled, so the rect stays invisible.
    /// </summary>
    internal void SetNearImg(Image setImg)
    {
        NearImg = setImg;
        customIntersectionRect = NearImg.transform.GetChild(0).GetComponent<RectTransform>();
        var img = customIntersectionRect.GetComponent<Image>();
        if (img)
            img.enabled = false;
    }


	internal override void MakeActive(bool isMouseKlick)
	{
        Debug.Log("PressEvent, name "+this.name);

        // The parent tool is hidden before the action runs, so the menu closes even when doEvent
        // returns early, for example for lack of money.
        GetComponentInParent<WeaponeSelect>().gameObject.SetActive(false);
        doEvent(InputControl.GetFirstUser());
    }


	/// <summary>
	/// True for Human_Cam and for Human_Skin, Human_Faint and Human_Car_Delivery, the three values
	/// in the range.
	/// </summary>
	internal bool isShowForHuman()
	{
        if (subType == SubTypes.Human_Cam)
            return true;
		if (subType >= SubTypes.Human_Skin && subType <= SubTypes.Human_Car_Delivery)
			return true;

		return false;
	}

	/// <summary>
	/// The gun shop entry always shows; entries from Player_Hand to Player_Chainsaw show only when
	/// isExistsWeapone finds the weapon for the current control.
	/// </summary>
	internal bool isShowForHumanWeapone(InputControl input)
	{
        if (subType == SubTypes.Player_GunShop)
            return true;

        if (subType >= SubTypes.Player_Hand && subType <= SubTypes.Player_Chainsaw)
		{
			if (isExistsWeapone(input.current))
				return true;
		}
		return false;
	}

	/// <summary>
	/// The catapult shows only when the current control is a PlayerControl whose physics allows it;
	/// the range keeps Respaum, Fix, Nitro, Ghost and Paint, with Car_Weapones excluded here.
	/// </summary>
	internal bool isShowForCar(InputControl input)
	{
        if (subType == SubTypes.Car_Cam)
            return true;

        if (subType == SubTypes.Car_Catapulta)
		{
			PlayerControl player = input.current as PlayerControl;
			if (player && player.physics.can_catapulta_do)
				return true;
		}
		if (subType >= SubTypes.Car_Respaum && subType <= SubTypes.Car_Paint && subType != SubTypes.Car_Weapones)
			return true;

		return false;
	}

	/// <summary>
	/// Car weapon entries are shown without checking whether the car has the weapon.
	/// </summary>
	internal bool isShowForCarWeapone()
	{
		if (subType >= SubTypes.Car_Weapone_Rocket && subType <= SubTypes.Car_Weapone_Mine)
			return true;
		if (subType == SubTypes.Car_Weapones)
			return true;
		return false;
	}

	/// <summary>
	/// Eight voice-line types make up the word mode.
	/// </summary>
	internal bool isShowForWord()
	{
        if (subType == SubTypes.PleaseWait)
            return true;
        if (subType == SubTypes.GetOutOfHere)
            return true;

        if (subType == SubTypes.OhYeah)
			return true;
		if (subType == SubTypes.ItsTheWeekend)
			return true;
		if (subType == SubTypes.Omg)
			return true;
		if (subType == SubTypes.OkeyLetsGoSound)
			return true;
		if (subType == SubTypes.HolyCow)
			return true;
		if (subType == SubTypes.Whaat)
			return true;
		return false;
	}

	/// <summary>
	/// Order: guard, analytics, affordability, charge, dispatch. The analytics event is sent even
	/// when the player cannot pay, and money is taken before the target type is checked, so the
	/// charge happens even when no branch below matches.
	/// </summary>
	internal void doEvent(InputControl input)
	{
		if (!input.currentOrParent || subType == SubTypes.Unknown)
			return;

		string eventName = "WeaponeEvent";
		Dictionary<string,object> param_list = new Dictionary<string, object>();
		param_list.Add("type", this.SubTypeStr);
		Analytics.CustomEvent(eventName, param_list);

		Debug.Log("do event "+ this.SubTypeStr);

		// Example: cost 50 with Money.Count 40 returns here with nothing charged.
		if (cost > Money.Count)
			return;

		Money.Minus(cost, "Event_" + this.SubTypeStr);

		CarControl car = input.currentOrParent as CarControl;
		PlayerControl player = input.currentOrParent as PlayerControl;
		// The camera and the four human checks are separate ifs; the else-if chain starts at
		// Catapulta, so only one of the later actions runs.
		if (subType == SubTypes.Human_Cam || subType == SubTypes.Car_Cam)
		{
			Cam.me.NextSlot();
		}
		if (subType == SubTypes.Human_Skin && player)
		{
			SwitchPlayer(input);
		}
		if (subType == SubTypes.Human_Faint && player)
		{
			Faint(player);
		}
		if (subType == SubTypes.Human_Car_Delivery && player)
		{
			OpenCarShop(player);
		}
		if (subType == SubTypes.Player_GunShop && player)
		{
			OpenGunShop(player);
		}
		// In the chain, car actions need a CarControl, voice lines need a PlayerControl, and the
		// weapon range runs on any control through PlayerWeaponeSelect.
		if (subType == SubTypes.Car_Catapulta  && car)
		{
			Catapulta(input);
		}
		else if (subType == SubTypes.Car_Fix && car)
		{
			car.FixIt(false);
		}
		else if (subType == SubTypes.Car_Nitro && car)
		{
			WeaponeAzot1.FillNitro(car, false);
		}
		else if (subType == SubTypes.Car_Weapones && car)
		{
			FillWeapones(car);
		}
		else if (subType == SubTypes.Car_Ghost && car)
		{
			Ghost(car);
		}
		else if (subType == SubTypes.Car_Paint && car)
		{
			CarPaint(car);
		}
		else if (subType > SubTypes.BeginWeapones && subType < SubTypes.EndWeapone)
		{
			//weapones
			PlayerWeaponeSelect(input.currentOrParent);
		}
		else if ( subType == SubTypes.Car_Radio )
		{
			CarRadioChange();
		}
		else if (subType == SubTypes.Whaat && player)
		{
			Whaat(player);
		}
		else if (subType == SubTypes.OhYeah && player)
		{
			OhYeah(player);
		}
		else if(subType == SubTypes.PleaseWait && player && curSexX == PlayerSkins.Sex.FeMale)
        {
			PleaseWaitSound(player);
		}
		else if (subType == SubTypes.Omg && player)
		{
			Omg(player);
		}
		else if (subType == SubTypes.ItsTheWeekend && player)
		{
			ItsTheWeekend(player);
		}
		else if (subType == SubTypes.HolyCow && player)
		{
			HolyCow(player);
		}
		else if (subType == SubTypes.OkeyLetsGoSound && player)
		{
			OkayLetsGoSound(player);
		}
		else if (subType == SubTypes.GetOutOfHere && player)
		{
			GetOutOfHere(player);
		}
	}

    /// <summary>
    /// Each voice line plays clip index n from WordForHuman for male players or from WordForWoman
    /// otherwise: PleaseWait 0, OkayLetsGo 1, OhYeah 2, ItsTheWeekend 3, Whaat 4, HolyCow 5, Omg 6.
    /// Both arrays need at least seven clips.
    /// </summary>
    void PleaseWaitSound(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForHuman[0]);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForWoman[0]);
        }
    }

    void OkayLetsGoSound(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForHuman[1]);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForWoman[1]);
        }
    }

    void OhYeah(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForHuman[2]);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForWoman[2]);
        }
    }

    void ItsTheWeekend(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForHuman[3]);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForWoman[3]);
        }
    }

    /// <summary>
    /// Unlike the other lines, this one uses two dedicated clips instead of the indexed arrays.
    /// </summary>
    void GetOutOfHere(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                GetOutofHere);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                GoodByeWoman);
        }
    }

    void Whaat(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForHuman[4]);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForWoman[4]);
        }
    }

    void HolyCow(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForHuman[5]);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForWoman[5]);
        }
    }

    void Omg(PlayerControl player)
    {
        if (player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForHuman[6]);
        }
        if (!player.isMale)
        {
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.
                WordForWoman[6]);
        }
    }

    /// <summary>
    /// Opens the escape menu with its views reset, asks it to start on the guns page and makes it
    /// ignore the back button.
    /// </summary>
    void OpenGunShop(PlayerControl player)
    {
        var it = MenuEsc.OpenIt().ResetAllShowAs();
        it.needShowGunsOnStart = true;
        it.IgnoreBackButton = true;
    }

  

    void OpenCarShop(PlayerControl player)
    {
        var it = MenuEsc.OpenIt().ResetAllShowAs();
        it.needShowCarsOnStart = true;
        it.IgnoreBackButton = true;
    }

    /// <summary>
    /// On a networked player only the side with authority sends the faint command; other sides
    /// return silently. Offline, the ragdoll faints directly.
    /// </summary>
    void Faint(PlayerControl player)
	{
        if (player.net_control)
        {
            if (!player.net_control.hasAuthority)
                return;

            player.net_control.syncPlayer.CallCmd_Faint();
        }
        else
        {
            player.ragdoll.Faint();
        }
    }

	/// <summary>
	/// The station comes from this entry's sprite; nothing happens when there is no Radio.
	/// </summary>
	void CarRadioChange()
	{
		if ( Radio.me == null )
			return;

		Radio.me.SetSelectRadio( image.sprite );
	}

	void Ghost(CarControl car)
	{
		// The car body moves to the respawn layer; nothing in this class moves it back.
		GameObject carBody = car.body.gameObject;
		carBody.layer = hPhysics.carRespaumLayer;
	}

	/// <summary>
	/// With no texture, a random one is tried and the view changes only if that still leaves none.
	/// With a texture already set, the view changes. A successful random texture ends the call with
	/// no view change.
	/// </summary>
	void CarPaint(CarControl car)
	{
		var CarMaterial = car.GetComponent<CarMaterial>();
		if ( CarMaterial )
		{
			if (CarMaterial.texture == default(Texture))
			{
				CarMaterial.RandomTextureIfPossible();
				if (CarMaterial.texture == default(Texture))
				{
					CarMaterial.ChangeView(true);
					return;
				}
			}
			else
			{
				CarMaterial.ChangeView(true);
			}
		}
	}

	/// <summary>
	/// Maps the entry to the exact weapon component class. Player_Hand, Player_Detonator and any
	/// value without a branch fall back to PlayerWeaponeHand.
	/// </summary>
	Type GetWeaponeSystemType()
	{
		Type type = typeof(PlayerWeaponeHand);
        if (subType == SubTypes.Player_Gun)
        {
            type = typeof(PlayerWeaponePistol);
        }
        else if (subType == SubTypes.Player_Ak47)
        {
            type = typeof(PlayerWeaponeAk47);
        }
        else if (subType == SubTypes.Player_M4A1)
        {
            type = typeof(PlayerWeaponeM4A1);
        }
        else if (subType == SubTypes.Player_MP5)
        {
            type = typeof(PlayerWeaponeMP5);
        }
        else if (subType == SubTypes.Player_Deagle)
        {
            type = typeof(PlayerWeaponeDeagle);
        }
        else if (subType == SubTypes.Player_Famas)
        {
            type = typeof(PlayerWeaponeFamas);
        }
        else if (subType == SubTypes.Player_Usp)
        {
            type = typeof(PlayerWeaponeUsp);
        }
        else if (subType == SubTypes.Player_Bison)
        {
            type = typeof(PlayerWeaponeBison);
        }
        else if (subType == SubTypes.Player_Uzi)
        {
            type = typeof(PlayerWeaponeUzi);
        }
        else if (subType == SubTypes.Player_Bomb)
        {
            type = typeof(PlayerWeaponeBomb);
        }
        else if (subType == SubTypes.Player_Chainsaw)
        {
            type = typeof(Chainsaw);
        }
        else if (subType == SubTypes.Car_Weapone_Rocket)
		{
			type = typeof(WeaponeRocket1);
		}
		else if (subType == SubTypes.Car_Weapone_Bullets)
		{
			type = typeof(WeaponeGun1);
		}
		else if (subType == SubTypes.Car_Weapone_Mine)
		{
			type = typeof(WeaponeMine1);
		}

		return type;
	}

	/// <summary>
	/// Player weapons only; Chainsaw, Detonator and the car weapons return Unknow.
	/// </summary>
	Weapone.Type GetWeaponeType()
	{
        if (subType == SubTypes.Player_Hand)
        {
            return Weapone.Type.Player_Hand;
        }
        if (subType == SubTypes.Player_Gun)
        {
            return Weapone.Type.Player_Pistol;
        }
        if (subType == SubTypes.Player_Ak47)
        {
            return Weapone.Type.Player_Ak47;
        }
        if (subType == SubTypes.Player_M4A1)
        {
            return Weapone.Type.Player_M4A1;
        }
        if (subType == SubTypes.Player_MP5)
        {
            return Weapone.Type.Player_MP5;
        }
        if (subType == SubTypes.Player_Deagle)
        {
            return Weapone.Type.Player_Deagle;
        }
        if (subType == SubTypes.Player_Famas)
        {
            return Weapone.Type.Player_Famas;
        }
        if (subType == SubTypes.Player_Usp)
        {
            return Weapone.Type.Player_Usp;
        }
        if (subType == SubTypes.Player_Bison)
        {
            return Weapone.Type.Player_Bison;
        }
        if (subType == SubTypes.Player_Uzi)
        {
            return Weapone.Type.Player_Uzi;
        }
        if (subType == SubTypes.Player_Bomb)
        {
            return Weapone.Type.Player_BombMagnet;
        }

        return Weapone.Type.Unknow;
	}


	/// <summary>
	/// Matches by exact runtime type, so a subclass of the wanted type does not match. A mine is
	/// fired instead of selected, only the first match is used, and nothing happens if none is
	/// found.
	/// </summary>
	void PlayerWeaponeSelect(Control control)
	{
		Type type = GetWeaponeSystemType();

		for (int i = 0; i < control.weapones.Count; i++)
		{
			Weapone weapone = control.weapones[i];
			if (weapone.GetType() == type)
			{
				if (subType == SubTypes.Car_Weapone_Mine)
				{
					weapone.Fire();
				}
				else
				{
					control.SetSelectWeapone(weapone);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Players are checked against the ownership registry through GetWeaponeType; any other control
	/// is searched for an installed component of the exact type.
	/// </summary>
	bool isExistsWeapone(Control control)
	{
        if (control as PlayerControl)
        {
            return PlayerWeaponesOwn.me.isShowWeaponeInWeaponeSelectTool(GetWeaponeType());
        }
        else
        {
            Type type = GetWeaponeSystemType();

            for (int i = 0; i < control.weapones.Count; i++)
            {
                Weapone weapone = control.weapones[i];
                if (weapone.GetType() == type)
                {
                    return true;
                }
            }
        }

		return false;
    }

	/// <summary>
	/// Adds the AI_Race_FireTo component if it is missing, then calls Create on every WeaponeSetup
	/// except those holding nitro, which Car_Nitro handles.
	/// </summary>
	void FillWeapones(CarControl car)
	{
		if (car.GetComponent<AI_Race_FireTo>() == null)
		{
			car.gameObject.AddComponent<AI_Race_FireTo>();
		}

		WeaponeSetup[] ar = car.GetComponentsInChildren<WeaponeSetup>();
		for (int i = 0; i < ar.Length; i++)
		{
			if (ar[i].SelectPrefab is WeaponeAzot1)
				continue;
			ar[i].Create();
		}
	}

	/// <summary>
	/// Coroutine. The target is 1.5 units right and 1.5 ahead of the player in the player's own
	/// rotation. If no car control is ready, a random one is loaded; then GetOrCreate is polled
	/// once per frame until it returns an item. The car is aligned there and given a random
	/// texture.
	/// </summary>
	IEnumerator DeliveryCar(Control player)
	{
		Quaternion rot = player.body.rotation;
		Vector3 pos = player.body.position + rot * new Vector3(1.5f, 0, 1.5f);

        var readyCon = ControlArray.byType(ControlArray.Type.Car).GetReadyControl();
        if (readyCon == null)
        {
            var ccon = ControlArray.byType(ControlArray.Type.Car).GetRandomControl();
            if (ccon != null)
                ccon.LoadControl();
        }

        TrafficItem spawn = null;
		while (spawn == null)
		{
			spawn = ControlArray.byType(ControlArray.Type.Car).GetOrCreate(null);
			if (spawn)
			{
				CarControl car = spawn.control as CarControl;
				if (car != null)
				{
					car.Align(pos, rot, 8);
					var carMat = car.GetComponent<CarMaterial>();
					if ( carMat )
						carMat.RandomTextureIfPossible();
				}
			}
			else
			{
				yield return null;
			}
		}
		canUseCanDelivery = false;
	}

	/// <summary>
	/// Ejects the player from the parent vehicle only when the player has both a parent and
	/// physics.
	/// </summary>
	void Catapulta(InputControl input)
	{
		PlayerControl player = input.current as PlayerControl;
		if (player && player.parent_control && player.physics)
		{
			player.InCar.ExitFromParent(true);
		}
	}

    /// <summary>
    /// Swaps to the next valid human after the current one. If there is none, nothing changes. The
    /// new body takes the old pose and the input, and its view is randomized. The old body is
    /// disabled if it is a traffic item and destroyed otherwise.
    /// </summary>
    void SwitchPlayer(InputControl input)
    {
		var p = (PlayerControl)input.current;
		ControlArray ca = ControlArray.byType(ControlArray.Type.Human);
		ControlArray.ControlItem nc = ca.NextFromWalidFrom(p);
        if (nc == null)
            return;
        
        Control c = ca.GetOrCreateByName(nc.name).control;
        c.SetPosAndRot(p.body_pos, p.body_rot);
        input.SetCurrent(c);
		
		var rv = c.GetComponent<RandomView>();
		if (rv != null) rv.ChangeView(false);

		var traffic = p.GetComponent<TrafficItem>();
        if (traffic)
            traffic.enabled = false;
        else
            Destroy(p.gameObject);
	}

    /// <summary>
    /// Each WeaponeSelect mode uses one predicate; radio mode accepts only Car_Radio.
    /// </summary>
    internal bool needFor(WeaponeSelect weaponeSelect, InputControl input)
    {
        if (weaponeSelect.subType == WeaponeSelect.SubType.Word)
            if (isShowForWord())
                return true;

        if (weaponeSelect.subType == WeaponeSelect.SubType.Human)
            if (isShowForHuman())
                return true;

        if (weaponeSelect.subType == WeaponeSelect.SubType.HumanWeapone)
            if (isShowForHumanWeapone(input))
                return true;

        if (weaponeSelect.subType == WeaponeSelect.SubType.Car)
            if (isShowForCar(input))
                return true;

        if (weaponeSelect.subType == WeaponeSelect.SubType.CarWeapone)
            if (isShowForCarWeapone())
                return true;

        if (weaponeSelect.subType == WeaponeSelect.SubType.CarRadio)
            if (subType == SubTypes.Car_Radio)
                return true;

        return false;
    }
}
