using UnityEngine;

// What a menu button shows besides itself: `whenBecomeActive_ActiveGO` is switched on when the button becomes enabled again.
public class MenuButtonSomeEvents : MonoBehaviour
{
	public GameObject whenBecomeActive_ActiveGO;
}
