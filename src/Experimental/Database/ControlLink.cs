/*
 * Points a collider's object back to its Control and forwards impacts.
 */
using UnityEngine;

public class ControlLink : ImpactHandler
{
    public Control control;

    internal override void Impact(ref Data data)
    {
        control.ImpactCallBack(ref data);
    }
}
