/*
 * A car mine dropper that holds up to 4 mines, cannot be chosen by the selection UI, and drops
 * mines from its AI timing in UpdateAi. The drop delay shortens when this car is slightly ahead of
 * the human racer and when the human is facing it. It drops to 300 when this car has lost health
 * since its last drop.
 */
using UnityEngine;

public class WeaponeMine1 : Weapone
{
	public AudioSource	CreateSound;
	public WeaponMine	useMine;

	WeaponeMine1()
	{
		type			= Type.CarMine;
		canBeSelect	= false;
	}
	internal override int maxTotalBulletsCount()
	{
		return 4;
	}
	internal override void mUpdate()
	{
		base.mUpdate();

		if (!control)
			return;

		InputControl	input = control.GetHandleInput();
		
		if (GetCanUpdateAi(input))
			UpdateAi(input);
	}
	void	UpdateAi(InputControl input)
	{
		float	fire_delay	= 20 * 1000;
		
		InputControl	player = InputControl.GetFirstUser();
		Control	player_control	= player ? player.currentOrParent : null;

		if (!input || !player_control || !player  ||  !player.ai.isAiRacing())
			return;

		float	time		= nTime.Game;
		AI_Race	my_race	= input.ai.GetAiRacing();
		// A positive value means this car is ahead of the human in race completion; for example, 5
		// ahead gives a 5000 delay.
		float	distToHuman = my_race.complite - player.ai.GetAiRacing().complite;
		if (distToHuman > 0 && distToHuman < 20)
		{
			fire_delay =  distToHuman * 1000;

			Vector2	dirTo   = nHelp.xz(control.body_pos - player_control.body_pos).normalized;
			float	dot     = nHelp.Dot(nHelp.xz(player_control.body_dir).normalized, dirTo);
			if (dot > 0.1f)
			{
				// A dot above 0.1 is remapped to about 0.55 to 1, so the delay shrinks; a dot of 1
				// makes the delay zero.
				dot = dot*0.5f + 0.5f;
				fire_delay	*= (1.0f - dot);
			}
		}

		// Health lost since the last drop forces a short 300 delay.
		if (this.control.live < this.last_shot_live)
			fire_delay	= 300;

		if ((time - last_time_shot) > fire_delay  &&  my_race.is_real_far == false)
		{					
			this.last_shot_live	= this.control.live;
			this.Fire();
		}
	}

	internal override void Fire()
	{
		if (totalBulletsCount > 0  &&  nTime.Game - last_time_shot > 800)
		{
			MinusOneItem();
			WeaponMine.Create(control, useMine.name);
		}
	}

	float	last_shot_live;
}
