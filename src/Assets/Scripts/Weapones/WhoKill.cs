/*
 * Records who caused damage or a kill: the attacking Control and InputControl for local use, plus
 * a serializable NetWersion that holds their network GameObjects, the weapon type and a time
 * stamp. Init builds one from a Control, from an InputControl, or from a NetWersion. Each local
 * Init fills in the other side: the input comes from GetInputFromMinusLive, or the Control comes
 * from currentOrParent. TryGetPos then finds the attacker's position from whichever reference is
 * still set.
 */
using System;
using UnityEngine;

public struct WhoKill
{
    public Control control;
    public InputControl input;

    public NetWersion net;
    public bool TryGetPos(out Vector3 pos)
    {
        // Order: the Control's body, then the input's current player, then the network objects.
        if (control)
        {
            pos = control.body_pos;
            return true;
        }
        if (input)
        {
            var c = input.currentPlayer;
            if (c)
            {
                pos = c.body_pos;
                return true;
            }
        }
        return net.TryGetPos(out pos);
    }

    public NetInputControl netInputControl
    {
        get
        {
            if (!net.netInputControlGO)
                return null;
            return net.netInputControlGO.GetComponent<NetInputControl>();
        }
    }

    internal void Reset()
    {
        control = null;
        input = null;
        net.Reset();
    }

    public static WhoKill Init(Control control, Weapone.Type weapone = Weapone.Type.Unknow)
    {
        var whok = default(WhoKill);
        whok.control = control;
        whok.input = control ? control.GetInputFromMinusLive() : null;
        whok.net.weaponeType = weapone;
        // The server stamps NetworkTime.ServerTime; clients stamp the local game time truncated to
        // int.
        whok.net.gameTime = NetManager.isServer?NetworkTime.ServerTime: (int)nTime.GameThisFrame;
        // Stores GameObjects rather than components; Init(NetWersion) turns them back into a
        // Control and an InputControl.
        whok.net.netControlGO = control && control.net_control ? control.net_control.gameObject : null;
        whok.net.netInputControlGO = whok.input && whok.input.netInput ? whok.input.netInput.gameObject : null;
        return whok;
    }

    public static WhoKill Init(InputControl input, Weapone.Type weapone = Weapone.Type.Unknow)
    {
        var whok = default(WhoKill);
        whok.control = input ? input.currentOrParent : null;
        whok.input = input;
        whok.net.weaponeType = weapone;
        whok.net.gameTime = NetManager.isServer ? NetworkTime.ServerTime : (int)nTime.GameThisFrame;
        var netInput = input ? input.netInput : null;
        whok.net.netInputControlGO = netInput ? netInput.gameObject : null;
        whok.net.netControlGO = whok.control && whok.control.net_control ? whok.control.net_control.gameObject : null;
        return whok;
    }

    public static WhoKill Init(NetWersion setNet)
    {
        var whok = default(WhoKill);
        whok.net = setNet;
        // Each of control and input stays null when its GameObject is not set.
        whok.control = setNet.netControlGO? setNet.netControlGO.GetComponent<NetControl>().control:null;
        whok.input = setNet.netInputControlGO ? setNet.netInputControlGO.GetComponent<NetInputControl>().input : null;
        return whok;
    }

    [Serializable]
    public struct NetWersion
    {
        public GameObject netControlGO;
        public GameObject netInputControlGO;
        public Weapone.Type weaponeType;
        public int gameTime;
        public NetInputControl netInputControl
        {
            get
            {
                if (!netInputControlGO)
                    return null;
                return netInputControlGO.GetComponent<NetInputControl>();
            }
        }

        internal void Reset()
        {
            netControlGO = null;
            netInputControlGO = null;
            weaponeType = Weapone.Type.Unknow;
            gameTime = 0;
        }

        public object GetNameWhoKill()
        {
            // Returns the player's nikName, or the text "null" when no input object is recorded.
            if (netInputControlGO)
                return netInputControlGO.GetComponent<NetInputControl>().nikName;
            return "null";
        }

        public bool TryGetPos(out Vector3 pos)
        {
            // Tries the NetControl's minimap position first, then the one of the NetControl behind
            // the input; with neither, reports zero and false.
            if (netControlGO)
            {
                var c = netControlGO.GetComponent<NetControl>();
                if (c)
                {
                    pos = c.getPosForMiniMap;
                    return true;
                }
            }
            if (netInputControlGO)
            {
                var nInp = netInputControlGO.GetComponent<NetInputControl>();
                var nCont = nInp ? nInp.netControl : null;
                if (nCont)
                {
                    pos = nCont.getPosForMiniMap;
                    return true;
                }
            }
            pos = Vector3.zero;
            return false;
        }
    }
}
