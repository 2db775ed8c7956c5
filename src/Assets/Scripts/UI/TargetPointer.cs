/*
 * Marks a world position for an on-screen pointer. Start creates a TargetPointerData under the
 * game UI, links it back to this component and applies the colours and optional sprite. The
 * pointer's visibility and lifetime then follow this component's enable, disable and destroy.
 */
using UnityEngine;

public class TargetPointer : MonoBehaviour
{
    public Transform customTarget;
    public Sprite custom_sprite;
    public float mul_color_opacity;
    public Vector3 iconLocalOffset;
    public Color imgColor = Color.white;
    public Color linesColor = Color.gray;
    TargetPointerData data;

    internal Vector3 targetPos
    {
        get
        {
            Transform tr = customTarget ? customTarget : transform;
            // The offset is in the target's local axes, so it turns with the target.
            return tr.position + tr.rotation * iconLocalOffset;
        }
    }

    void Start()
    {
        // In the editor, a missing game UI or image skips creating the pointer; outside the editor
        // it carries on.
        if (!GameUI.me || !GameUI.me.img)
            if (Application.isEditor)
                return;
        data = Instantiate(Nuligine.me.ui.targetPointerData, GameUI.me.rectUI);
        data.target = this;
        // Zero or negative opacity falls back to 0.8.
        data.SetColor(imgColor, linesColor, mul_color_opacity > 0 ? mul_color_opacity : 0.8f);
        if (custom_sprite)
            data.SetSprite(custom_sprite);
    }

    void OnEnable()
    {
        if (data)
            data.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        if (data)
            data.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (data)
            Destroy(data.gameObject);
    }
}
