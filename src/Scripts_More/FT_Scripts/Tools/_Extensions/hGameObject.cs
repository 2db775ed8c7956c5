using UnityEngine;

// GameObject helpers.
public static class hGameObject
{
	// Like GetComponentInParent, but also finds the component on inactive objects and disabled ones.
	public static T GetComponentInParentDisableToo<T>(Component from) where T : Component
	{
		for (Transform tr = from ? from.transform : null; tr; tr = tr.parent)
		{
			T found = tr.GetComponent<T>();
			if (found)
				return found;
		}
		return null;
	}
}
