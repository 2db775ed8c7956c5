/*
 * Keeps a static list of enabled instances, and stores the largest MinDist among them in
 * ActualMaxMinDist. The value is recomputed on every enable, disable and destroy.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Запрещает коллайдеру отключаться за пределами указанного расстояния
/// </summary>
public class GroundDistPhysicsOverride : MonoBehaviour
{
    public static int ActualMaxMinDist;
    public static List<GroundDistPhysicsOverride> Instances = new List<GroundDistPhysicsOverride>();
    /// <summary>
    /// Guards against adding or removing twice, since OnDestroy calls OnDisable after Unity has
    /// already called it.
    /// </summary>
    bool wasEnabled;
    public int MinDist;

    void OnEnable()
    {
        if (wasEnabled) return;
        wasEnabled = true;
        Instances.Add(this);
        UpMinDist();
    }

    private void OnDisable()
    {
        if (!wasEnabled) return;
        wasEnabled = false;
        Instances.Remove(this);
        UpMinDist();
    }

    private void OnDestroy()
    {
        OnDisable();
    }

    /// <summary>
    /// Starts from zero, so an empty list or only non-positive MinDist values give 0; for example,
    /// MinDist values of 30 and 80 give 80.
    /// </summary>
    void UpMinDist()
    {
        ActualMaxMinDist = 0;
        for (int i = 0; i < Instances.Count; i++)
        {
            var instance = Instances[i];
            if (instance.MinDist > ActualMaxMinDist) ActualMaxMinDist = instance.MinDist;
        }
    }
}
