/*
 * Moves this object to the body position of a Mis_ControlBase's item. The control comes from the
 * field, this object or a parent. The move happens once on enable, and every frame when
 * IsEveryFrame is set.
 */
using UnityEngine;

public class Mis_PositionToControl : MonoBehaviour
{
    public Mis_ControlBase Control;
    public bool IsEveryFrame;

    void OnEnable()
    {
        if (!Control)
        {
            Control = GetComponent<Mis_ControlBase>();
        }

        if (!Control)
        {
            Control = GetComponentInParent<Mis_ControlBase>();
        }

        // Nothing moves while the control has no item yet.
        if (Control && Control.item)
        {
            transform.position = Control.item.control.body_pos;
        }
    }

    void Update()
    {
        if (IsEveryFrame && Control && Control.item)
        {
            transform.position = Control.item.control.body_pos;
        }
    }
}
