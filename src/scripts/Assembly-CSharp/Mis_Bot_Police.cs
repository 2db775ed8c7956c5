/*
 * Spawns a pooled human character from a GUID when a camera comes within distSpawn of this marker.
 * It places the character's body on this transform, gives it an AI input, binds the minimap icon
 * and target pointer to it and sends BotLoaded to the FSM. Unlike Mis_Bot it has no lifetime, no
 * removal by distance and no state events. The character is released only when this component is
 * disabled or destroyed.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Mis_Bot_Police : Mis_ControlBase
{
    public string file_guid;
    public float distSpawn = 50f;
    public float LiveTime;
    public PlayerControl human;
    public PlayerControl preview;
    public PlayerControl created;
    private Transform tr;
    internal static float teleportTime;

    public PlayMakerFSM Fsm
    {
        get { return fsm; }
    }

    [SerializeField] private PlayMakerFSM fsm;

    private const string fsm_BotLoaded = "BotLoaded";
    private bool isRagdollEnter;
    private bool isEnteredToCar;

    private void Awake()
    {
        // Same FSM lookup order as Mis_Bot: the serialized field, then this object, then a parent.
        tr = transform;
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

    void RemoveBot()
    {
        // Only the pooled item is released; the icon and pointer keep their bindings.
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
        // Spawning only runs in play mode, even though the class also executes in the editor.
        if (!Application.isPlaying)
        {
            return;
        }

        var tr_pos = tr.position;
        if (item && item.control)
        {
            tr_pos = item.control.body_pos;
        }

        float minDist = hCamera.GetMinDist(ref tr_pos);
        if (!item)
        {
            if (!isAlive)
            {
                return;
            }

            // There is no removal branch, so once created the character stays until this component
            // is disabled.
            if (minDist >= distSpawn)
            {
                return;
            }

            // Creation waits while the loader counter is above 7, as in Mis_Bot.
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
                    // Copies this transform onto the body and refreshes the body info before the
                    // facing direction is taken from the body rotation.
                    created.body.transform.SetGlobalTr(transform);
                    created.UpBodyInfo();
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
                }
            }
        }
    }
}
