/*
 * Fades a LensFlare by camera distance: off beyond distUse, full original brightness inside
 * distMin, and a linear fade in between.
 */
using UnityEngine;

public class DistanceViewFlare : DistanceView {
    LensFlare flare;
    float brightness;
    protected override void Awake() {
        base.Awake();
        flare = GetComponent<LensFlare>();
        // Original brightness, the maximum that the fade scales from.
        brightness = flare.brightness;
    }

    override protected void mUpdate() {
        var pos = _tr.position;
        // When canEnabled is false, the large distance forces the off branch.
        float d = canEnabled ? hCamera.GetMinDist(ref pos) : 999999;
        if (d > distUse) {
            if (flare.enabled) {
                flare.enabled = false;
                return;
            }
        } else {

            if (d < distMin) {
                if (!flare.enabled)
                    flare.enabled = true;
                flare.brightness = brightness;
                return;
            } else {
                if (!flare.enabled)
                    flare.enabled = true;
                // Example: distMin 22.5 and distMinMax 7.5 with d of 26.25 give 1 - 3.75/7.5 =
                // 0.5, half brightness; at d equal to distUse the factor reaches 0.
                float slfa = 1 - (d - distMin) / distMinMax;
                flare.brightness = brightness * slfa;
                return;
            }
        }
    }
}
