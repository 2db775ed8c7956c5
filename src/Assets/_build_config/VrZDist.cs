/*
 * MonoBehaviour that holds one public float value; its static UpdateAllZ has an empty body.
 */
using UnityEngine;

public class VrZDist : MonoBehaviour
{
    public float value;

    public static void UpdateAllZ()
    {
    }
}
