/*
 * Switches emission of every child particle system on within distUse of the camera and off beyond
 * it; particles already emitted keep living.
 */
using UnityEngine;

public class DistanceViewParticles :DistanceView {
    bool isEnabled = true;


    ParticleSystem[] partiles;
    protected override void Awake() {
        base.Awake();
        partiles = GetComponentsInChildren<ParticleSystem>();
    }

    override protected void mUpdate() {
        var pos = _tr.position;
        float d = canEnabled ? hCamera.GetMinDist(ref pos) : 999999;
        SetEnable(d <= distUse);
    }

    /// <summary>
    /// Does nothing unless the state changes, so emission is written only on transitions; systems
    /// destroyed since Awake are skipped.
    /// </summary>
    void SetEnable(bool p0) {
        if (isEnabled == p0) return;
        isEnabled = p0;
        foreach (var s in partiles) {
            if (s) {
                var em = s.emission;
                em.enabled = isEnabled;
            }
        }
    }
}
