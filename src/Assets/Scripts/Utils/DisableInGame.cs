/*
 * Deactivates its object in Awake, when it first becomes active, so it shows only while not
 * playing.
 */
using UnityEngine;

public class DisableInGame : MonoBehaviour
{
    void Awake()
    {
        this.gameObject.SetActive(false);
    }
}
