using UnityEngine;

// Base of the scene objects that check, before a release build, that they are set up right.
public abstract class OnReleaseGameCheck : MonoBehaviour
{
	// True when the object is ready for a release; the derived ones log what is wrong.
	public virtual bool CheckOnRelease()
	{
		return true;
	}
}
