/*
 * Inverts this object's activation onto target: enabling this can deactivate target, and disabling
 * it can activate target, each only when its flag is set. target must be assigned whenever either
 * flag is on.
 */
using UnityEngine;

public class EnableDisable : MonoBehaviour
{
    public GameObject target;
    public bool disableTargetWhenEnable;
    public bool enableTargetWhenDisable;

    void OnEnable()
    {
        if (disableTargetWhenEnable)
        {
            target.SetActive(false);
        }
    }

    void OnDisable()
    {
        if (enableTargetWhenDisable)
        {
            target.SetActive(true);
        }
    }
}
