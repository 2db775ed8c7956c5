/*
 * Mirrors this object's activation onto target according to the flags, and can put target back to
 * the state it had before this object was enabled.
 */
using UnityEngine;

public class EnableEnable : MonoBehaviour
{
    public GameObject target;
    public bool enableTargetWhenEnable;
    public bool disableTargetWhenDisable;
    public bool whenDisableRestoreStateAsEnable;
    
    bool stateWhenEnable;
    void OnEnable()
    {
        stateWhenEnable = target.activeSelf;
        if (enableTargetWhenEnable)
        {
            target.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (disableTargetWhenDisable)
        {
            target.SetActive(false);
        }

        // Runs after the disable step, so with both flags set the restored state wins: a target
        // that was inactive before enable ends inactive, and one that was active ends active.
        if (whenDisableRestoreStateAsEnable)
            target.SetActive(stateWhenEnable);
    }
}
