// Stand-in for Unity IAP's receipt-key Obfuscator: undoes only the XOR with the key (the project's keys here are placeholders, no store checks them).
namespace UnityEngine.Purchasing.Security
{
	public static class Obfuscator
	{
		public static byte[] DeObfuscate(byte[] data, int[] order, int key)
		{
			var res = new byte[data.Length];
			for (int i = 0; i < data.Length; i++) res[i] = (byte)(data[i] ^ key);
			return res;
		}
	}
}
