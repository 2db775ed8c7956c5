/*
 * Carries a player's networked requests between client and server: leaving a car, opening or
 * closing a car door, firing, fainting and a debug message. Each Call* method runs the command
 * body directly when this process is also the server; otherwise it packs the arguments into a
 * message. The static constructor registers Invoke* handlers under fixed keys, and those handlers
 * unpack the arguments in the same order and call the body. Server bodies then fan out to client
 * connections listed in netControl.distForInputs through the CallTarget_* methods.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetSyncPlayer : NetworkBehaviour {

	/// <summary>
	/// Its control is cast to PlayerControl by every body that acts on the player, and its
	/// distForInputs supplies the connections to fan out to.
	/// </summary>
	public NetControl netControl;
	/// <summary>
	/// Compared against each listed connection when door messages are fanned out, so the owning
	/// client is left out.
	/// </summary>
	public NetworkIdentity netIdentity;

	/// <summary>
	/// Runs on the server. It first puts the server's copy of the player into the exit state, then
	/// tells every listed client. The player cast is not null-checked here, unlike in the target
	/// method.
	/// </summary>
	[Command]
	internal void Cmd_PlayerExitFromCar( PlayerEnterTo.CarExitType exitType)
	{

		var player = netControl.control as PlayerControl;

		player.enterTo.exitType = exitType;
		player.SetStateStartCarExit ();

		// Only the first NetManager.curCount entries are scanned. An entry gets the message only
		// if isUsed_AndRealTimeOrNear holds, and the owner's own connection is not excluded.
		int i;	var dist = netControl.distForInputs;
		for(i=0; i<NetManager.curCount; i++)	{
			SyncState ss = dist[i];
			if(ss.isUsed_AndRealTimeOrNear)	{
				CallTarget_PlayerExitFromCar (ss.connect2player, exitType);
			}
			
		}
	}
	/// <summary>
	/// Runs on the receiving client. The player's door IK is told about the exit before the exit
	/// state starts.
	/// </summary>
	[TargetRpc(channel = 1)]
	internal void Target_PlayerExitFromCar(NetworkConnection target, PlayerEnterTo.CarExitType exitType)
	{
		var player = netControl.control as PlayerControl;
		if (player) 
		{
			player.enterTo.exitType = exitType;
			// When the player has no current seat, null is passed instead of a door.
			player.player_ik.door_ik.NowExitFromCar(player.player_ik.curSit? player.player_ik.curSit.nearDoor : null );
			player.SetStateStartCarExit ();
		}
	}

	/// <summary>
	/// Sends the door change to every listed client except the owner's connection, then applies it
	/// on the server through RealOpenDoor.
	/// </summary>
	[Command(channel = 1)]
	internal void Cmd_OpenOrCloseDoor(GameObject goNetCar, Sitdown.SitID setSitID,
		PlayerEnterTo.CarExitType exitType, bool needOpen)
	{

		int i;	var dist = netControl.distForInputs;
		for(i=0; i<NetManager.curCount; i++)	{
			SyncState ss = dist[i];
			// The owner is skipped by comparing each entry's connection with clientAuthorityOwner.
			if(ss.isUsed_AndRealTimeOrNear &&	ss.connect2player	!=	this.netIdentity.clientAuthorityOwner	)	{
				CallTarget_OpenDoor (ss.connect2player, goNetCar, setSitID, exitType, needOpen);
			}
			
		}

		RealOpenDoor (goNetCar, setSitID, exitType, needOpen);
	}
	[TargetRpc(channel = 1)]
	private void Target_OpenDoor(NetworkConnection target, GameObject goNetCar, Sitdown.SitID setSitID, PlayerEnterTo.CarExitType exitType, bool needOpen)
	{
		RealOpenDoor (goNetCar, setSitID, exitType, needOpen);
	}

	/// <summary>
	/// Shared by the server command and the client target. It finds the car's Control through its
	/// NetControl component and returns quietly when either the car control or this player's
	/// control is missing.
	/// </summary>
	private void RealOpenDoor(GameObject goNetCar, Sitdown.SitID setSitID, PlayerEnterTo.CarExitType exitType, bool needOpen)
	{

		Control _netCarControl  = goNetCar.GetComponent<NetControl> ().control;
		var player = netControl.control as PlayerControl;


		if (!_netCarControl || !player)
			return;

		// Only the first seat whose sitID matches is used. If no seat matches, nothing changes.
		foreach (var sit in _netCarControl.sitdowns)
			if (sit.sitID == setSitID) {
				player.player_ik.door_ik.SetOpenDoor( sit.nearDoor, needOpen);
				return;
			}

	}


	/// <summary>
	/// Key that ties outgoing messages to the handler registered in the static constructor; writer
	/// and registration must use the same value.
	/// </summary>
	private	static int kCmdCmd_PlayerExitFromCar = -315521211;
	public void CallCmd_PlayerExitFromCar(PlayerEnterTo.CarExitType exitType)
	{

		
		// On a pure server with no client running this only logs. On a host it calls the body
		// directly, and a remote client serializes the call.
		if ( ! NetworkClient.active)
		{
			Debug.LogError((object)"Command function Cmd_PlayerExitFromCar called on server.");
		}
		else if (isServer)
		{
			this.Cmd_PlayerExitFromCar(exitType);
		}
		else
		{
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			// The message starts with a zero short and then type 5, UNet's command message type,
			// followed by the key and this object's netId.
			writer.Write((short)5);
			writer.WritePackedUInt32((uint)kCmdCmd_PlayerExitFromCar);
			writer.Write(this.GetComponent<NetworkIdentity>().netId);
			writer.Write((int) exitType);
			// Sent on channel 0.
			this.SendCommandInternal(writer, 0, "Cmd_PlayerExitFromCar");
		}
	}	//CallCmd_PlayerExitFromCar
	/// <summary>
	/// Runs on the server when the message arrives. It reads the exit type back as an int, matching
	/// what the writer wrote.
	/// </summary>
	protected static void InvokeCmdCmd_PlayerExitFromCar(NetworkBehaviour obj, NetworkReader reader)
	{
		if ( ! NetworkServer.active) {
			Debug.LogError((object)"Command Cmd_PlayerExitFromCar called on client.");
		} else {
			((NetSyncPlayer) obj).Cmd_PlayerExitFromCar((PlayerEnterTo.CarExitType) reader.ReadInt32());
		}
	}	//InvokeCmdCmd_PlayerExitFromCar

		//Cmd_OpenOrCloseDoor
		private	static int kCmdCmd_OpenOrCloseDoor = -447409901;
	/// <summary>
	/// Same routing as CallCmd_PlayerExitFromCar, but this message is sent on channel 1.
	/// </summary>
	public void CallCmd_OpenOrCloseDoor(GameObject goNetCar, Sitdown.SitID setSitID, PlayerEnterTo.CarExitType exitType, bool needOpen)
	{
	
		if ( ! NetworkClient.active)
		{
			Debug.LogError((object)"Command function Cmd_OpenOrCloseDoor called on server.");
		}
		else if (isServer)
		{
			this.Cmd_OpenOrCloseDoor(goNetCar, setSitID, exitType, needOpen);
		}
		else
		{
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write((short)5);
			writer.WritePackedUInt32((uint)kCmdCmd_OpenOrCloseDoor);
			writer.Write(this.GetComponent<NetworkIdentity>().netId);
			// Field order after the netId is the car object, the seat id, the exit type as an int
			// and the open flag. InvokeCmdCmd_OpenOrCloseDoor reads them back in exactly this
			// order.
			writer.Write( goNetCar);
			GeneratedNetworkCode._WriteSitID_Sitdown(writer, setSitID);
			writer.Write((int) exitType);
			writer.Write(needOpen);
			this.SendCommandInternal(writer, 1, "Cmd_OpenOrCloseDoor");
		}
	}	//CallCmd_OpenOrCloseDoor
	/// <summary>
	/// The reads must stay in the writer's order; swapping any of them would shift every later
	/// field.
	/// </summary>
	protected static void InvokeCmdCmd_OpenOrCloseDoor(NetworkBehaviour obj, NetworkReader reader)
	{
		if ( ! NetworkServer.active) {
			Debug.LogError((object)"Command Cmd_OpenOrCloseDoor called on client.");
		} else {
			((NetSyncPlayer) obj).Cmd_OpenOrCloseDoor( reader.ReadGameObject (), GeneratedNetworkCode._ReadSitID_Sitdown(reader),
				(PlayerEnterTo.CarExitType) reader.ReadInt32(), reader.ReadBoolean() );
		}
	}	//InvokeCmdCmd_OpenOrCloseDoor


	/// <summary>
	/// Keys for the two target messages, checked against the registrations in the static
	/// constructor.
	/// </summary>
	private	static int kTargetRpcTarget_PlayerExitFromCar = -1094297948;
		private	static int kTargetRpcTarget_OpenDoor = -1075694209;
	/// <summary>
	/// Runs on the client. The target connection argument is filled with
	/// ClientScene.readyConnection, because the target itself is not carried in the message.
	/// </summary>
	protected static void InvokeRpcTarget_PlayerExitFromCar(NetworkBehaviour obj, NetworkReader reader)
	{
		if ( ! NetworkClient.active)
		{
			Debug.LogError((object)"TargetRPC Target_PlayerExitFromCar called on server.");
		}
		else
		{
			((NetSyncPlayer) obj).Target_PlayerExitFromCar(ClientScene.readyConnection, (PlayerEnterTo.CarExitType) reader.ReadInt32());
		}
	}

	/// <summary>
	/// Server-only sender. It refuses a connection of type ULocalConnectionToServer and logs an
	/// error instead.
	/// </summary>
	public void CallTarget_PlayerExitFromCar(NetworkConnection target, PlayerEnterTo.CarExitType exitType)
	{
		if ( ! NetworkServer.active)
		{
			Debug.LogError((object)"TargetRPC Function Target_PlayerExitFromCar called on client.");
		}
		else
		{
			if (target is ULocalConnectionToServer)

			{
				Debug.LogError((object)"TargetRPC Function Target_PlayerExitFromCar called on connection to server");
			}
			else
			{
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				// Type 2 is UNet's RPC message type, which target messages also use.
				writer.Write((short)2);
				writer.WritePackedUInt32((uint)kTargetRpcTarget_PlayerExitFromCar);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.Write((int) exitType);
				SendTargetRPCInternal(target, writer, 1, "Target_PlayerExitFromCar");
			}

		}
	}


	/// <summary>
	/// Mirrors the door command's field layout so that InvokeRpcTarget_OpenDoor can read the fields
	/// in the same order.
	/// </summary>
	public void CallTarget_OpenDoor(NetworkConnection target, GameObject goNetCar, Sitdown.SitID setSitID, PlayerEnterTo.CarExitType exitType, bool needOpen)
	{
		if ( ! NetworkServer.active)
		{
			Debug.LogError((object)"TargetRPC Function Target_OpenDoor called on client.");
		}
		else
		{
			if (target is ULocalConnectionToServer)

			{
				Debug.LogError((object)"TargetRPC Function Target_OpenDoor called on connection to server");
			}
			else
			{
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write((short)2);
				writer.WritePackedUInt32((uint)kTargetRpcTarget_OpenDoor);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.Write(goNetCar);
				GeneratedNetworkCode._WriteSitID_Sitdown(writer, setSitID);
				writer.Write((int) exitType);
				writer.Write(needOpen);
				SendTargetRPCInternal(target, writer, 1, "Target_OpenDoor");
			}
		}
	}	//CallTarget_OpenDoor
	/// <summary>
	/// Client-side handler. It reads the door fields in the writer's order and calls
	/// Target_OpenDoor with the ready connection.
	/// </summary>
	protected static void InvokeRpcTarget_OpenDoor(NetworkBehaviour obj, NetworkReader reader)
	{
		if ( ! NetworkClient.active)
		{
			Debug.LogError((object)"TargetRPC Target_OpenDoor called on server.");
		}
		else
		{
			((NetSyncPlayer) obj).Target_OpenDoor(ClientScene.readyConnection, reader.ReadGameObject (),
				GeneratedNetworkCode._ReadSitID_Sitdown (reader), (PlayerEnterTo.CarExitType) reader.ReadInt32 (), reader.ReadBoolean ());
		}
	}	//InvokeRpcTarget_OpenDoor


	/////////////////////////		Shot		///////////////////////////////////////

	[Command]
	public void Cmd_Shot(Vector3 pos, Vector3 dir, float bulletStartSpeed, float bulletMass, Weapone.Type type)
	{
		// A bullet is added only when netControl.NetWeapones.MinusOne() returns true. The WhoKill
		// record is built with Weapone.Type.Unknow, while the real weapon type is passed as the
		// last argument.
		if (netControl.NetWeapones.MinusOne())
			Shots.me.Add( pos, dir, bulletStartSpeed, bulletMass, 
			             WhoKill.Init(netControl.control, Weapone.Type.Unknow), type );

	}
	private	static int kCmdCmd_Shot = -826462048;
	
	/// <summary>
	/// Vectors and floats are written in parameter order; InvokeCmdCmd_Shot reads two Vector3
	/// values, two floats and an int in that same order.
	/// </summary>
	public void CallCmd_Shot(Vector3 pos, Vector3 dir, float bulletStartSpeed, float bulletMass, Weapone.Type type)
	{
		
		if ( ! NetworkClient.active)
		{
			Debug.LogError((object)"Command function Cmd_Shot called on server.");
		}
		else if (isServer)
		{
			this.Cmd_Shot(pos, dir, bulletStartSpeed, bulletMass, type);
		}
		else
		{
			
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write((short)5);
			writer.WritePackedUInt32((uint)kCmdCmd_Shot);
			writer.Write(this.GetComponent<NetworkIdentity>().netId);
			writer.Write(pos);
			writer.Write(dir);
			writer.Write(bulletStartSpeed);
			writer.Write(bulletMass);
			writer.Write((int) type);
			this.SendCommandInternal(writer, 0, "Cmd_Shot");
		}
	}
	protected static void InvokeCmdCmd_Shot(NetworkBehaviour obj, NetworkReader reader)
	{
		if ( ! NetworkServer.active) {
			Debug.LogError((object)"Command Cmd_Shot called on client.");
		} else {
			((NetSyncPlayer) obj).Cmd_Shot(reader.ReadVector3 (), reader.ReadVector3 (),
				reader.ReadSingle (), reader.ReadSingle (), (Weapone.Type)reader.ReadInt32 () );
		}
	}	//InvokeCmdCmd_Shot


	//////////		Faint
	[Command]
		internal void Cmd_Faint()
		{
		( netControl.control as PlayerControl).ragdoll.Faint ();
		}


	/// <summary>
	/// This key has no field initializer; the static constructor assigns it before any command can
	/// use it.
	/// </summary>
	private	static int kCmdCmd_Faint;
	/// <summary>
	/// The message carries no arguments, only the header, the key and the netId.
	/// </summary>
	public void CallCmd_Faint()
	{
		
		if ( ! NetworkClient.active)
		{
			Debug.LogError((object)"Command function Cmd_Faint called on server.");
		}
		else if (isServer)
		{
			this.Cmd_Faint();
		}
		else
		{
			
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write((short)5);
			writer.WritePackedUInt32((uint)kCmdCmd_Faint);
			writer.Write(this.GetComponent<NetworkIdentity>().netId);

			this.SendCommandInternal(writer, 0, "Cmd_Faint");
		}
	}
	/// <summary>
	/// Runs on the server. It calls Cmd_Faint, which casts the control to PlayerControl and makes
	/// its ragdoll faint.
	/// </summary>
	protected static void InvokeCmdCmd_Faint(NetworkBehaviour obj, NetworkReader reader)
	{
		if ( ! NetworkServer.active) {
			Debug.LogError((object)"Command Cmd_Faint called on client.");
		} else {
			((NetSyncPlayer) obj).Cmd_Faint();
		}
	}	//InvokeCmdCmd_Faint

	////////		EventMessageHello		//////////////////////
	[Command]
		internal void Cmd_EventMessageHello( string command)
		{

			// This loop uses isUsed_AndRealTime, not the isUsed_AndRealTimeOrNear check used by
			// the car loops, so the set of clients that receive the message can differ. Unlike the
			// door command, the sender is not skipped.
			int i; var dist = netControl.distForInputs;
		for (i = 0; i < NetManager.curCount; i++) {
			SyncState setansySt = dist [i];
			if (setansySt.isUsed_AndRealTime) {
				CallTarget_EventMessageHello (setansySt.connect2player, command);
			}

		}
	}
	/// <summary>
	/// Key shared by CallCmd_EventMessageHello and its registration.
	/// </summary>
	private	static int kCmdCmd_EventMessageHello = 2062634207;
	
	public void CallCmd_EventMessageHello(string command)
	{
		
		if ( ! NetworkClient.active)
		{
			Debug.LogError((object)"Command function Cmd_EventMessageHello called on server.");
		}
		else if (isServer)
		{
			this.Cmd_EventMessageHello(command);
		}
		else
		{
			
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write((short)5);
			writer.WritePackedUInt32((uint)kCmdCmd_EventMessageHello);
			writer.Write(this.GetComponent<NetworkIdentity>().netId);
			writer.Write(command);
			this.SendCommandInternal(writer, 0, "Cmd_EventMessageHello");
		}
	}
	protected static void InvokeCmdCmd_EventMessageHello(NetworkBehaviour obj, NetworkReader reader)
	{
		if ( ! NetworkServer.active) {
			Debug.LogError((object)"Command Cmd_EventMessageHello called on client.");
		} else {
			((NetSyncPlayer) obj).Cmd_EventMessageHello(reader.ReadString());
		}
	}	//InvokeCmdCmd_EventMessageHello

		////////		EventMessageHello		//////////////////////

		private	static int kTargetRpcTarget_EventMessageHello = 1283857470;
		/// <summary>
		/// Client handler. It reads the string and hands it to Target_EventMessageHello.
		/// </summary>
		protected static void InvokeRpcTarget_EventMessageHello(NetworkBehaviour obj, NetworkReader reader)
		{
			if ( ! NetworkClient.active)
			{
				Debug.LogError((object)"TargetRPC Target_EventMessageHello called on server.");
			}
			else
			{
				((NetSyncPlayer) obj).Target_EventMessageHello(ClientScene.readyConnection, reader.ReadString());
			}
		}
	[TargetRpc]
			private	void Target_EventMessageHello(NetworkConnection c, string command)
			{
			
			// The received text is only logged, and only in debug builds.
			if (Debug.isDebugBuild)
					Debug.Log( "Target_EventMessageHello:  " + command,  gameObject);
			}


		

		/// <summary>
		/// Sends the string on channel 0, unlike the other target messages, which use channel 1.
		/// </summary>
		public void CallTarget_EventMessageHello(NetworkConnection c, string command)
		{
			if ( ! NetworkServer.active)
			{
				Debug.LogError((object)"TargetRPC Function Target_EventMessageHello called on client.");
			}
			else
			{
				if (c is ULocalConnectionToServer)
					
				{
					Debug.LogError((object)"TargetRPC Function Target_EventMessageHello called on connection to server");
				}
				else
				{
					NetworkWriter writer = new NetworkWriter();
					writer.Write((short)0);
					writer.Write((short)2);
					writer.WritePackedUInt32((uint)kTargetRpcTarget_EventMessageHello);
					writer.Write(GetComponent<NetworkIdentity>().netId);
					writer.Write(command);
					SendTargetRPCInternal(c, writer, 0, "Target_EventMessageHello");
				}
				
			}
		}




	private void UNetVersion()
	{
	}

	/// <summary>
	/// There are no synced variables. Nothing is written, and false reports that nothing changed.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		return false;
	}
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
	}

	/// <summary>
	/// Runs once before the type is first used. It sets each key and registers the matching Invoke*
	/// handler, commands with RegisterCommandDelegate and target messages with RegisterRpcDelegate.
	/// An incoming message whose key was not registered here would not reach a handler.
	/// </summary>
	static NetSyncPlayer()
	{
		kCmdCmd_PlayerExitFromCar = -315521211;
		NetworkBehaviour.RegisterCommandDelegate(typeof(NetSyncPlayer), kCmdCmd_PlayerExitFromCar, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeCmdCmd_PlayerExitFromCar));
		kCmdCmd_OpenOrCloseDoor = -447409901;
		NetworkBehaviour.RegisterCommandDelegate(typeof(NetSyncPlayer), kCmdCmd_OpenOrCloseDoor, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeCmdCmd_OpenOrCloseDoor));
		kCmdCmd_Shot = -826462048;
		NetworkBehaviour.RegisterCommandDelegate(typeof(NetSyncPlayer), kCmdCmd_Shot, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeCmdCmd_Shot));
		kCmdCmd_Faint = 137260142;
		NetworkBehaviour.RegisterCommandDelegate(typeof(NetSyncPlayer), kCmdCmd_Faint, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeCmdCmd_Faint));
		kCmdCmd_EventMessageHello = 2062634207;
		NetworkBehaviour.RegisterCommandDelegate(typeof(NetSyncPlayer), kCmdCmd_EventMessageHello, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeCmdCmd_EventMessageHello));


		kTargetRpcTarget_PlayerExitFromCar = -1094297948;
		NetworkBehaviour.RegisterRpcDelegate(typeof(NetSyncPlayer), kTargetRpcTarget_PlayerExitFromCar, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeRpcTarget_PlayerExitFromCar));
		kTargetRpcTarget_OpenDoor = -1075694209;
		NetworkBehaviour.RegisterRpcDelegate(typeof(NetSyncPlayer), kTargetRpcTarget_OpenDoor, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeRpcTarget_OpenDoor));
		kTargetRpcTarget_EventMessageHello = 1283857470;
		NetworkBehaviour.RegisterRpcDelegate(typeof(NetSyncPlayer), kTargetRpcTarget_EventMessageHello, new NetworkBehaviour.CmdDelegate(NetSyncPlayer.InvokeRpcTarget_EventMessageHello));
		// Registers the behaviour name with channel 0 for UNet's CRC check between client and
		// server.
		NetworkCRC.RegisterBehaviour("NetSyncPlayer", 0);
	}



	public override void PreStartClient() {
	}

}
