/*
 * Runs a respawn hold between server and owning client for one networked player. The server
 * respawns a player who has been dead long enough, then tells the owning client by target RPC to
 * hold at the spawn pose. While the hold lasts, each update pins the control to that pose, and the
 * client shows a loading camera and fade. When the screen is faded, ground is loaded and body and
 * camera are near the spawn point, the client sends a command so the server clears the hold on
 * both sides.
 */
using UnityEngine;
using UnityEngine.Networking;
public class NetSpawn : NetworkBehaviour
{
	public NetInputControl netInput;
	public NetworkIdentity netIdentity;
	public bool nowRespawn;
	public Vector3 pos;
	public Quaternion rot;
	public bool wasSendGroundLoaded;

	public bool testReSpawn;

	internal CamCurrent camForLoad;
	class NetSpawnFade : FadeUI.RequaredFade
	{
		public NetSpawn spawn;
	}

	/// <summary>
	/// Compared with nTime.GameThisFrame minus player.timeLiveZero, so it shares their clock units.
	/// </summary>
	internal const float respawnTimeAfterDead = 2600;

	void OnDestroy()
	{
		if (camForLoad) Destroy (camForLoad.gameObject);
		camForLoad = null;
	}

	[TargetRpc]
	void Target_StartSpawn(NetworkConnection target, Vector3 setSpawnPos, Quaternion setSpawnRot)
	{
		pos = setSpawnPos;
		rot = setSpawnRot;
		// Cleared so the client sends the ground-loaded command again for this new spawn.
		wasSendGroundLoaded = false;
		SetRespawn (true);
	}
	[TargetRpc]
	void Target_ResetSpawn (NetworkConnection target)
	{
		SetRespawn (false);
	}
	void SetRespawn (bool setVal)
	{
		nowRespawn = setVal;
		// The old loading camera is destroyed first, so repeated calls keep at most one.
		if (camForLoad) {
			Destroy (camForLoad.gameObject);
			camForLoad = null;
		}
		if (nowRespawn && NetManager.isOnlineClient)
		{
			camForLoad = CamCurrent.CreateCamForLoad (null, pos, rot, Cam.me.currentForPlayer.layerIndex + 1);
			camForLoad.name += " " + netInput.nikName;
		}
		if (NetManager.me.isLogInfo_orLover()) {
			Debug.Log ("Respawn Changet: " + setVal + " input: " + netInput.nikName + (setVal ? "  pos: " + pos + " rot: " + rot.eulerAngles : ""));
		}
		if (nowRespawn) {
			// GetOrAdd keeps a single fade component across repeated spawns; it is removed when
			// the hold ends.
			nHelp.GetOrAddComponent<NetSpawnFade> (gameObject);
			if (netInput.netControl) {
				netInput.netControl.smoothSync.lastRecivePos = pos;
				netInput.netControl.smoothSync.lastReciveRot = rot;
			}
		}
		else Destroy (gameObject.GetComponent<NetSpawnFade> ());
	}
	[Command]
	internal void Cmd_GroundUnderSpawnLoadedCanRemoveHold()
	{
		// The server clears its own flag here; the client's flag is cleared only through the RPC
		// to an owner.
		nowRespawn = false;
		if (netIdentity.clientAuthorityOwner != null)
		{
			Target_ResetSpawn (netIdentity.clientAuthorityOwner);
		}
	}

	internal void UpdateManual(bool isServerN)
	{
		if (isServerN) {
			CheckOnDead_OnServer ();
		} else {
			CheckOnDead_OnClient ();
		}
		// While holding, the current control or its parent is forced to the spawn pose every
		// update, on server and client alike.
		if (nowRespawn) {
			Control con = netInput.input.currentOrParent;
			if (con) con.SetPosAndRot (pos, rot);
			else Debug.Log ("Control is null, on respawum: " + pos, gameObject);
		}
	}

	internal void Spawn(Vector3 p, Quaternion r, bool isNeedReset = true, bool resetParent = false)
	{
		pos = p;
		rot = r;
		SetRespawn (true);
		PlayerControl player = netInput.input.currentPlayer;
		if (player.parent_control && resetParent) player.SetParentControl (null);
		if (netIdentity.clientAuthorityOwner != null)
		{
			Target_StartSpawn (netIdentity.clientAuthorityOwner, pos, rot);
		}
		// Reset restores life to 100 and ends the ragdoll before placing the body; teleport below
		// runs either way.
		if (isNeedReset) {
			player.SetLive (100, false, new WhoKill());
			player.ragdoll.Try_ChangeState (PlayerRagDoll.State.no_used, true);
			player.SetPosAndRot (p, r);
		}
		player.net_control.smoothSync.teleport(nTime.NetworkTimeCached, p, r, true);
	}
	void CheckOnDead_OnServer()
	{
		// This toggle respawns 10 up and 10 along x without reset, then clears itself.
		if (testReSpawn) {
			testReSpawn = false;
			Spawn (netInput.input.currentOrParent.body_pos+new Vector3(10,10,0), Quaternion.identity, false, false);
			mEditorUtility.SetDirty (this);
		}
		PlayerControl player = netInput.input.currentPlayer;
		// With death at 1000, respawn happens once GameThisFrame exceeds 3600.
		if (player && player.isDead && nTime.GameThisFrame - player.timeLiveZero > respawnTimeAfterDead) {
			Vector3 p = SpawnPos.GetSpawnPos();
			Quaternion r = Quaternion.identity;
			// The event may replace the default position and identity rotation through ref.
			Net_BaseEvent.isNeedAutoRespaumWhenDeadStatic (netInput,ref p,ref r);
			Spawn(p,r,true,true);
		}
	}
	void CheckOnDead_OnClient()
	{
		if (!hasAuthority) return;
		Control con = netInput.input.currentOrParent;
		if (!con) return;
		if (nowRespawn && FadeUI.fadeState == FadeUI.FadeState.Faded && !wasSendGroundLoaded) {
			bool canSend = true;
			if (GroundLoader.me) {
				GroundLoader.me.CamWasMovedFar ();
				canSend = GroundLoader.isAllLoaded;
			}
			if (MapProLoader.me && canSend) {
				canSend = MapProLoader.canControlsLoad ();
			}
			// Body and first camera must be within 1 and 8 of the spawn point, as measured by
			// hVec3.FastLen.
			if (canSend && hVec3.FastLen(ref con.body_pos,ref pos) < 1 && hVec3.FastLen(ref hCamera.firstCamPos,ref pos) < 8) {
				wasSendGroundLoaded = true;
				Cmd_GroundUnderSpawnLoadedCanRemoveHold ();
				if (NetManager.me.isLogInfo_orLover ()) {
					Debug.Log ("Ground was losed, set in to server");
				}
			}
		}
	}
}
