using UnityEngine;

// A Steam microtransaction (a purchase confirmed in the Steam overlay), from its start until Steam answers.
// There is no Steam client here, so none is ever started.
public class SteamClient_StartTxn : MonoBehaviour
{
	// The transaction in progress (MenuShop shows "processing" while there is one).
	internal static SteamClient_StartTxn current;
}
