/*
 * Switches between two sets of character objects. The objects in ourPres are active exactly when
 * the ones in pubgPres are not. Awake disables the component, so Update and OnGUI run only after
 * something enables it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class PUBG_VS_OUR : MonoBehaviour
{
	public List<GameObject> ourPres = new List<GameObject>();

	public List<GameObject> pubgPres = new List<GameObject>();

	public bool isPubg;

	private bool lastIsPubg;

	private void Awake()
	{
		base.enabled = false;
	}

	private void Update()
	{
		// Applies changes to isPubg made from outside, for example in the inspector.
		if (lastIsPubg != isPubg)
		{
			lastIsPubg = isPubg;
			SetUsePubg(isPubg);
		}
	}

	private void OnGUI()
	{
		if (GUI.Button(new Rect(300f, 0f, 200f, 60f), isPubg ? "Use Male" : "Use PUBG"))
		{
			SetUsePubg(!isPubg);
			InputControl inputControl = InputControl.firstUser;
			if (inputControl && inputControl.currentPlayer && inputControl.currentPlayer.selectWeapone)
			{
				// Clears the fire-pressed state of the first user's weapon after the switch.
				inputControl.currentPlayer.selectWeapone.firePressed = false;
			}
		}
	}

	private void SetUsePubg(bool setUse)
	{
		isPubg = setUse;
		foreach (GameObject ourPre in ourPres)
		{
			ourPre.SetActive(!isPubg);
		}
		foreach (GameObject pubgPre in pubgPres)
		{
			pubgPre.SetActive(isPubg);
		}
	}
}
