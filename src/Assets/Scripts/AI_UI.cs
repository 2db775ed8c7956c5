/*
 * Holds no state; the private constructor and Update_PhSync both do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
internal class AI_UI
{
    private  AI_UI(AI set_ai)
	{
	}

	internal void Update_PhSync(){
	}
}
