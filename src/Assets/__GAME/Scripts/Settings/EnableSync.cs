/*
 * Keeps ref2 active exactly while this component is enabled.
 */
using UnityEngine;

public class EnableSync : MonoBehaviour
{

	public GameObject ref2;

	private void OnEnable()
	{
		ref2.SetActive(true);
	}
	private void OnDisable()
	{
		ref2.SetActive(false);
	}

}
