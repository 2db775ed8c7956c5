using UnityEngine;

// The up-and-down bob of a pick-up: height by time (seconds); Loot moves its mesh by it.
public class MoveUpDown : MonoBehaviour
{
	public AnimationCurve curve = new AnimationCurve();
}
