/*
 * Sets the parent player's foot height on enable to 0.03 plus sizeSm hundredths, so a sizeSm of 2
 * gives 0.05.
 */
using UnityEngine;

public class PlayerFootSize : MonoBehaviour
{
	public float sizeSm;

	void OnEnable()
	{
		PlayerControl pc = GetComponentInParent<PlayerControl>();
		if (pc)
			pc.physics.cur_foots_size_y = 0.03f + sizeSm/100;
	}
}
