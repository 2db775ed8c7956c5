/*
 * Holds five public per-wheel tuning numbers exposed on a component.
 */
using UnityEngine;

public class ParamWheel : MonoBehaviour
{
    public float susp_cm = 14f;

    public float stiffness = 0.115f;

    public float damper = 0.13f;

    public float stabilizer = 0.35f;

    public float friction = 1.8f;
}
