/*
 * A networked behaviour that carries no synced state: OnSerialize writes nothing and returns
 * false, and OnDeserialize reads nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class NetWeapone : NetworkBehaviour {

	internal static	List<NetWeapone> instances = new List<NetWeapone>();

	private void UNetVersion()
	{
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{ 
		return false;
	}
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{ 
	}




	public override void PreStartClient() {
	}
}
