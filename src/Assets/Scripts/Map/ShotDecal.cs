/*
 * Unity component whose enable and disable callbacks are both empty.
 */
using UnityEngine;

public class ShotDecal : MonoBehaviour
{
    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }
}
