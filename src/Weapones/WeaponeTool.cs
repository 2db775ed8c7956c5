/*
 * Weapon button HUD for the first local user. It shows the selected weapon's icon and ammo, hides
 * its canvas when nothing useful can be shown, and turns touch or mouse presses on the button into
 * actions. A press released before the selector opened switches to the next selectable weapon with
 * ammo. A press held past 150 time units by a player control opens the escape menu on its guns
 * page once. Counts are cached, so the text is rebuilt only when the magazine count, total count
 * or weapon changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class WeaponeTool : MonoBehaviour
{
	public static	WeaponeTool	me;

	public	GameObject	root;
	public	Text		count;
	public	Text		count2;


	Canvas		canvas;
	
	public	MenuButton	button;

	bool nowPressed;
	float pressTime;
	bool isSelectWeaponeShowed;
	bool mouseStart;

	public	RectTransform	rectForIntersection;
	
	Color	baseButColor;
	Color	pressButColor;
	RawImage	butImg;
	Material	butMat;

	void Awake()
	{
		me				= this;

		butImg			= button.GetComponent<RawImage>();

		baseButColor	= butImg.color;
		butMat			= butImg.material;
		// The pressed tint is 70% of the base colour, alpha included.
		pressButColor	= baseButColor * 0.7f;

		canvas			= GetComponent<Canvas>();

		button.canChangeColor	= false;
	}
	void Start()
	{
		RectTransform	tr	= root.GetComponent<RectTransform>();
		Vector2			pos	= tr.anchoredPosition;
		float			s	= root.transform.localScale.x;
			
		// On wide screens the root moves left by 25 units times the root's x scale.
		pos.x -= SettingsResolution.isWideScreen ?  25*s :  0;
		
		tr.anchoredPosition	= pos;
	}

	void OnDestroy()
	{
		if (me == this)
			me = null;
	}

	int		touchID_Start	= -1;

	bool	canvasEnable;
	void	Update()
	{
		InputControl	user	= InputControl.GetFirstUser();
		Control			cur 	= user ? user.currentOrParent : null;

		if (!cur  ||  FlyCamera.me)
		{
			canvas.enabled	= false;
			return;
		}

		UpWeponeIcon(cur, user);
		CheckPressed(cur);
	}

	StringBuilder	sBuilder = new StringBuilder();
	int				lastMagazineCount		= -1;
	int				lastTotalBulletsCount	= -1;
	Weapone			lastWeapone;
	void	UpWeponeIcon(Control control, InputControl user)
	{

		canvasEnable			= true;
		Weapone	weapone	= control.selectWeapone;
		if (weapone)
		{
			 this.butImg.texture = weapone.infoFrom ? weapone.infoFrom.getIconImg : null;

			 if (weapone.isShowOnUIAmountOfItems())
			 {
				if (lastTotalBulletsCount != weapone.totalBulletsCount  ||  lastMagazineCount != weapone.bulletsInMagazin  ||  lastWeapone != weapone)
				{
					lastWeapone				= weapone;
					lastMagazineCount		= weapone.bulletsInMagazin;
					lastTotalBulletsCount	= weapone.totalBulletsCount;

					if (weapone.isUseMagazine())
					{
						count.text		= lastMagazineCount.ToString();
						// The reserve shows separately: 30 total with 12 in the magazine shows 12
						// and 18. With no reserve the second line is empty.
						int		ammoCount	= lastTotalBulletsCount - lastMagazineCount;
						count2.text		= ammoCount > 0 ? ammoCount.ToString() : string.Empty;
					}
					else
					{
						count.text		= lastTotalBulletsCount.ToString();
						count2.text		= string.Empty;
					}
				}

				// An empty weapon hides the HUD unless the check below finds another usable
				// weapon.
				if (lastMagazineCount==0 && lastTotalBulletsCount==0)
					canvasEnable	= false;
			 }
			 else
			 {
				lastMagazineCount 		= -1;
				lastTotalBulletsCount	= -1;
				count.text	= count2.text	= string.Empty;
			 }
		}
		else
		{
			canvasEnable	= false;
		}

		// The caches are reset so the next weapon's counts redraw. The button stays shown while
		// any usable, selectable weapon exists.
		if (canvasEnable == false  &&  haveValidWeapone(control))
		{
			{
				lastMagazineCount 		= -1;
				lastTotalBulletsCount	= -1;
				count.text	= count2.text	= string.Empty;
				canvasEnable	= true;
			}
		}

		if (canvasEnable && MiniMap.isNeedHide(user))
			canvasEnable	= false;

		canvas.enabled	= canvasEnable;
	}

	bool	haveValidWeapone(Control control)
	{
		for (int p=0; p<control.weapones.Count; p++)
		{
			var weap	= control.weapones[ p ];
			if (!weap)
				continue;

			if (!weap.isUseble())
				continue;

			if (!weap.canBeSelect)
				continue;

			return true;
		}

		return false;
	}

	void	UpTouchPress()
	{
		if (!canvasEnable)
		{
			touchID_Start = -1;
			return;
		}

		bool pressed = false;
		// Tracks only the finger that began inside the rect. It counts as pressed until that
		// finger ends.
		for (int p=0; p<Input.touchCount; p++)
		{
			Touch touch = Input.GetTouch(p);
			if (touch.phase == TouchPhase.Began)
				if (nHelp.isMouseIntersect(rectForIntersection, touch.position))
				{
					touchID_Start	= touch.fingerId;
				}

			if (touchID_Start == touch.fingerId)
			{
				pressed	= true;
				
				if (touch.phase == TouchPhase.Ended)
				{
					touchID_Start	= -1;
				}
			}
		}

		// Clears the id once the tracked finger is gone from the touch list.
		if (touchID_Start != -1  &&  !pressed)
			touchID_Start = -1;
	}

	void	UpMousePress()
	{
		if (!canvasEnable)
		{
			mouseStart = false;
			return;
		}

		// Any active touch cancels the mouse press, so one press isn't counted twice.
		if (Input.touchCount > 0)
		{
			mouseStart	= false;
			return;
		}
		
		if (mouseStart == false  &&  MenuPress.isPressDown()  &&  hVR.isMouseOrHeadIntersect(rectForIntersection) )
		{
			mouseStart = true;
		}

		if (mouseStart  &&  !MenuPress.isStillPresses()  )
		{
			mouseStart	= false;
		}
	}


	void	CheckPressed(Control curControl)
	{
		UpTouchPress();
		UpMousePress();

		bool pressed    = mouseStart || touchID_Start != -1;
		if (nowPressed	!= pressed)
		{
			nowPressed  = pressed;
			Debug.Log("*************** Now pressed " + nowPressed);
			butImg.color	= nowPressed ? pressButColor : baseButColor;
			TouchItem.UpColorStatic(butMat, nowPressed);

			// pressTime is stamped on every change of press state, so the 150-unit hold timer
			// starts at press-down.
			pressTime	= nTime.Game;

			if (!nowPressed)
			{
				if (isSelectWeaponeShowed == false && canvasEnable)		// если не успели открыть, меняем текущий на следующий
					NextWeaponeSelect();

				// Release always clears the shown flag, so the next long press can open the menu
				// again.
				SetShow(false);
			}
		}

		// Runs every frame while held, but SetShow ignores repeats of the same state.
		if (nowPressed  &&  nTime.Game - pressTime > 150  &&  !FlyCamera.me  &&  curControl is PlayerControl)
		{
			Debug.Log("********************* Now show gun shop");
			SetShow(true);
		}
	}
	void	NextWeaponeSelect()
	{
		InputControl	user	= InputControl.GetFirstUser();
		if (!user)
			return;

		Control			cur 	= user.currentOrParent;
		if (!cur)
			return;
		
		if (!nHelp.NotEmpty(cur.weapones))
			return;

		// The search starts after the current weapon and checks each other weapon once, wrapping
		// around; with 4 weapons and index 2 it tests 3, 0, 1. If none is selectable with ammo,
		// the current weapon is set again. If the current weapon isn't in the list, the first
		// entry is chosen.
		int	index	= cur.weapones.IndexOf( cur.selectWeapone );
		if (index==-1)
		{
			index = 0;
		}
		else
		{
			int	need_it	= index;
			int	count	= cur.weapones.Count-1;
			
			while (count > 0)
			{
				need_it ++;
				if (need_it >= cur.weapones.Count)
					need_it	= 0;

				var	weap	= cur.weapones[ need_it ];

				if (weap  &&  weap.canBeSelect)
				{
					if (weap.totalBulletsCount > 0)
					{// this weapone is select equip
						index	= need_it;
						break;
					}

				}

				count --;
			}
		}

		cur.SetSelectWeapone( cur.weapones[ index ] );
	}

	void	SetShow(bool b)
	{
		if (isSelectWeaponeShowed == b)
			return;

		isSelectWeaponeShowed	= b;

		// Only the opening transition opens the menu; closing just resets the flag.
		if (isSelectWeaponeShowed)
			MenuEsc.OpenIt().ResetAllShowAs().needShowGunsOnStart = true;
	}

	public bool isIntersect(Vector2 pressPos)
	{
		return nHelp.isMouseIntersect(rectForIntersection, pressPos);
	}
}
