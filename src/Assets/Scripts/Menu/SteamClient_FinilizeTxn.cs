using System.Collections.Generic;
using UnityEngine;

// Finishes the Steam microtransactions that were paid but not yet given to the player.
// There is no Steam client here: no order was paid, so there is nothing to restore and nothing in progress.
public static class SteamClient_FinilizeTxn
{
	// Ids of the orders being finished.
	internal static List<ulong> workInProgress = new List<ulong>();

	internal static void RestorePurchases(bool byUser)
	{
		Debug.Log("Steam RestorePurchases" + (byUser ? " (by user)" : "") + ": no paid order to restore");
	}
}
