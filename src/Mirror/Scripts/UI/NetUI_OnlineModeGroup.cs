using UnityEngine;
using UnityEngine.UI;

// A mode tab of the server browser (free roam, cops vs bandits, survival, races, RP): shows how many servers and players
// the last /match/list/ answer had in its mode group and whether it is the selected one; pressing it selects it.
public class NetUI_OnlineModeGroup : MonoBehaviour
{
	// The server's play mode group, as the backend names it (UNet_Settings.Mode, free roam for None).
	public enum ModeGroup
	{
		FreeRoam,
		CS,
		CS_Sur,
		Race,
		RaceParcur,
		RP,
	}

	public ModeGroup mode;
	public Text countTxt;
	public GameObject selected;

	internal int tmpCountPlayers;
	internal int tmpCountServers;

	internal string modeStr { get { return mode.ToString(); } }

	internal void UpPlayersAndServersCount()
	{
		countTxt.text = tmpCountServers + " / " + tmpCountPlayers;
	}

	internal void UpdateSelect(ModeGroup selectMode)
	{
		selected.SetActive(selectMode == mode);
	}

	public void Pressed()
	{
		GetComponentInParent<NetUI_ClinetChoiseServer>().SetSelectMode(mode);
	}
}
