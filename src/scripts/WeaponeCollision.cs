/*
 * Base hit volume for weapon shots. On enable it looks up a Control in its parents if none was
 * assigned; the lookup is repeated on a later enable only when control is still unset. ProcessShot
 * is a virtual hook that reports no hit here.
 */
using UnityEngine;

public class WeaponeCollision : MonoBehaviour
{
    public Control control;
    protected Transform tr;
    bool wasEnabled;
    /// <summary>
    /// Subclasses must call this from their own Awake, otherwise tr stays null.
    /// </summary>
    protected void AwakeBase()
    {
        tr = transform;
    }

    private void OnEnable()
    {
        if (!wasEnabled)
        {
            wasEnabled = true;
            if (!control)
            {
                control = GetComponentInParent<Control>();
            }
        }
    }
    private void OnDisable()
    {
        if (wasEnabled)
        {
            wasEnabled = false;
        }
    }

    private void OnDestroy()
    {
        OnDisable();
    }
    public virtual bool ProcessShot(ref Ray ray, ref float curDist, ref hPhysics.RayShotResult shot)
    {
        return false;
    }
}
