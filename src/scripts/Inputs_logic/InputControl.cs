/*
 * Links one controlling source (none, AI, local user or network user) to the Control it currently
 * drives. Awake adds an InputBut and an AI component and registers the instance in the static
 * inputs list, and OnDestroy unregisters it. SetCurrentGO moves a Control between inputs, keeping
 * control.input, buts.events and the control's input state in step, then tells the AI which
 * Control was driven before. UpdateManual is the per-tick entry point: network-driven inputs
 * delegate to NetInputControl, while local ones run CheckOnDead, which spreads a user's
 * death-and-respawn teleport across several ticks.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputControl : MonoBehaviour {
    internal AI ai;
    internal InputBut buts;
    public Type _type;
    /// <summary>
    /// Each change to User records this instance as firstUser, so firstUser holds the one switched
    /// to User most recently. Setting the same value again does nothing.
    /// </summary>
    public Type type { get { return _type; } set {
            if (_type == value) {
                return;
            } else {
                _type = value;

                if (_type == Type.User) {
                    firstUser = this;
                }
            }
        }
    }

    public GameObject currentGO;
    public Control current;
    /// <summary>
    /// Returns the parent control when current has one; otherwise it returns current itself, or
    /// null when nothing is driven.
    /// </summary>
    public Control currentOrParent { get {
            if (!current)
            { return null; }

            if (current.parent_control)
            { return current.parent_control; }
            else
            { return current; }
        } }

    internal static InputControl firstUser;
    internal static InputControl GetFirstUser()
    {
        return firstUser;
    }

    internal PlayerControl currentPlayer { get { return current as PlayerControl; } }
    public enum Type { None, Ai, User, NetUser }

    internal static List<InputControl> inputs = new List<InputControl>();
    public NetInputControl netInput;

    void Awake() {
        buts = gameObject.AddComponent<InputBut>();
        inputs.Add(this);

        ai = gameObject.AddComponent<AI>();
        netInput = gameObject.GetComponent<NetInputControl>();
    }

    /// <summary>
    /// The death check runs only when there is no NetInputControl. Only User inputs poll their
    /// buttons here.
    /// </summary>
    internal void UpdateManual(bool isServer) {

        if (netInput) {
            netInput.UpdateManual(isServer);
        } else {
            CheckOnDead();
        }

        if (type == Type.User) {
            buts.mUpdate();
        }
    }

    /// <summary>
    /// Leaves the driven object's TrafficItem disabled. A control without one is logged as an error
    /// in builds only, not in the editor.
    /// </summary>
    void OnDestroy () {
        inputs.Remove(this);
        if (current) {
            TrafficItem ti = current.GetComponent<TrafficItem>();
            if (ti) {
                ti.enabled = false;
            } else {
                if (!Application.isEditor) { Debug.LogError("InputControl.OnDisable, current exist, but TrafficItem not exis. Name current: " + current.name); }
            }
        }

        if (firstUser == this) {
            firstUser = null;
            Debug.Log("Destroy first user");
        }
    }

    internal bool isUser() {
        return type == Type.User;
    }

    /// <summary>
    /// Each entry is removed from the list before Destroy, because Destroy is deferred to the end
    /// of the frame. Without that, inputs[0] would never leave the list and the loop would not end.
    /// </summary>
    internal static void DeleteAll() {
        while (inputs.NotEmpty()) {
            InputControl input = inputs[0];
            inputs.RemoveFast(0);
            Destroy(input.gameObject);

        }
    }

    internal void SetCurrent(Control to) {

        SetCurrentGO(to ? to.gameObject : null);
    }

    internal void SetCurrentGO(GameObject go) {
        var core     = go ? go.GetComponent<Control>() : null;
        // Returns early when nothing changes, so repeated calls neither notify the AI nor touch
        // events.
        if (currentGO == go && current == core)
        { return; }

        var last = current;


        // Takes the new control away from any other InputControl that drives it first, so a
        // Control is driven by at most one input.
        if ( core && core.input )
        { core.input.SetCurrentGO(null); core.input = null; }
        // The old control leaves the event list and has its input state cleared before the new one
        // is attached.
        if ( current )
        { buts.events.Remove(current); current.SetInputState(null); current.input = null; }
        currentGO = go;
        current = core;
        if ( current != null)
        { buts.events.Add(current);     current.input = this; ; current.SetInputState(this); }


        ai.CurrentChanged(last);
    }

    /// <summary>
    /// Single mode creates a bare GameObject and applies defControl. Networked mode instantiates
    /// the player prefab instead, and defControl is not used there. Both parent the object under
    /// Created.me.inputControls, and passing User updates firstUser through the type setter.
    /// </summary>
    public static InputControl Create(string setName, Type setType, Control defControl = null) {
        if ( NetManager.isSingleMode )
        {
            var go = new GameObject(setName);
            go.transform.SetParent(Created.me.inputControls);
            var input = go.AddComponent<InputControl> ();
            input.type = setType;
            if ( defControl )
            { input.SetCurrent( defControl ); }
            go.name = setName;
            return input;
        }
        else
        {
            var go = UnityEngine.Object.Instantiate(NetManager.me.player_prefab, Created.me.inputControls);
            var input = go.GetComponent<InputControl> ();

            input.type = setType;

            go.name = setName;
            return input;
        }
    }

    /// <summary>
    /// Runs over several ticks. The first pass, once the screen has faded, revives the player,
    /// clears the mission, nearby police and loot, and starts a teleport near a hospital. Later
    /// passes skip that block while the teleport field is set, and once it reports WasFinish they
    /// destroy it and show an ad.
    /// </summary>
    private void CheckOnDead()
    {
        if(type != Type.User)
        { return; }

        var player = currentPlayer;
        // A living player still passes this check while teleport is set; that lets the finishing
        // branch below run after SetLive has revived them.
        if (!player || (player.isAlive && !teleport) || MissionResultUI.me || EventsData.doNotRespawnDeadPlayer)
        { return; }

        if (MissionBase.me)
        {
            MissionBase.me.PlayFail();
            return;
        }

        if (!teleport)
        {
            if (FadeUI.fadeState != FadeUI.FadeState.Faded)
            { return; }

            if (player.parent_control && !netInput)
            { player.SetParentControl(null); }

            // Sets the player back to 100 life before the teleport starts.
            player.SetLive(100, false);
            player.ResetAll();
            EventsList.RemoveCurrentMission();

            ControlArray.RemovePoliceTrafficNear(player.body.position, 150);

            Loot.RemoveAllLoot();

            teleport = PlayerTeleport.CreatGo ("InputTeleport_BacauseWadDead");

            teleport.transform.SetGlobalTr( SpawnPos.NearHospital (player.body.position) );

            teleport.Init(true, player);
        }

        if (teleport && teleport.WasFinish) {

            Destroy(teleport.gameObject);
            teleport = null;
            AdsByEvent.Show(AdsByEvent.From.AfterDead);
        }
    }
    public bool isUserOrNet () {
        return type == Type.User || type == Type.NetUser;
    }

    PlayerTeleport teleport;

}
