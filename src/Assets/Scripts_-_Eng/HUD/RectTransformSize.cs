/*
 * Scales a RectTransform uniformly so that a design of size target fits inside the GameUI rect.
 * Each enabled instance is kept in a static list, so UpdateInstances can rescale all of them at
 * once. OnEnable registers the instance and recalculates, but mUpdate does nothing until Start has
 * cached root, so the first real scale is applied at the end of Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class RectTransformSize : MonoBehaviour
{
    public Vector2 target = new Vector2(800, 600);
    public float mulScale = 1;

    RectTransform root;
    public float acpect_def;
    public float acpect_cur;
    static internal List<RectTransformSize> instances = new List<RectTransformSize>();
    public bool takeFromCanvasChild;
    public  bool dontFillParentCanvasFull;

    private bool isAdded;

    private void OnEnable()
    {
        // isAdded keeps the instance in the list only once, even if enabling repeats; OnDestroy
        // reuses OnDisable to take it out.
        if (!isAdded)
        {
            isAdded = true;
            instances.Add(this);
        }
        mUpdate();
    }
    private void OnDisable()
    {
        if (isAdded)
        {
            isAdded = false;
            instances.RemoveFast(this);
        }
    }
    private void OnDestroy()
    {
        OnDisable();
    }


    bool wasStart;
    void Start()
    {
        root = GetComponent<RectTransform>();
        var canvas = GetComponentInParent<Canvas>();
        // Unless either flag is set, the parent canvas transform is reset and stretched to fill
        // its parent.
        if (!takeFromCanvasChild && !dontFillParentCanvasFull)
        {
            canvas.transform.ResetLocal();
            canvas.GetComponent<RectTransform>().FillFull();
        }
        wasStart = true;
        mUpdate();
    }

    internal void mUpdate()
    {
        if (!wasStart)
            return;

        if (!GameUI.me)
            return;

        RectTransform c = GameUI.me.rectUI;
        float w = c.rect.width;
        float h = c.rect.height;

        float t_w = target.x;
        float t_h = target.y;
        acpect_def = t_w / t_h;
        acpect_cur = w / h;
        // acpect_cur is capped at the design aspect, so a 1600x900 rect against 800x600 goes from
        // 1.78 down to 1.33; the scale below does not use it.
        if (acpect_cur > acpect_def)
            acpect_cur = acpect_def;
        // The smaller ratio wins so both sides fit: 1600x900 against 800x600 gives min(1.5, 2) =
        // 1.5, then multiplied by mulScale.
        float scale = Mathf.Min(h / t_h, w / t_w) * mulScale;
        root.transform.localScale = new Vector3(scale, scale, scale);
    }

    internal void SetMulScale(float set)
    {
        // Changes smaller than 0.005 are ignored, so there is no rescale for them.
        if (Mathf.Abs(set - mulScale) < 0.005f)
            return;
        mulScale = set;
        mUpdate();
    }

    internal static void UpdateInstances()
    {
        foreach (var item in instances)
        {
            item.mUpdate();
        }
    }
}
