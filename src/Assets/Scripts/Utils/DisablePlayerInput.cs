/*
 * Keeps the static CountCreated equal to the number of currently enabled instances.
 */
using UnityEngine;

public class DisablePlayerInput : MonoBehaviour
{
    public static int CountCreated;

    /// <summary>
    /// isAdded counts each instance at most once, so OnDestroy running after OnDisable does not
    /// decrement twice.
    /// </summary>
    bool isAdded;
    void OnEnable()
    {
        if (!isAdded)
        {
            isAdded = true;
            CountCreated++;
        }
    }

    void OnDisable()
    {
        if (isAdded)
        {
            isAdded = false;
            CountCreated--;
        }
    }

    void OnDestroy()
    {
        OnDisable();
    }
}
