/*
 * Spawns a pooled human character from a GUID when a camera comes near this marker, drives it with
 * a new AI input and reports its state changes to a PlayMaker FSM as events. Update first handles
 * the optional lifetime. It then either tries to create the character or, once it exists, removes
 * it beyond a wider radius and checks death, health, ragdoll and car state. Each check keeps its
 * own last-seen flag or value, so an event fires once per change rather than every frame.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Mis_Bot : Mis_ControlBase
{
    public string file_guid;
    /// <summary>
    /// Name of the FSM event sent once when the spawned character dies. If it is empty, death is
    /// never reported and isAlive stays true, so the bot can be created again.
    /// </summary>
    public string callWhenDead;
    public float distSpawn = 50f;
    /// <summary>
    /// Lifetime after which Kill is called; zero or less turns it off. It is multiplied by 1000
    /// before it is compared with elapsed nTime.
    /// </summary>
    public float LiveTime;
    public PlayerControl human;
    public PlayerControl preview;
    public PlayerControl created;
    private Transform tr;
    public string skin;
    internal static float teleportTime;

    public PlayMakerFSM Fsm
    {
        get { return fsm; }
    }

    [SerializeField] private PlayMakerFSM fsm;

    private const string fsm_LoseHealth = "LoseHealth";
    private const string fsm_IsRagdollEnter = "RagdollEnter";
    private const string fsm_IsRagdollExit = "RagdollExit";
    private const string fsm_IsLeaveCar = "LeaveCar";
    private const string fsm_IsEnterIntoCar = "Enter2Car";
    private const string fsm_BotLoaded = "BotLoaded";
    private float old_live_value;
    private bool isRagdollEnter;
    private bool isEnteredToCar;
    private float awakeTime;

    private void Awake()
    {
        // Start point for the LiveTime countdown in Update.
        awakeTime = nTime.Game;
        tr = transform;
        // Tries the serialized FSM first, then one on this object, then one on a parent.
        if (!fsm)
        {
            fsm = GetComponent<PlayMakerFSM>();
        }

        if (!fsm)
        {
            fsm = GetComponentInParent<PlayMakerFSM>();
        }
    }

    void OnDisable()
    {
        RemoveBot();
    }

    /// <summary>
    /// Unbinds the icon and pointer from the old input, then disables and drops the pooled item.
    /// created is left set, so CheckEventDead and CheckLoseLive still read it afterwards.
    /// </summary>
    void RemoveBot()
    {
        var tmp_mini_map_icon = GetComponent<MiniMap_Icon>();
        if (tmp_mini_map_icon)
        {
            tmp_mini_map_icon.posFromInput = null;
        }

        var tmp_pointer = GetComponent<TargetPointer>();
        if (tmp_pointer)
        {
            tmp_pointer.customTarget = null;
        }

        if (item)
            item.enabled = false;
        item = null;
    }

    private void OnDestroy()
    {
        OnDisable();
    }

    private bool isAlive = true;

    void Update()
    {
        // The class also runs in the editor, but spawning only happens in play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        if (LiveTime > Mathf.Epsilon)
        {
            if (nTime.GameThisFrame - awakeTime > LiveTime * 1000f)
            {
                // Zeroing LiveTime makes Kill run only once.
                LiveTime = 0;
                Kill();
            }
        }

        // Distance is measured from the spawned body when there is one, otherwise from this
        // marker.
        var tr_pos = tr.position;
        if (item && item.control)
        {
            tr_pos = item.control.body_pos;
        }

        float minDist = hCamera.GetMinDist(ref tr_pos);
        if (!item)
        {
            // After the death event has fired, the bot is never created again.
            if (!isAlive)
            {
                return;
            }

            if (minDist >= distSpawn)
            {
                return;
            }

            // Creation is put off while this loader counter is above 7.
            if (MapProLoader.skipUpdatesAfterCamMove_InstanciateBug > 7)
            {
                return;
            }

            var contrArray = ControlArray.byType(ControlArray.Type.Human);
            if (!contrArray)
            {
                return;
            }

            item = contrArray.GetOrCreateByGUID(file_guid);
            if (item)
            {
                item.control.AdditionalyViewDistance = distSpawn;
                item.holdNotBackToCach = true;
                created = item.control as PlayerControl;
                if (created)
                {
                    created.SetPosAndRot(transform.position, transform.rotation);
                    // Baseline for CheckLoseLive, taken right after spawning.
                    old_live_value = created.live;
                    created.CurDirByBodyRot();
                    var curInput = InputControl.Create("Mis_Bot t " + (int)nTime.Ms + " " + created.name,
                        InputControl.Type.Ai, created);
                    var tmp_mini_map_icon = GetComponent<MiniMap_Icon>();
                    if (tmp_mini_map_icon)
                    {
                        tmp_mini_map_icon.posFromInput = curInput;
                        tmp_mini_map_icon.enabled = true;
                    }

                    var tmp_pointer = GetComponent<TargetPointer>();
                    if (tmp_pointer)
                    {
                        tmp_pointer.customTarget = curInput.currentPlayer.body.transform;
                        tmp_pointer.enabled = true;
                    }

                    // This call has no null check, so Awake must have found an FSM.
                    fsm.Fsm.Event(fsm_BotLoaded);
                    var skin_loader = created.GetComponent<PlayerSaveLoad>();
                    if (skin_loader)
                    {
                        skin_loader.LoadSkinFromResources(skin);
                    }
                }
            }
        }
        else
        {
            // The bot is removed only beyond 10% more than the spawn radius. With distSpawn 50 it
            // appears under 50 and is removed beyond 55, so small camera moves around 50 do not
            // switch it on and off.
            if (minDist > distSpawn * 1.1f)
            {
                RemoveBot();
            }

            CheckEventDead();
            CheckLoseLive();
            CheckRagdoll();
            CheckLeaveCar();
        }
    }

    private void CheckLoseLive()
    {
        if (!fsm)
        {
            return;
        }

        // Fires on each drop below the last stored value, and rises are never stored. Starting at
        // 100, a drop to 80 fires and stores 80; healing to 90 and then falling to 85 fires
        // nothing.
        if (created && created.live < old_live_value && created.live < old_live_value + 5f)
        {
            old_live_value = created.live;
            fsm.Fsm.Event(fsm_LoseHealth);
        }
    }

    void CheckLeaveCar()
    {
        if (!fsm || !item || !item.control)
        {
            return;
        }

        // A set parent_control counts as sitting in a car. The flag turns each change into exactly
        // one enter or leave event.
        if (!isEnteredToCar)
        {
            if (item.control.parent_control)
            {
                isEnteredToCar = true;
                fsm.SendEvent(fsm_IsEnterIntoCar);
                Debug.Log("enter in car");
            }
        }

        if (isEnteredToCar)
        {
            if (!item.control.parent_control)
            {
                isEnteredToCar = false;
                fsm.SendEvent(fsm_IsLeaveCar);
                Debug.Log("leave car");
            }
        }
    }

    void CheckEventDead()
    {
        if (!isAlive)
        {
            return;
        }

        if (string.IsNullOrEmpty(callWhenDead))
        {
            return;
        }

        if (!created)
        {
            return;
        }

        if (!created.isDead)
        {
            return;
        }

        // Clearing isAlive stops this event from repeating and also stops Update from creating the
        // bot again.
        isAlive = false;
        var tmp_icon = GetComponent<MiniMap_Icon>();
        if (tmp_icon)
        {
            tmp_icon.posFromInput = null;
            tmp_icon.enabled = false;
        }

        if (fsm)
        {
            fsm.Fsm.Event(callWhenDead);
        }
    }

    private void CheckRagdoll()
    {
        // Fires only when the ragdoll state changes. The early return skips the exit check in the
        // same frame. Without an FSM the flag still flips, but no event is sent.
        if (item && (item.control as PlayerControl).ragdoll.isRagdolled && !isRagdollEnter)
        {
            isRagdollEnter = true;
            if (fsm)
            {
                fsm.Fsm.Event(fsm_IsRagdollEnter);
                return;
            }
        }

        if (item && !(item.control as PlayerControl).ragdoll.isRagdolled && isRagdollEnter)
        {
            isRagdollEnter = false;
            if (fsm)
            {
                fsm.Fsm.Event(fsm_IsRagdollExit);
            }
        }
    }
}
