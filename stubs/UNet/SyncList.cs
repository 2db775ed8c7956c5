// Stand-in for UNet's SyncListString and SyncListStruct: plain lists (the owning object is shared, nothing to replicate).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class SyncListString : List<string> { }

	public class SyncListStruct<T> : List<T> where T : struct
	{
		public virtual void SerializeItem(NetworkWriter writer, T item) { }
		public virtual T DeserializeItem(NetworkReader reader) => default;
	}
}
