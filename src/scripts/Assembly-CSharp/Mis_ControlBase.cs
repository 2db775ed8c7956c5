/*
 * Holds the pooled TrafficItem that derived mission scripts spawn and forwards SetLive and Kill to
 * its control; both need item to be set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Mis_ControlBase : MonoBehaviour
{
    internal TrafficItem item;

    private Transform tr;

    public void SetLive(float lives)
    {
        item.control.SetLive(lives);
    }

    public void Kill()
    {
        item.control.SetLive(0);
    }
}
