/*
 * On its first Update, disables itself and applies setParentControl to this object's Control once.
 */
using UnityEngine;

public class SetParentControl : MonoBehaviour
{
    public Control setParentControl;

    void Update()
    {
        enabled = false;
        var c = GetComponent<Control>();
        c.SetParentControl(setParentControl);
    }
}
