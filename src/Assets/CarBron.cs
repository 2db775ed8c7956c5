using UnityEngine;

// The armour of a car (race bonus BonusBron): its object shows while in use; the car takes no deformation
// and cannot be killed meanwhile, and its death or a race kill takes it off.
public class CarBron : MonoBehaviour
{
	private bool isUse;

	internal void Use()
	{
		isUse = true;
		gameObject.SetActive(true);
	}

	internal void DoNotUse()
	{
		isUse = false;
		gameObject.SetActive(false);
	}

	internal bool GetUse()
	{
		return isUse;
	}
}
