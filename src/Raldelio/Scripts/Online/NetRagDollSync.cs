/*
 * Networked companion object that replicates a player's ragdoll. The server spawns it pointing at
 * the player's NetControl, moves synchronisation from the NetControl's SmoothSync to this object's
 * SmoothSync on the ragdoll root body, and toggles which one runs while the player stands up. On
 * online clients, Update drives the local ragdoll into the ragdolled or stand_uping state from the
 * isStandUpging SyncVar. On destruction the player's own SmoothSync is turned back on and the
 * ragdoll is reset to no_used.
 */
using Smooth;
using UnityEngine;

using UnityEngine.Networking;

public class NetRagDollSync : NetworkBehaviour
{
	[SyncVar] public GameObject netControlGO;
	[SyncVar] [SerializeField] bool isStandUpging;
	public SmoothSync smoothSync;
	public NetworkIdentity netIdentity;

    public static NetRagDollSync Init(PlayerRagDoll playerRagDoll)
	{
            var net = Instantiate(NetManager.me.netRagDollSync);
            // Set before Spawn so the SyncVar value is included in the spawn message clients
            // receive.
            net.netControlGO = playerRagDoll.player.net_control.gameObject;


              NetworkServer.Spawn(net.gameObject);
        
        return net;
	}

	NetControl netControl;
	PlayerRagDoll ragdoll;

    

	public override void OnStartClient()
	{
        base.OnStartClient();
        
        netControl = netControlGO.GetComponent<NetControl>();
        // Runs one Update right away so the ragdoll state is applied on the spawn frame.
        Update();
    
    }

    public override void OnStartServer()
	{
        base.OnStartServer();
		netControl = netControlGO.GetComponent<NetControl>();

        
        var ragdollBody = (netControl.control as PlayerControl).ragdoll.usedRagDoll.RootBody();
            

		smoothSync.Init(ragdollBody);
		// The player object's own sync is disabled so only the ragdoll body's position is
		// replicated.
		netControl.smoothSync.enabled = false;

		smoothSync.InitDistForAll(null, ragdollBody.position);


	}

	void OnDestroy()
	{
        if(netControl && netControl.control)
        {
            netControl.smoothSync.enabled = true;
            var pCol = netControl.control as PlayerControl;
            if(pCol)
            {
                pCol.ragdoll.ChangeState_FromRpc(PlayerRagDoll.State.no_used, true, null);
            }
            
			 UpRagDollBody();
        }
    }


	internal void SetStandUping(bool nowStandUping)
	{
		// Only the server writes the SyncVar, and an unchanged value is ignored.
		if(!NetManager.isServer || isStandUpging == nowStandUping) { return; }

		isStandUpging = nowStandUping;

		// While standing up the player object syncs again and the ragdoll sync pauses.
		netControl.smoothSync.enabled = nowStandUping;
		smoothSync.enabled = !nowStandUping;

        UpRagDollBody();
	}

	internal void Update()
	{
		if(!netControl || !NetManager.isOnlineClient) { return; }

		UpRagdollState(true);
	}

	void UpRagdollState(bool forceReset)
	{
		var autonomKill = netControl.control as PlayerControl;
		if(!autonomKill)
		{
			smoothSync.enabled = false;
			return;
		}

		PlayerRagDoll.State newState = PlayerRagDoll.State.ragdolled;


		if (isStandUpging)
		{
			newState = PlayerRagDoll.State.stand_uping;
		}

		// Returns early when the ragdoll is already in the wanted state, so ChangeState_FromRpc
		// runs only on a change.
		if(autonomKill.ragdoll.state == newState) { return; }

		autonomKill.ragdoll.ChangeState_FromRpc(newState, forceReset, this);

        UpRagDollBody();

        // The player object's own sync stays off while its ragdoll is active.
        netControl.smoothSync.enabled = !autonomKill.ragdoll.isRagdolled;
    }


    /// <summary>
    /// Points this SmoothSync at the current ragdoll's root body, or at null when there is no
    /// PlayerControl or no ragdoll in use.
    /// </summary>
    internal void UpRagDollBody()
    {
        var autonomKill = netControl.control as PlayerControl;
        if (!autonomKill)
        {
            smoothSync.Init(null);
            return;
        }


        smoothSync.Init(autonomKill && autonomKill.ragdoll.usedRagDoll ? autonomKill.ragdoll.usedRagDoll.RootBody() : null);
        
    }
}
