/*
 * Hand IK target whose check returns false for a dead player. Otherwise it needs an average FPS
 * above 26, above 24 for non-user players, or above 22 for the user in third person; any rate
 * passes in first person.
 */
using System;
using UnityEngine;

public class HandPos : TargetIK
{
	public Type type = Type.Left;

	internal override bool CheckPerformansForDisable(PlayerControl player)
	{
		if (player.isDead)
			return false;
		if (AnaliticsFps.avarageFps > 26)
			return true;

		if (player.isInputFromUser())
		{
			if (Cam.me.isFirstPerson)
				return true;
			else return AnaliticsFps.avarageFps > 22;
		}

		return AnaliticsFps.avarageFps > 24;
	}

	public new enum Type{Left, Right}
}
