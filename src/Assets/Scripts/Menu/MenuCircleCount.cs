/*
 * Builds a row of indicator dots: SetCount clones the hidden template image once per item and
 * spaces the clones evenly, centred across the template's parent width. SetSelect then recolours
 * them so only the chosen dot takes the selected template's colour. Both templates stay hidden and
 * serve only as the source for the clones and the two colours. SetSelect ignores calls while no
 * dots exist, and a rebuild clears the selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuCircleCount : MonoBehaviour
{
    public Image imgCurGroup;
    public Image imgCurGroupSelect;
    void Awake()
    {
        imgCurGroup.gameObject.SetActive(false);
        imgCurGroupSelect.gameObject.SetActive(false);

    }
    Image[] circleImges;
    int curIdx = -1;
    internal void SetCount(int count)
    {
        // With the same count the existing dots are kept, and the current selection survives.
        if (circleImges != null)
            if (count == circleImges.Length)
                return;
        if (circleImges != null)
            foreach (Image go in circleImges)
                if (go)
                    Destroy(go.gameObject);
        float selfSizeX = imgCurGroup.transform.parent.GetComponent<RectTransform>().sizeDelta.x;
        // Width per dot, capped at 1.5 times the template width. For example, with parent 300,
        // count 4 and template 40, the width of 75 is capped to 60, so the start is (300-240)/2 =
        // 30 and the dots sit at 30, 90, 150 and 210.
        float needOneWidth = selfSizeX / count;
        float maxImgOneSize = imgCurGroup.rectTransform.sizeDelta.x * 1.5f;
        if (needOneWidth > maxImgOneSize) needOneWidth = maxImgOneSize;
        float needStartPos = (selfSizeX - needOneWidth * count) / 2;
        circleImges = new Image[count];
        for (int i = 0; i < count; i++)
        {
            Image go = Instantiate(imgCurGroup, imgCurGroup.transform.parent);
            Vector2 pos = go.rectTransform.anchoredPosition;
            pos.x = needStartPos + i * needOneWidth;
            go.rectTransform.anchoredPosition = pos;
            circleImges[i] = go;
            go.gameObject.SetActive(true);
        }
        imgCurGroup.gameObject.SetActive(false);
        imgCurGroupSelect.gameObject.SetActive(false);
        // Fresh clones carry the normal colour, so no dot is highlighted, and any later SetSelect
        // index recolours them.
        curIdx = -1;
    }
    internal void SetSelect(int idx)
    {
        if(curIdx == idx) return;
        if(circleImges == null) return;
        if(idx < 0 || idx >= circleImges.Length) return;
        curIdx = idx;
        for (int i = 0; i < circleImges.Length; i++)
        {
            circleImges[i].color = i == idx ? imgCurGroupSelect.color : imgCurGroup.color;
        }
    }
}
