/*
 * Moves and activates keyboard/joystick menu focus each frame: arrow keys, or the joystick D-pad
 * when no arrow is pressed, give a direction passed to curActive.MoveFocus, and Enter, keypad
 * Enter or joystick A activates curActive. Nothing runs without a current button, while a
 * MenuSettingBut is waiting for input, or in VR mode.
 */
using UnityEngine;

public class MenuFocusManager : MonoBehaviour
{
	internal MenuButton curActive;

	internal Values saveSettingsTo;

	private void Update()
	{
		if (this.curActive == null || MenuSettingBut.waitBut != null || hVR.isVrMode)
		{
			return;
		}
		Vector2 vector;
		// Left is +1 and right is -1 on x, up is +1 on y; pressing opposite keys cancels to zero.
		vector.x = ((!Input.GetKeyDown(KeyCode.LeftArrow)) ? 0 : 1) - ((!Input.GetKeyDown(KeyCode.RightArrow)) ? 0 : 1);
		vector.y = ((!Input.GetKeyDown(KeyCode.UpArrow)) ? 0 : 1) - ((!Input.GetKeyDown(KeyCode.DownArrow)) ? 0 : 1);
		// The joystick is read only when no arrow direction was found and no mapping or input
		// ignore is active.
		if (vector.magnitude < 0.5f && !JoyStick_Mapper.isMapping && !JoyStick_IgnoreInput.isIgnoreInput)
		{
			vector.x += ((!JoyStick.GetKeyDown(JoyStick.But.Left, null)) ? 0 : 1);
			vector.x -= ((!JoyStick.GetKeyDown(JoyStick.But.Right, null)) ? 0 : 1);
			vector.y += ((!JoyStick.GetKeyDown(JoyStick.But.Up, null)) ? 0 : 1);
			vector.y -= ((!JoyStick.GetKeyDown(JoyStick.But.Down, null)) ? 0 : 1);
		}
		if (vector.magnitude > 0f)
		{
			// Marks the last input as not mouse before focus moves or a button activates.
			MenuEsc.lastMouse = false;
			this.curActive.MoveFocus(vector);
		}
		else
		{
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || (JoyStick.GetKeyDown(JoyStick.But.A, null) && !JoyStick_IgnoreInput.isIgnoreInput))
			{
				MenuEsc.lastMouse = false;
				// Passes false as MakeActive's mouse-click flag, and only when the button is
				// active in the hierarchy and no joystick mapping is running.
				if (this.curActive.gameObject.activeInHierarchy && !JoyStick_Mapper.isMapping)
				{
					this.curActive.MakeActive(false);
				}
			}
		}
	}

	internal void ResetActive()
	{
		if (this.curActive)
		{
			MenuButton menuButton = this.curActive;
			// Cleared before notifying, so during isUnderMouseChanget the manager already has no
			// active button.
			this.curActive = null;
			menuButton.isUnderMouseChanget();
		}
	}
}
