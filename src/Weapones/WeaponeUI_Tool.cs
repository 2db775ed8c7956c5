/*
 * Weapon tool built on MenuPress. A main item shows the selected weapon, and while the press is
 * held a panel of sub items appears, with the item under the pointer highlighted. Releasing over a
 * sub item selects its weapon, or opens the escape menu's guns page if that item has no weapon.
 * Visibility depends on the first user's control, the main item's enable flag, the mini map and
 * whether touch input exists. Hiding also disables the MenuPress button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponeUI_Tool : MenuPress
{
	public	static	WeaponeUI_Tool	me;

	public	GameObject	root;

	public	RectTransform	rectForIntersection;
	public	GameObject		itemsPanel;
	public	WeaponeUI_ToolItem		mainItem;
	public	WeaponeUI_ToolItem		subItemsFrom;
	public Texture			shopTexture;

	WeaponeUI_ToolItem		lastUnderMouseItem;

	/// <summary>
	/// Starts true so that the first SetVisible(false) actually hides the root.
	/// </summary>
	bool	nowVisibled	= true;
	bool	isInitItems;
	List<WeaponeUI_ToolItem>	items	= new List<WeaponeUI_ToolItem>();
	
	Vector2	itSize;

	/// <summary>
	/// Static hit test; it returns false when there is no instance or the tool is hidden.
	/// </summary>
	internal static bool isMouseIntersect(Vector2 pos)
	{
		if (me)
			if (me.nowVisibled)
				if (nHelp.isMouseIntersect(me.rectForIntersection, pos))
					return true;
		
		return false;
	}

	void Awake()
	{
		me				= this;
		// The sub item size is read before the template is hidden and is used as the spacing in
		// AddItem.
		itSize			= subItemsFrom.GetComponent<RectTransform>().sizeDelta;
		subItemsFrom	.gameObject.SetActive(false);
		// Called once so the panel starts out matching the current press state.
		isNowPressedChanget();
	}
	void Start()
	{
		RectTransform	tr	= root.GetComponent<RectTransform>();
		Vector2			pos	= tr.anchoredPosition;
		float			s	= root.transform.localScale.x;
			
		pos.x -= SettingsResolution.isWideScreen ?  25*s :  0;
		
		tr.anchoredPosition	= pos;
	}

	void OnDestroy()
	{
		if (me == this)
			me = null;
	}


	protected override void Update()
	{
		base.Update();

		InputControl	user	= InputControl.GetFirstUser();
		Control			cur 	= user ? user.currentOrParent : null;

		if (!cur  ||  FlyCamera.me)
		{
			SetVisible(false);
			return;
		}
		
		InitItemsIfNeed(cur);

		mainItem.UpWeponeIcon(cur.selectWeapone, cur);

		if (!mainItem.canvasEnable)
		 // если не валидное оружие, то заставит вызвать еще раз
			TryToSelectWalidWeapone(cur);

		SetVisible(mainItem.canvasEnable  &&  !MiniMap.isNeedHide(user)  &&  ! Touchs.me);

		CheckSubItemsPressed();
	}

	bool	TryToSelectWalidWeapone(Control control)
	{
		return false;
	}

	void	SetVisible(bool b)
	{
		if (nowVisibled == b)
			return;

		nowVisibled = b;
		root.gameObject.SetActive(b);
		this.nowButtonDissabe	= !nowVisibled;
	}


	void	InitItemsIfNeed(Control control)
	{
	}
	void	AddItem(Weapone weapone, Control control, Texture shopTexture)
	{
		WeaponeUI_ToolItem	it	= Instantiate(subItemsFrom, itemsPanel.transform);

		if (shopTexture)
		{
			it.SetShopSprite(shopTexture);
		}
		else
		{
			it.UpWeponeIcon(weapone, control);
		}

		// Items line up leftward from the origin; the third item, added when Count is 2, sits two
		// widths to the left.
		Vector2	pos = new Vector2(-itSize.x*items.Count, 0);
		float	speed	= pos.magnitude / 100;
		it.GetComponent<RectTransform>().anchoredPosition	= pos;

		items.Add( it );

		it.gameObject.SetActive(true);
	}
	
	void CheckSubItemsPressed()
	{
		if (isNowPressed == false)
		{
			lastUnderMouseItem	= null;
			return;
		}

		// If the press is still over the last highlighted item, nothing changes this frame.
		Vector2 pressPos = this.pressPos;

		// super optimize
		if (lastUnderMouseItem  &&  nHelp.isMouseIntersect(lastUnderMouseItem.intersecton, pressPos))
			return;	// lat press unchanget

		
		// Otherwise all highlights are cleared, the main item's included. Then the sub item under
		// the pointer, if any, is highlighted; the main item is not a candidate here.
		for (int p=0; p<items.Count; p++)
		{
			items[p].UpRessed(false);
		}
		mainItem.UpRessed(false);
		
		lastUnderMouseItem	= GetSubItemUnder(pressPos);
		if (lastUnderMouseItem)
		{
			lastUnderMouseItem.UpRessed(true);
		}
	}
	internal	override	void	isNowPressedChanget()
	{
		base.isNowPressedChanget();

		this.itemsPanel.SetActive(isNowPressed);

		// On release the code acts on the last highlighted item; releasing on the main item only
		// clears its highlight.
		if (isNowPressed == false  &&   lastUnderMouseItem)
		{
			lastUnderMouseItem.UpRessed(false);

			if (lastUnderMouseItem != mainItem)
			{
				Weapone	wep	= lastUnderMouseItem.weapone;
				
				if (wep)
				{
					wep.control.SetSelectWeapone(wep);
				}
				else
				{
					MenuEsc.OpenIt().ResetAllShowAs().needShowGunsOnStart = true;
				}
			}

			lastUnderMouseItem	= null;
			isInitItems	= false; // for get actual ammo count and magazine
		}
		else if (isNowPressed)
		{
			// On press the main item starts highlighted, which lets CheckSubItemsPressed skip work
			// while the pointer stays on it.
			lastUnderMouseItem	= mainItem;
			mainItem.UpRessed(true);
		}
	}




	WeaponeUI_ToolItem	GetSubItemUnder(Vector2 pos)
	{
		for (int p=0; p<items.Count; p++)
		{
			var	it	= items[p];
			if (nHelp.isMouseIntersect(it.intersecton, pos))
				return it;
		}

		return null;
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

		// Same wraparound search as the HUD button: each other weapon is checked once, the first
		// selectable one with ammo wins, and otherwise the current weapon stays.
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



	public bool isIntersect(Vector2 pressPos)
	{
		return nHelp.isMouseIntersect(rectForIntersection, pressPos);
	}

}
