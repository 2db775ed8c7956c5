/*
 * Crosshair UI that each frame pushes four marker rects out from the centre by the current spread,
 * plus a term from the held weapon's damage. It then decides whether the pointer should show. The
 * instance is published in me when enabled. The selected weapon receives both pointer images
 * through its own UpPointer, and UpPointer here sets the sprite and whether the health marker
 * shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponePointer_UI : MonoBehaviour
{
	public static WeaponePointer_UI me;

	public RectTransform moveRight;
	public RectTransform moveLeft;
	public RectTransform moveUp;
	public RectTransform moveDown;
	public Image weaponePointer;
	public Image wepoinePointerLive;

	void	OnEnable()
	{
		me	= this;
	}

	void	Awake()
	{
		GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		weaponePointer.gameObject.SetActive(false);

		// The image gets its own material copy, so changes to it don't affect other graphics that
		// share the original.
		wepoinePointerLive.material		= new Material (wepoinePointerLive.material);
		wepoinePointerLive.gameObject.SetActive(false);
	}
	void	Update()
	{
		float	spre	= WeaponeData.me.curSprey;
		var		player	= PlayerControl.curPlyaer;
		if (player  &&  player.selectWeapone  &&  player.selectWeapone.infoFrom)
		{
			// For example, humanDamage 35 adds 0.2 to the spread, which becomes 6 units after the
			// multiply by 30.
			spre += player.selectWeapone.infoFrom.humanDamage / 35*0.2f;
		}

		spre *= 30;

		moveRight.anchoredPosition	= new Vector2(spre, 0);
		moveLeft .anchoredPosition	= new Vector2(-spre, 0);
		moveUp   .anchoredPosition	= new Vector2(0, spre);
		moveDown .anchoredPosition	= new Vector2(0, -spre);

		UpPointerVisible();
	}

	internal void	UpPointer(Sprite setSprite, bool showLive)
	{
		weaponePointer.enabled	= false;	// force update visibled, after blendmode+shader changet
		weaponePointer.sprite	= setSprite;
		weaponePointer.gameObject.SetActive(setSprite != null);

		wepoinePointerLive.gameObject.SetActive(showLive);
	}
	void	UpPointerVisible()
	{
		InputControl current_input = InputControl.GetFirstUser();
		
		if (current_input)
		{
			Control		current_control = current_input.currentOrParent;
			
			// The pointer shows only in the player's own camera view, with no fly camera, no
			// escape menu and no UI-disabling object present.
			if (current_control  &&  current_control.selectWeapone  &&  !FlyCamera.me &&  !MenuEsc.me  &&  CamCurrent.curView == Cam.me.currentForPlayer  &&  DisableGameUI.CountCreated == 0)
			{
				current_control.selectWeapone.UpPointer(weaponePointer, wepoinePointerLive);
			}
			else
				weaponePointer.gameObject.SetActive(false);
		}
	}

}
