/*
 * Holds server-wide match settings as synced variables on one scene instance reached through the
 * static me. On server start the mode is read from the -Mode argument, RP mode forces weapons to
 * be ignored, and a display description is derived. The Network* setters mark dirty bits 1, 2 and
 * 4, which OnSerialize and OnDeserialize use to send only the changed fields.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

public class UNet_Settings : NetworkBehaviour
{
	public enum Mode
	{
		None,
		CS,
		CS_Sur,
		Race,
		RaceParcur,
		RP,
		Count,
	}

	public static							 UNet_Settings me;
	[SyncVar]								 public	bool			isIgnoreWeapons;
	[SyncVar]								 public	Mode			lockMode;
	[SyncVar]								 public	string			lockModeDesc;

	private void Awake()
	{me = this;}
	/// <summary>
	/// Clears me only if it still points here, so destroying an older instance does not wipe a
	/// newer one.
	/// </summary>
	private void OnDestroy()
	{
		if (me == this)
			me = null;
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		// Assigns through the Network* setters so that each change sets its dirty bit and reaches
		// clients.
		NetworklockMode			= ReadLockModeFromArgs();
		if (lockMode == Mode.RP)
			NetworkisIgnoreWeapons = true;
		NetworklockModeDesc		= GetDescByMode(lockMode);
	}

	internal static string GetDescByMode(Mode mode)
	{
		if (mode == Mode.CS_Sur)	{			return	"Survival Mode";		}
		if (mode == Mode.CS    )	{			return	"Cops VS Bandits";		}
		if (mode == Mode.Race  )	{			return	"Races";				}
		if (mode == Mode.RaceParcur )	{			return	"Race Parcur";		}
		if (mode == Mode.None  )			return	"";
		// Modes without their own text fall through to here, so RP yields "Lock Mode: RP".
		return								"Lock Mode: " + mode;
	}

	public static Mode ReadLockModeFromArgs()
	{
		string strMode = ArgParcer.GetArgValue("-Mode").strValue;
		if (string.IsNullOrEmpty(strMode))
			return Mode.None;
		// A value that fails to parse is logged and treated as Mode.None.
		try { return hEnum.Parse<Mode>(strMode); }
		catch (Exception ex) { Debug.LogError("Exception when convert strMode to Mode, str: " + strMode + " ex: " + ex); }
		return Mode.None;
	}


	private void UNetVersion()
	{
	}





	public bool NetworkisIgnoreWeapons
	{
		get
		{
			return isIgnoreWeapons;
		}
		[param: In]
		set
		{
			// Bit 1 marks isIgnoreWeapons, bit 2 lockMode and bit 4 lockModeDesc; OnSerialize and
			// OnDeserialize test the same bits.
			SetSyncVar<bool>(value, ref isIgnoreWeapons, 1u);
		}
	}
	public Mode NetworklockMode
	{
		get
		{
			return lockMode;
		}
		[param: In]
		set
		{
			SetSyncVar<Mode>(value, ref lockMode, 2u);
		}
	}
	public string NetworklockModeDesc
	{
		get
		{
			return lockModeDesc;
		}
		[param: In]
		set
		{
			SetSyncVar<string>(value, ref lockModeDesc, 4u);
		}
	}
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		// A full update writes all three fields with no mask, which the initialState branch of
		// OnDeserialize expects.
		if (forceAll)
		{
			writer.Write(isIgnoreWeapons);
			writer.Write((int)lockMode);
			writer.Write(lockModeDesc);
			return true;
		}
		// The dirty mask is written once, before the first changed field. With dirty bits 6, the
		// output is the mask 6, then lockMode, then lockModeDesc.
		bool flag = false;
		if ((base.syncVarDirtyBits & 1u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write(isIgnoreWeapons);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write((int)lockMode);
		}
		if ((base.syncVarDirtyBits & 4u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write(lockModeDesc);
		}
		// When nothing is dirty, a zero mask is still written and false is returned.
		if (!flag)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return flag;
	}
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			isIgnoreWeapons = reader.ReadBoolean();
			lockMode = (Mode)reader.ReadInt32();
			lockModeDesc = reader.ReadString();
			return;
		}
		// Reads the mask first, then only the flagged fields in bit order, matching the writer.
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			isIgnoreWeapons = reader.ReadBoolean();
		}
		if ((num & 2) != 0)
		{
			lockMode = (Mode)reader.ReadInt32();
		}
		if ((num & 4) != 0)
		{
			lockModeDesc = reader.ReadString();
		}
	}
	public override void PreStartClient()
	{
	}
}
