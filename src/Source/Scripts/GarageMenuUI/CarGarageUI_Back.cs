/*
 * Acts as the current "back" step of the enclosing CarGarageUI: enabling it registers it as
 * menuBack and refreshes the top panel text, and pressing back hides it and shows
 * activateWhenBack.
 */
using UnityEngine;

public class CarGarageUI_Back : MonoBehaviour
{
	public GameObject activateWhenBack;

	public string top_txt;

	private bool wasPressedBack;

	private CarGarageUI gr;

	private void OnEnable()
	{
		gr = GetComponentInParent<CarGarageUI>();
		gr.menuBack = this;
		wasPressedBack = false;
		gr.top_panel.UpCurGroupTxt();
		Debug.Log("Enable " + base.name);
	}

	private void OnDisable()
	{
		// Only clears the registration if no other back handler has replaced this one since.
		if (gr.menuBack == this)
		{
			Debug.Log("Disable " + base.name);
			gr.menuBack = null;
			gr.top_panel.UpCurGroupTxt();
		}
	}

	internal void pressCallBack()
	{
		Debug.Log("pressCallBack: " + base.name + " activateWhenBack: " + (activateWhenBack ? activateWhenBack.name : "null"));
		wasPressedBack = true;
		// Deactivating first runs OnDisable, which unregisters this handler before the next panel
		// is enabled.
		base.gameObject.SetActive(false);
		if (activateWhenBack)
		{
			activateWhenBack.gameObject.SetActive(true);
		}
	}
}
