/*
 * A car-mounted gun that turns its root toward a target each frame and, when AI may drive it, sets
 * firePressed once more than 5000 time units have passed since last_time_shot and a target exists.
 * Fire declines while 100 or fewer units have passed since the last shot. Otherwise, if rounds
 * remain, it spends one, plays the shot sound and spawns a bullet from the barrel transform.
 */
using UnityEngine;

public class WeaponeGun1 : Weapone
{


	public Transform	root;
	public Transform	Stvol;
	public AudioSource	ShotSound;

	#region private
	int		needShotCount	= 0;

	WeaponeGun1()
	{
		type = Type.CarBullet;
		needShotCount	= 0;
		isNeedCalculateFireTo = true;
	}
	void		SetVisible(bool is_visible) {}
	internal override bool AddOne()
	{
		// Each refill adds half a magazine, 30 / 2 = 15 rounds.
		int	add_count = maxMagazineCapacity() / 2;
		totalBulletsCount += add_count;
		return true;
	}

	#endregion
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
	internal override int maxMagazineCapacity()
	{
		return 30;
	}
	protected override void SetActiveGo(bool b)
	{
		Transform	my_tr = transform;
		for (int p=0; p<my_tr.childCount; p++)
			my_tr.GetChild(p).gameObject.SetActive(b);
	}
	void	SetValue()
	{
	}
	internal override void Fire()
	{
		if (nTime.GameThisFrame - last_time_shot <= 100)
			return;

		if (totalBulletsCount > 0)
		{
			MinusOneItem();
			if (ShotSound!=null)
				ShotSound.Play();
			WeaponeBullet.Create(control, to_fire, Stvol.transform);
		}
	}

	void	UpdateAi(InputControl input)
	{
		// Without a target the AI releases the trigger, so no shot is requested.
		if (to_fire == null)
		{
			this.firePressed = false;
			return;
		}

		float	fire_delay	= 5000;

		if ((nTime.GameThisFrame - last_time_shot) > fire_delay)
			this.firePressed	= true;
	}
}
