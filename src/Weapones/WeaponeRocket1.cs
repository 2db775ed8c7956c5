/*
 * A car rocket launcher whose capacity equals the number of rocket transforms, with each visible
 * rocket standing for one remaining round. The AI fires when it has a target, more than 3000 time
 * units have passed, and its race state is not far. Each shot launches from the last visible
 * rocket and then decrements the count. The count-change hook hides the rockets at or above the
 * remaining count.
 */
using UnityEngine;

public class WeaponeRocket1 : Weapone
{
	public Transform root;
	public AudioSource	ShotSound;
	public Transform[]	rokets	= new Transform[0];

	WeaponeRocket1()
	{
		type = Type.CarRocket;
		isNeedCalculateFireTo = true;
	}
	internal override int maxTotalBulletsCount()
	{
		return rokets.Length;
	}
	protected override void ItemCountChanget()
	{
		base.ItemCountChanget();

		for (int p=0; p<rokets.Length; p++)
			rokets[p].gameObject.SetActive(p < totalBulletsCount);
	}

	internal override void mUpdate()
	{
		 base.mUpdate();

		 LookAt(root);

		if (!control)
			return;
		
		InputControl	input = control.GetHandleInput();
		
		if (GetCanUpdateAi(input))
			UpdateAi(input);
	}
	void	UpdateAi(InputControl input)
	{
		if (this.to_fire != null  &&  input)
		{
			float	fire_delay	= 3000;

			AI_Race	my_race	= input.ai.GetAiRacing();

			if ((nTime.GameThisFrame - last_time_shot) > fire_delay	&&  my_race.is_real_far == false)
				this.Fire();
		}
	}

	internal override void Fire()
	{
		if (totalBulletsCount > 0 && nTime.Game - last_time_shot > 800)
		{
			if (ShotSound!=null)
			{
				if (ShotSound.isPlaying)
					ShotSound.Stop();

				ShotSound.Play();
			}

			// Launches from the highest visible rocket. The decrement comes afterwards, so the
			// index totalBulletsCount-1 is still in range.
			Transform	fire_root	= rokets[ totalBulletsCount-1 ].transform;
			WeaponRoket.Create(control, to_fire, fire_root.position, fire_root.rotation, 0);
			MinusOneItem();
		}
	}
	protected override void SetActiveGo(bool b)
	{
		Transform	my_tr = transform;
		for (int p=0; p<my_tr.childCount; p++)
			my_tr.GetChild(p).gameObject.SetActive(b);
	}
}
