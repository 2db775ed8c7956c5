/*
 * On Awake, builds a grid of MenuTexturesBoxItem clones, one per sprite, then hides the src
 * template. Cells are square, width / countPerLine wide, and fill left to right before moving down
 * a row.
 */
using UnityEngine;

public class MenuTexturesBox : MonoBehaviour
{
	public MenuTexturesBoxItem src;

	public Sprite[] spriteTextures;

	public int countPerLine = 4;

	internal void Awake()
	{
		RectTransform rect = GetComponent<RectTransform>();
		float x = 0f;
		float y = 0f;
		float cellSize = rect.rect.width / (float)countPerLine;
		for (int i = 0; i < spriteTextures.Length; i++)
		{
			MenuTexturesBoxItem item = Object.Instantiate(src);
			item.transform.SetParent(base.transform);
			nHelp.SetGlobalTr(item.transform, nHelp.GetGlobalTr(src.transform));
			item.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
			item.GetComponent<RectTransform>().sizeDelta = new Vector2(cellSize, cellSize);
			x += cellSize;
			// Example: a 400 px width with countPerLine 4 gives 100 px cells. After the fourth
			// item x reaches 400, so the next row starts at y -100.
			if (x >= cellSize * (float)countPerLine)
			{
				x = 0f;
				y -= cellSize;
			}
			item.SetSprite(spriteTextures[i]);
		}
		src.gameObject.SetActive(false);
	}
}
