/*
 * Keeps a temporary networked marker for one vehicle control: while it exists the control's
 * physics body sits on a separate respawn layer, and it goes back to the car layer when the marker
 * is destroyed. The server spawns a marker on request and sets the target object and creation time
 * before spawning, so clients receive them. Every instance registers in a shared static list that
 * lookups scan. The server destroys the marker after ten seconds, or sooner when a check finds no
 * control within 1.5 units. That check runs every half second once the marker is 1.5 seconds old.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetControlGhost : NetworkBehaviour
{
    /// <summary>
    /// Holds every live ghost, added in Awake and removed in OnDestroy. TryFind matches on the
    /// cached NetControl, so a ghost whose start callback has not yet run cannot be found.
    /// </summary>
    static List<NetControlGhost> ghosts = new List<NetControlGhost>();
    
    [SyncVar]
    public GameObject netControlGO;
    
    [SyncVar]
    public int serverTimeCreated;
    
    
    NetControl netControl;
    PlayerRagDoll ragdoll;
    
    /// <summary>
    /// True while this ghost has moved the target's body to the respawn layer, so OnDestroy
    /// restores the car layer only when this ghost changed it.
    /// </summary>
    bool wasEnable;
    
    void Awake()
    {
        ghosts.Add(this);
    }
    
    void OnDestroy()
    {
        ghosts.Remove(this);
        if (this.wasEnable)
        {
            this.wasEnable = false;
            if (this.netControl.control)
            {
                this.netControl.control.body.gameObject.layer = hPhysics.carLayer;
            }
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        if (netControlGO) netControl = netControlGO.GetComponent<NetControl>();
        // Runs Update at once so the layer change applies as soon as the client learns of the
        // ghost.
        Update();
        
        //Respawn if sync work faiedl
        if (netControlGO 
         && netControl 
         && netControl.control
         && netControl.netIdentity.hasAuthority)
        {
            var car = netControl.control as CarControl;
            if (car) car.Resp();
        }
    }
    
    public override void OnStartServer()
    {
        base.OnStartServer();
        netControl = netControlGO.GetComponent<NetControl>();
        Update();
    }

    float lastTimeCheckIntersection;
    
    /// <summary>
    /// It function move for create/destroy ghost from time and him position
    /// </summary>
    internal void Update()
    {
        if (!netControlGO || !netControl || !netControl.control)
        {
            this.wasEnable = false;
            return;
        }
        if (!wasEnable)
        {
            this.wasEnable = true;
            this.netControl.control.body.gameObject.layer = hPhysics.carRespaumLayer;
        }

        if (!NetManager.isServer) return;
        // Age since the server stamped creation; going by the comments here the units are
        // milliseconds, so 10000 is ten seconds.
        int time = nTime.NetworkTimeCached - serverTimeCreated;
        //Remove ghost if time is expired
        if (time > 10000)
        {
            NetworkServer.Destroy(this.gameObject);
        }
        //Remove ghost if nothing is close to him 1.5 seconds after ghost spaum time
        if (time > 1500 && nTime.GameThisFrame - lastTimeCheckIntersection > 500/*ms*/)
        {
            lastTimeCheckIntersection = nTime.GameThisFrame;
            List<Control> close = ControlHelp.FindCloseControls(netControl.control, 1.5f);
            bool isEmpty = nHelp.isEmpty(close);
            close.Clear();
            if (isEmpty)
                NetworkServer.Destroy(this.gameObject);
        }
    }
    
    /// <summary>
    /// Create if not exits ghost for those control
    /// </summary>
    public static bool CreateForThis(Control control)
    {
        if (!TryFind(control.net_control))
        {
            control.net_control.Cmd_RequaredGhost();
            return false;
        }
        return true;
    }

    static NetControlGhost TryFind(NetControl controlNetControl)
    {
        foreach (var ghost in ghosts)
        {
            if (ghost.netControl == controlNetControl) return ghost;
        }
        return null;
    }
    
    public static void RequaredGhost(NetControl netControl1)
    {
        if (!TryFind(netControl1))
        {
            var ghost = Instantiate(NetManager.me.netControlGhost);
            ghost.netControlGO = netControl1.gameObject;
            ghost.serverTimeCreated = nTime.NetworkTimeCached;
            NetworkServer.Spawn(ghost.gameObject);
        }
    }
}
