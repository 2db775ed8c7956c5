// Stand-in for UNet's small types: NetworkInstanceId, NetworkHash128, MsgType, NetworkError, configs, attributes, NetworkCRC.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
	{
		public NetworkInstanceId(uint value) { Value = value; }
		public uint Value { get; }
		public bool IsEmpty() => Value == 0;
		public bool Equals(NetworkInstanceId other) => Value == other.Value;
		public override bool Equals(object obj) => obj is NetworkInstanceId o && o.Value == Value;
		public override int GetHashCode() => (int)Value;
		public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
		public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
		public override string ToString() => Value.ToString();
	}

	// Prefab asset ids are not used by the in-process stand-in (objects are shared, not re-created on clients).
	public struct NetworkHash128 { }

	// Unity's numbers for the built-in messages the stand-in sends; user messages start above Highest.
	public class MsgType
	{
		public const short Rpc = 2;
		public const short Command = 5;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Error = 34;
		public const short Ready = 35;
		public const short AddPlayer = 37;
		public const short Highest = 47;
	}

	public enum NetworkError
	{
		Ok, WrongHost, WrongConnection, WrongChannel, NoResources, BadMessage, Timeout, MessageToLong,
		WrongOperation, VersionMismatch, CRCMismatch, DNSFailure, UsageError
	}

	public enum ConnectionAcksType { Acks32 = 1, Acks64 = 2, Acks96 = 3, Acks128 = 4 }

	// Transport settings: value holders (the in-process transport has no packets to tune).
	public class ConnectionConfig
	{
		public ConnectionAcksType AcksType { get; set; } = ConnectionAcksType.Acks32;
		public ushort MaxSentMessageQueueSize { get; set; } = 512;
		public uint SendDelay { get; set; } = 10;
		public ushort PacketSize { get; set; } = 1500;
		public uint DisconnectTimeout { get; set; } = 2000;
	}

	public class GlobalConfig
	{
		public uint ThreadAwakeTimeout { get; set; } = 1;
		public ushort ReactorMaximumSentMessages { get; set; } = 1024;
		public ushort ReactorMaximumReceivedMessages { get; set; } = 1024;
	}

	public class NetworkCRC
	{
		internal static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();
		public static void RegisterBehaviour(string name, int channel) => scripts[name] = channel;
	}

	// Attributes the UNet weaver reads; here they only mark methods and fields.
	[AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public int channel; }
	[AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { public int channel; }
	[AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
}
