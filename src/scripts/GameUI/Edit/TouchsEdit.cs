/*
 * Layout editor for the on-screen touch controls. Init takes the TouchItem components from Touchs,
 * and enabling the panel snapshots each item's position and size. Each Update lets a new mouse
 * click or touch pick the item under it, drags that item while held and applies the size slider to
 * it. EditFinish saves through Touchs, ToDef reloads the defaults and drops the saved layout, and
 * Cansel restores the snapshot; all three close the panel. nowPlayer chooses the player or the car
 * set of controls, as passed to TouchItem.UpEdit.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchsEdit : MonoBehaviour
{
	public static bool isOpen;
	public Image showImg;
	public RectTransform rootButtons;
	public Image EditUnder;
	public MenuSliderPanel size;
	public MenuButton CarMode;
	public MenuButton PlayerMode;
	internal static bool nowPlayer = true;

	public void ChangeEdit(MenuButton but)
	{
		if (but == CarMode) {
			nowPlayer = false;
			return;
		}
		if (but == PlayerMode) {
			nowPlayer = true;
			return;
		}
	}

    TouchItem[] items;
	internal TouchItem cur;

	void Awake ()
	{
		// The slider works in percent: sizes step in tens between 30 and 150, and UpMove divides
		// by 100, so 120 gives a size of 1.2.
		size.StepFilter = StepVal;
		size.min = 30;
		size.max = 150;

		// The panel starts hidden. Init must have filled items before it is enabled, since
		// OnEnable and Update iterate items without a null check.
		rootButtons.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}

	public void Init(Touchs touchs)
	{
		items = touchs.GetComponentsInChildren<TouchItem>(true);
		foreach (TouchItem item in items) {
			item.Init(GameUI.me.rectUI);
		}
	}

	void OnEnable()
	{
		isOpen = true;
		hCursor.CheckState();
		nTime.UpTimeScale();
		EditUnder.gameObject.SetActive(true);
		if (InputControl.GetFirstUser()) {
			// Preselects the mode that matches what the first user currently controls.
			nowPlayer = InputControl.GetFirstUser().currentOrParent is PlayerControl;
		}

		// wasPos and wasSize are the values Cansel restores.
		foreach (TouchItem item in items) {
			item.wasPos = item.pos;
			item.wasSize = item.size;
			item.ApplyPos();
		}
	}


	void OnDisable()
	{
		isOpen = false;
		hCursor.CheckState();
		nTime.UpTimeScale();
		EditUnder.gameObject.SetActive(false);
		if (items != null) {
			foreach (TouchItem item in items) {
				item.UpColorForEdit(false);
				item.UpColor();
			}
		}
		// Closing the editor outside the Unity editor, on a device where no touch has been seen
		// yet, removes the touch controls entirely.
		if (InputControl.GetFirstUser() && !Touchs.wasTached && GameUI.me.touchs && !Application.isEditor) {
			Destroy(GameUI.me.touchs.gameObject);
		}
	}

	void Update ()
	{
		foreach (TouchItem item in items) {
			item.UpColorForEdit(cur == item);
			item.ApplyPos();
			item.UpEdit(this, nowPlayer, !nowPlayer);
		}

        UpSelect();
		UpMove();
	}

	internal int fingerId = -1;
	private bool isMousePress;
	internal Vector2 startMoveOffset;

	private void UpSelect()
	{
		if (Input.GetKeyDown(KeyCode.Mouse0)) {
			foreach (TouchItem item in items) {
				// A new mouse click takes priority over touches. The first active item under the
				// pointer, in array order, is selected, and the stored offset keeps the grabbed
				// point under the pointer while dragging.
				if (item.gameObject.activeSelf && item.isIntersect(Input.mousePosition)) {
					SetCur(item);
					fingerId = -1;
					isMousePress = true;
					startMoveOffset = cur.pos - nHelp.MouseToLocal_0UP(GameUI.me.rectUI, Input.mousePosition);
					return;
				}
			}
		}
		int count = Input.touchCount;
		for (int i = 0; i < count; i++) {
			Touch touch = Input.GetTouch(i);
			// Only a touch that begins this frame can pick an item, and its finger id then ties
			// the drag to that finger.
			if (touch.phase == TouchPhase.Began) {
				foreach (TouchItem item in items) {
					if (item.gameObject.activeSelf && item.isIntersect(touch.position)) {
						SetCur(item);
						fingerId = touch.fingerId;
						isMousePress = false;
						startMoveOffset = cur.pos - nHelp.MouseToLocal_0UP(GameUI.me.rectUI, touch.position);
						return;
					}
				}
			}
		}
	}

	public void ShowEditButtons()
	{
		SetVisibleButtons(!rootButtons.gameObject.activeSelf);
	}

	public void EditFinish()
	{
		GetComponentInParent<Touchs>().SaveCustom();
		SetVisibleButtons(false);
		gameObject.SetActive(false);
	}

	public void ToDef()
	{
		GetComponentInParent<Touchs>().LoadDef(true);
		SetVisibleButtons(false);
		gameObject.SetActive(false);
	}

	public void Cansel()
	{
		foreach (TouchItem item in items) {
			item.pos = item.wasPos;
			item.size = item.wasSize;
			item.ApplyPos();
		}
		SetVisibleButtons(false);
		gameObject.SetActive(false);
	}

	private void SetVisibleButtons(bool b)
	{
		rootButtons.gameObject.SetActive(b);
	}



	void SetCur(TouchItem set)
	{
		cur = set;
		if (cur) {
			size.SetCur(cur.size * 100, false);
			Debug.Log("Start Edit Touch Item " + cur.name);
		} else {
			isMousePress = false;
			fingerId = -1;
		}
	}

	float StepVal(float val_100)
	{
		// Rounds to the nearest ten and then clamps, so 84 gives 80, 86 gives 90 and 12 gives 30.
		int intVal = (int)(val_100 / 10 + 0.5f) * 10;
		val_100 = intVal;
		return Mathf.Clamp(intVal, size.min, size.max);
	}

	void UpMove()
	{
		if (!cur) return;
		cur.size = size.GetCur() / 100;
		// While the mouse button stays down the item follows the pointer. On release dragging
		// stops, but the item stays selected for the slider.
		if (isMousePress) {
			if (Input.GetKey(KeyCode.Mouse0)) {
				Vector2 probablePos = nHelp.MouseToLocal_0UP(cur.mainRect, Input.mousePosition);
				probablePos += startMoveOffset;
				cur.pos = probablePos;
			} else {
				isMousePress = false;
			}
		} else if (fingerId != -1) {
			Touch f = hInput.TouchByFingerId(fingerId);
			if (nHelp.isPressed(f)) {
				Vector2 probablePos = nHelp.MouseToLocal_0UP(cur.mainRect, f.position);
				probablePos += startMoveOffset;
				cur.pos = probablePos;
			} else {
				fingerId = -1;
			}
		}
		cur.ApplyPos();
	}
}
