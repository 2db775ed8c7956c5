/*
 * A grid cell button that shows one sprite fitted inside a 3 px padding and centred. Its panel
 * stays transparent unless the cell is selected, when it turns white.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuTexturesBoxItem : MenuButton
{
	private Graphic panel;

	public Image image;

	internal Color panelColor;

	internal Sprite sprite;

	private void Awake()
	{
		panel = GetComponent<Graphic>();
		isStaickPos = true;
		panelColor = panel.color;
		panel.color = new Color(0f, 0f, 0f, 0f);
		image.color = Color.white;
	}

	internal void SetSprite(Sprite setSprite)
	{
		InitParent();
		sprite = setSprite;
		image.sprite = setSprite;
		float sizeAcpect = nHelp.GetSizeAcpect(sprite);
		RectTransform imageRect = image.GetComponent<RectTransform>();
		Vector2 size = GetComponent<RectTransform>().sizeDelta;
		float padding = 3f;
		size.x -= padding * 2f;
		size.y -= padding * 2f;
		// Values above 1 fill the inner width and shrink the height; others fill the height and
		// shrink the width. Example: a 100 px cell gives 94 px inside, so 2 gives 94x47.
		if (sizeAcpect > 1.0001f)
		{
			imageRect.sizeDelta = new Vector2(size.x, size.y / sizeAcpect);
		}
		else
		{
			imageRect.sizeDelta = new Vector2(size.x * sizeAcpect, size.y);
		}
		// The leftover space is split evenly, and y is negative to go downward. Example: 94x47
		// lands at (3, -26.5).
		imageRect.anchoredPosition = new Vector2(padding + (size.x - imageRect.sizeDelta.x) * 0.5f, 0f - (padding + (size.y - imageRect.sizeDelta.y) * 0.5f));
	}

	protected override bool isContainValue()
	{
		return false;
	}

	internal override void MakeActive(bool isMouseKlick)
	{
	}

	internal override void SetContentActive(bool set)
	{
		// Outside play mode only UpPanelColor runs.
		if (Application.isPlaying)
		{
			panel.color = (isSelected ? Color.white : new Color(0f, 0f, 0f, 0f));
		}
		UpPanelColor(panel, null);
	}
}
