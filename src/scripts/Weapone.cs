/*
 * Base component for an item a Control can use, whether car nitro, mines, bullets or rockets, or a
 * hand-held gun. It tracks a total item count and a magazine count. On Awake it registers itself
 * in the owning Control's weapones list, and it removes itself on destroy. Each mUpdate calls Fire
 * while fire or auto-fire is held, the magazine holds a round and isReadyForShot agrees.
 * Subclasses override Fire, the capacity methods and the many hooks, most of which do nothing
 * here. Spending an item through MinusOneItem can save progress and switch to another weapon once
 * the total runs out.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class Weapone : MonoBehaviour
{
    public static List<Weapone> NeedUpAfterAnimations = new List<Weapone>();

    public WeaponeInfo infoFrom;
    internal Control control;
    internal float last_time_shot;
    /// <summary>
    /// Both counters use the anti-cheat library's ObscuredInt, so their values are not kept as
    /// plain ints in memory; all writes go through MinusOneItem, MagazineWasReloaded or the
    /// totalBulletsCount setter.
    /// </summary>
    ObscuredInt _bulletsInMagazin;
    ObscuredInt _totalBulletsCount;
    internal float last_color;
    internal Quaternion last_rot;
    internal bool InfinityItems;
    internal Type type;
    internal bool isNeedCalculateFireTo;
    /// <summary>
    /// Call counter that GetCanUpdateAi uses to run its AI check only on every eleventh call.
    /// </summary>
    protected int skipCountOnUpdate;
    /// <summary>
    /// Game time at which fire was pressed, or 0 while released; firePressed treats any value above
    /// Mathf.Epsilon as held.
    /// </summary>
    protected float _firePressedStarted;
    protected CachObj.Item cachItem;
    internal Control to_fire;
    public float lastTimeUse;
    [SerializeField]
    internal PointerInfo pointer;
    [SerializeField]
    internal Sprite iconSprite;
    [SerializeField]
    internal string iconText;
    public bool isAutoFirePressed;
    protected internal bool canBeSelect = true;

    internal virtual void CheckPlayerMoveValues(ref Vector2 horVertical)
    {
    }

    internal virtual bool RotateCamOnTarget(ref Vector3 targetPos)
    {
        return false;
    }

    internal virtual bool CanCameraAutoRotateByMoveSpeed()
    {
        return true;
    }

    internal virtual bool OverrideRotatePlayerIfNeed(ref Quaternion toRot)
    {
        return false;
    }

    internal bool isEmpty
    {
        get { return _totalBulletsCount == 0; }
    }

    internal int bulletsInMagazin
    {
        get { return _bulletsInMagazin; }
    }

    protected void MagazineWasReloaded()
    {
        // Loads the magazine to capacity but never past what is left in total; for example, a
        // total of 4 with capacity 10 gives a magazine of 4.
        _bulletsInMagazin = Math.Min(totalBulletsCount, maxMagazineCapacity());
    }

    protected void MinusOneItem()
    {
        // An empty weapon does nothing. last_time_shot is stamped before the authority check, so
        // copies of a networked Control without authority still record the shot time while leaving
        // the counts alone, except nitro, which always decrements.
        if (_totalBulletsCount <= 0) return;

        last_time_shot = nTime.Game;
        if (control && control.net_control && !control.net_control.hasAuthority && !(this is WeaponeAzot1))
        {
            return;
        }

        _totalBulletsCount--;
        // Clamped at 0 so that a shot with an empty magazine but a positive total cannot drive the
        // magazine negative.
        var left = bulletsInMagazin - 1;
        _bulletsInMagazin = left < 0 ? 0 : left;
        ItemCountChanget();

        // Progress is saved only for a user-controlled Control, and only when either counter has
        // just reached zero.
        if (control.isInputFromUser() && (_totalBulletsCount == 0 || _bulletsInMagazin == 0))
        {
            PlayerWeaponesOwn.me.Save();
        }

        if (_totalBulletsCount == 0 && isShowOnUIAmountOfItems())
        {
            // Auto-switching on empty applies only to weapons that show their item count on the
            // UI.
            SelectNextBestWeapone();
        }
    }

    void SelectNextBestWeapone()
    {
        // Chooses the weapon with the highest level that has items and can be selected; at equal
        // level the one with the larger or equal total wins. Example: A (level 2, 5 items) is
        // taken first, then B (level 3, 1 item) beats it on level, then C (level 3, 4 items) beats
        // B since 4 >= 1. If nothing qualifies, SetSelectWeapone receives null.
        Weapone best = null;
        var bestLevel = -1;
        foreach (var w in control.weapones)
        {
            var level = WeaponeInfo.GetLevel(w.type);
            if (w.totalBulletsCount <= 0 || level < bestLevel || !w.canBeSelect) continue;
            if (level != bestLevel || w.totalBulletsCount >= best.totalBulletsCount)
            {
                best = w;
                bestLevel = level;
            }
        }
        control.SetSelectWeapone(best);
    }

    internal int totalBulletsCount
    {
        get { return _totalBulletsCount; }
        set
        {
            // The early return compares the raw value. Assigning -5 while the total is already 0
            // therefore passes, clamps back to 0 and still calls ItemCountChanget.
            if (_totalBulletsCount == value) return;

            _totalBulletsCount = value < 0 ? 0 : value;
            // The total is clamped to [0, maxTotalBulletsCount()], and the magazine is then
            // trimmed so it never exceeds the total.
            if (_totalBulletsCount > maxTotalBulletsCount())
            {
                _totalBulletsCount = maxTotalBulletsCount();
            }
            if (_bulletsInMagazin > _totalBulletsCount)
            {
                _bulletsInMagazin = _totalBulletsCount;
            }
            ItemCountChanget();
        }
    }

    internal virtual bool isReadyForShot()
    {
        return true;
    }

    public bool isNeedDoFire()
    {
        if (!firePressed && !isAutoFirePressed) return false;
        // A positive total alone is not enough; a round must be in the magazine.
        return bulletsInMagazin > 0 && isReadyForShot();
    }

    internal bool firePressed
    {
        // Held also requires the Control to allow firing right now, so reading this back can give
        // false just after setting it to true.
        get { return _firePressedStarted > Mathf.Epsilon && control.isCanWeaponDoFire(); }
        set
        {
            if ((_firePressedStarted > Mathf.Epsilon) != value)
            {
                // The press time is only stamped on a real transition between held and released,
                // and FirePressedChanget runs only then.
                _firePressedStarted = value ? nTime.GameThisFrame : 0f;
                FirePressedChanget();
            }
        }
    }

    protected void SetNowEnabled(bool setEnabled)
    {
        if (enabled != setEnabled)
        {
            enabled = setEnabled;
        }
    }

    protected internal virtual void Init(WeaponeSetup fromSetup)
    {
    }

    protected virtual void Awake()
    {
        // Looks for a Control on this object first, then on its parents; if none is found, the
        // weapon is never registered and only a warning is logged.
        control = GetComponent<Control>();
        if (!control)
        {
            control = GetComponentInParent<Control>();
        }

        if (control)
        {
            // AddIfNotExits keeps a repeated Awake from adding the weapon to the list twice.
            nHelp.AddIfNotExits(control.weapones, this);
            return;
        }
        Debug.LogWarning("Wapone not found Control in parent, name: " + name, this);
    }

    internal virtual void FillFull()
    {
        // The total is filled first so that MagazineWasReloaded can load a full magazine from it.
        totalBulletsCount = maxTotalBulletsCount();
        MagazineWasReloaded();
    }

    void OnDestroy()
    {
        if (control)
        {
            control.weapones.Remove(this);
        }
    }

    internal virtual void DestroyAfterRace()
    {
        Destroy(gameObject);
    }

    internal bool isType(Bonus.BonusType bonusType)
    {
        // Only these four bonus and car-weapon pairs match; every other combination returns false.
        return (bonusType == Bonus.BonusType.BonusAzot && type == Type.CarAzot)
            || (bonusType == Bonus.BonusType.BonusMine && type == Type.CarMine)
            || (bonusType == Bonus.BonusType.BonusBullet && type == Type.CarBullet)
            || (bonusType == Bonus.BonusType.BonusRoket && type == Type.CarRocket);
    }

    internal virtual bool AddOne()
    {
        // Goes through the clamping setter, so at the maximum nothing changes, yet true is still
        // returned.
        totalBulletsCount += 1;
        return true;
    }

    internal virtual void FillStep()
    {
        totalBulletsCount += FillStepCount();
    }

    internal virtual void YouSelect(bool select)
    {
        if (!canBeSelect)
        {
            // Weapons with canBeSelect false, such as nitro, must never be passed to selection.
            throw new Exception("we cant select it");
        }

        if (control)
        {
            var input = control.GetHandleInput();
            if (input && input.isUser())
            {
                // The HUD pointer is updated only when the Control's input comes from the user.
                WeaponePointer_UI.me.UpPointer(pointer.sprite, pointer.use_to_fire);
            }
        }
        lastTimeUse = nTime.GameThisFrame;
    }

    public void UpPointer(Image weaponePointer, Image wepoinePointerLive)
    {
        if (!pointer.sprite)
        {
            weaponePointer.gameObject.SetActive(false);
            return;
        }

        // With a target, the pointer follows its screen position and the life image's red channel
        // is live / 100; for example, live 50 gives red 0.5. The pointer is hidden when the
        // returned z is not positive.
        if (to_fire)
        {
            var screen = GameUI.me.WorkldToScreenPixelFromCenter(to_fire.body_pos);
            weaponePointer.rectTransform.anchoredPosition = new Vector2(screen.x, screen.y);
            wepoinePointerLive.color = new Color((float)to_fire.live / 100f, 0f, 0f, 1f);
            weaponePointer.gameObject.SetActive(screen.z > 0f);
            wepoinePointerLive.gameObject.SetActive(true);
        }
        else if (pointer.alwaysShowPointer)
        {
            weaponePointer.rectTransform.anchoredPosition = Vector2.zero;
            wepoinePointerLive.color = new Color(0f, 0f, 0f, 0f);
            weaponePointer.gameObject.SetActive(true);
            wepoinePointerLive.gameObject.SetActive(false);
        }
        else
        {
            weaponePointer.gameObject.SetActive(false);
        }
    }

    internal virtual int FillStepCount()
    {
        return maxMagazineCapacity();
    }

    internal virtual int maxMagazineCapacity()
    {
        return 10;
    }

    internal virtual int maxTotalBulletsCount()
    {
        return 10;
    }

    internal virtual void Fire()
    {
        // Any subclass that reaches mUpdate's firing path without overriding Fire hits this
        // exception.
        throw new Exception("Imp it");
    }

    internal virtual void mUpdate()
    {
        if (isNeedDoFire())
        {
            Fire();
        }
    }

    internal virtual void mFixedUpdate()
    {
    }

    internal void LookAt(Transform root)
    {
        if (root == null || control == null) return;

        float nextColor;
        // The aim follows the target only while this is the selected weapon with items left;
        // otherwise the local rotation resets to identity.
        if (to_fire && totalBulletsCount > 0 && control.selectWeapone == this)
        {
            root.LookAt(to_fire.body_pos);
            nextColor = Mathf.Min(last_color + 0.03f, 1f);
        }
        else
        {
            nextColor = Mathf.Max(last_color - 0.03f, 0f);
            root.localRotation = Quaternion.identity;
        }

        // Each call moves last_rot 10% of the way toward the new rotation, so the visible aim lags
        // and eases in. last_color ramps by 0.03 per call within [0, 1], taking about 34 calls to
        // go from 0 to 1.
        last_rot = Quaternion.Slerp(last_rot, root.localRotation, 0.1f);
        root.localRotation = last_rot;
        if (Mathf.Abs(nextColor - last_color) > Mathf.Epsilon)
        {
            last_color = nextColor;
        }
    }

    protected virtual bool GetCanUpdateAi(InputControl input)
    {
        skipCountOnUpdate++;
        // Calls 1 to 10 return false. The 11th resets the counter and evaluates the AI conditions,
        // so the check runs once every 11 calls.
        if (skipCountOnUpdate <= 10) return false;

        skipCountOnUpdate = 0;
        return totalBulletsCount > 0 && input && input.type == InputControl.Type.Ai
            && input.ai.isAiRacing() && input.ai.GetAiRacing().can_auto_resp;
    }

    protected virtual void ItemCountChanget()
    {
    }

    protected virtual void SetActiveGo(bool b)
    {
        gameObject.SetActive(b);
    }

    internal virtual bool isUseble()
    {
        return totalBulletsCount > 0 && gameObject.activeInHierarchy;
    }

    internal virtual bool isDefWeapone()
    {
        return false;
    }

    internal virtual Weapone SetInfo(WeaponeInfo from)
    {
        infoFrom = from;
        iconSprite = from.icon;
        iconText = from.name;
        return this;
    }

    internal virtual bool ForceRotatePlayer()
    {
        return false;
    }

    internal virtual void AnimFire()
    {
    }

    internal virtual bool isShowOnUIAmountOfItems()
    {
        return true;
    }

    internal virtual bool isUseMagazine()
    {
        return false;
    }

    protected virtual void FirePressedChanget()
    {
    }

    internal virtual void ReloadAnimBegin()
    {
    }

    internal virtual void ReloadAnimEnd()
    {
    }

    internal virtual bool isNeedCamOffset()
    {
        return false;
    }

    internal virtual void AnimEvent_Shot()
    {
    }

    internal virtual void PlayerChangeView(bool nowView)
    {
    }

    internal virtual void UpAfterAnimations()
    {
    }

    internal virtual bool isCanRemove()
    {
        return true;
    }

    internal virtual float isNeedForceIgnoreRunAlpha()
    {
        return 1f;
    }

    public virtual void DoReload()
    {
    }

    public virtual bool isCanReload()
    {
        // Reload is offered only for magazine weapons whose magazine is not full and that have
        // more items than are loaded; for example, total 4, magazine 4 and capacity 10 gives
        // false.
        return isUseMagazine() && bulletsInMagazin != maxMagazineCapacity() && totalBulletsCount != bulletsInMagazin;
    }

    public virtual bool isReloading()
    {
        return false;
    }

    [Serializable]
    internal struct PointerInfo
    {
        public Sprite sprite;
        public bool use_to_fire;
        public bool alwaysShowPointer;
    }

    public enum Type
    {
        Unknow = 0,
        CarAzot = 1,
        CarRocket = 2,
        CarBullet = 3,
        CarMine = 4,
        Player_Hand = 5,
        Player_Pistol = 6,
        Player_Deagle = 7,
        Player_Uzi = 8,
        Player_Ak47 = 9,
        Player_M4A1 = 10,
        Player_Famas = 11,
        Player_MP5 = 12,
        Player_Bison = 13,
        Player_Usp = 14,
        Player_BombMagnet = 15,
    }
}
