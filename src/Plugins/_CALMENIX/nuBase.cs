/*
 * Moves val_from toward val_to by at most step, so it never overshoots, and widens step by the
 * remaining distance times mul_dist when mul_dist is positive.
 */
using UnityEngine;

public class nuBase  {
	
	public static float FloatStep(float val_from,float val_to,float step,float mul_dist = 0)
	{
		// Example: from 0 to 10 with step 1 and mul_dist 0.1 gives step 2 and a result of 2.
		if (mul_dist > 0)
			step+=Mathf.Abs(val_from-val_to)*mul_dist;
		
		if (val_to > val_from)
		{
			float dv = Mathf.Min(val_to - val_from, step);
			return (val_from + dv);
		}
		else
		if (val_from > val_to)
		{
			float dv = Mathf.Min(val_from - val_to, step);
			return (val_from - dv);
		}
		
		return val_to;
	}

}
