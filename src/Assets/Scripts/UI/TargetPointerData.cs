/*
 * Screen-space pointer for one TargetPointer. Each LateUpdate projects the target into UI
 * coordinates, shrinks the icon with distance, clamps it to the screen edges and turns on the one
 * piece that matches the side the target lies beyond. The colours are cached so they can be
 * reapplied while the opacity fades along the near-distance curve. Side pieces hold the icon in
 * their first child, and corner pieces hold a line-coloured child.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetPointerData : MonoBehaviour
{
    const float opacityNearDist = 30f;

    [SerializeField] RectTransform ourTransform;
    public TargetPointer target;
    public Vector3 uiPos;
    [SerializeField] Transform scaleByDistance;
    [SerializeField] GameObject left;
    [SerializeField] GameObject rigth;
    [SerializeField] GameObject up;
    [SerializeField] GameObject down;
    [SerializeField] GameObject center;
    [SerializeField] GameObject left_up;
    [SerializeField] GameObject left_down;
    [SerializeField] GameObject right_up;
    [SerializeField] GameObject right_down;

    Color lastSetImgColor;
    Color lastSetLinesColor;
    float lastSetMulOpacity = 1f;
    /// <summary>
    /// Starts at 0, so the SetColor in Awake already applies the near curve at distance 0.
    /// </summary>
    float dist2target;
    public AnimationCurve opactiy_near;

    void Awake()
    {
        SetSide(0, 0);
        SetColor(Color.white, Color.red, 0.8f);
        ourTransform.pivot = new Vector2(0.5f, 0.5f);
        ourTransform.anchorMin = ourTransform.anchorMax = Vector2.zero;
        SetSprite(center.GetComponent<Image>().sprite);
    }

    void LateUpdate()
    {
        if (!target)
            return;
        Vector3 worldPos = target.targetPos;
        float dist = hCamera.GetMinDist(ref worldPos);
        // Colours are reapplied while either the previous or the new distance is under 30, so the
        // fade follows the curve and leaving that range restores full opacity; farther away they
        // are left alone.
        if (dist2target < opacityNearDist || dist < opacityNearDist)
        {
            // Updated before SetColor so the curve uses the new distance.
            dist2target = dist;
            SetColor(lastSetImgColor, lastSetLinesColor, lastSetMulOpacity);
        }
        dist2target = dist;

        uiPos = GameUI.me.WorldToScreenPointScreen(worldPos, true);
        // The scale falls linearly from 1 at distance 0 to 0.4 at 700 and beyond; for example, 350
        // gives 1 - 0.5 * 0.6 = 0.7.
        float scale = 1f - Mathf.Min(dist2target, 700f) / 700f * 0.6f;
        scaleByDistance.localScale = new Vector3(scale, scale, scale);
        // A negative z forces y to -1, so the pointer is treated as below the screen.
        if (uiPos.z < 0)
            uiPos.y = -1;

        Vector2 screenSize = GameUI.me.rectUI.sizeDelta;
        // For example, x = -20 with y on screen gives (-1, 0), so only the left arrow shows.
        SetSide(GetSide(uiPos.x, screenSize.x), GetSide(uiPos.y, screenSize.y));

        Vector3 clamped = uiPos;
        // Clamping keeps an off-screen target's pointer on the screen edge nearest to it.
        clamped.x = Mathf.Clamp(clamped.x, 0, screenSize.x);
        clamped.y = Mathf.Clamp(clamped.y, 0, screenSize.y);
        ourTransform.anchoredPosition = clamped;
    }

    static int GetSide(float value, float max)
    {
        // Exactly 0 or max still counts as on screen.
        if (value < 0) return -1;
        if (value > max) return 1;
        return 0;
    }

    void SetSide(int hor, int vertical)
    {
        // Exactly one piece is active for each of the nine combinations.
        center.SetActive(hor == 0 && vertical == 0);
        left.SetActive(hor == -1 && vertical == 0);
        rigth.SetActive(hor == 1 && vertical == 0);
        up.SetActive(hor == 0 && vertical == 1);
        down.SetActive(hor == 0 && vertical == -1);
        left_up.SetActive(hor == -1 && vertical == 1);
        left_down.SetActive(hor == -1 && vertical == -1);
        right_up.SetActive(hor == 1 && vertical == 1);
        right_down.SetActive(hor == 1 && vertical == -1);
    }

    static Image ChildImage(GameObject go)
    {
        // Each piece passed in must have a child at index 0 carrying an Image.
        return go.transform.GetChild(0).GetComponent<Image>();
    }

    internal void SetSprite(Sprite set)
    {
        center.GetComponent<Image>().sprite = set;
        // Corner pieces keep their own sprite; only the centre and the four sides receive the new
        // one.
        foreach (GameObject side in new[] { left, rigth, up, down })
            ChildImage(side).sprite = set;
    }

    internal void SetColor(Color imgColor, Color linesColor, float mul_opacity = 0.8f)
    {
        // Capped at 0.8; lower values pass through.
        if (mul_opacity > 0.8f)
            mul_opacity = 0.8f;
        // Cached before the near fade, so reapplying them from LateUpdate does not compound the
        // fade.
        lastSetImgColor = imgColor;
        lastSetLinesColor = linesColor;
        lastSetMulOpacity = mul_opacity;
        // The fade applies only under 30 units and only when a curve with keys is set; for
        // example, a curve value of 0.5 turns 0.8 into 0.4.
        if (dist2target < opacityNearDist && opactiy_near != null && opactiy_near.length > 0)
            mul_opacity *= opactiy_near.Evaluate(dist2target);
        imgColor.a *= mul_opacity;
        linesColor.a *= mul_opacity;

        // The line colour goes on every arrow's own Image and on each corner's child; the icon
        // colour goes on the centre and on each side's child.
        foreach (GameObject line in new[] { left, rigth, up, down, left_up, left_down, right_up, right_down })
            line.GetComponent<Image>().color = linesColor;
        foreach (GameObject corner in new[] { left_up, left_down, right_up, right_down })
            ChildImage(corner).color = linesColor;

        center.GetComponent<Image>().color = imgColor;
        foreach (GameObject side in new[] { left, rigth, up, down })
            ChildImage(side).color = imgColor;
    }
}
