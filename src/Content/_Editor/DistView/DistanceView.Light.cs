/*
 * Fades a Light by camera distance the same way as the flare variant, and keeps it off entirely
 * unless deferred rendering is in use. It also runs in edit mode, where it never disables itself.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Light))]
public class DistanceViewLight : DistanceView {

    Light useLight;
    float intensity;
    bool hasLight;
    void Start() {
        useLight = GetComponent<Light>();


        // Without a Light the component switches itself off in play mode; hasLight then makes
        // mUpdate return early in edit mode.
        if (useLight)
            intensity = useLight.intensity;
        else
            if (Application.isPlaying)
            enabled = false;
        hasLight = useLight;
    }
    /// <summary>
    /// Leaves the light switched on when this component goes away, so a distance fade does not keep
    /// it off.
    /// </summary>
    void OnDestroy() {
        if (useLight)
            useLight.enabled = true;
    }
    override protected void mUpdate() {
        if (!hasLight)
            return;
        // Outside deferred rendering the light is turned off and, in play mode, this component
        // disables itself; ActualRenderPathChange turns it back on when deferred rendering becomes
        // active.
        if (!Settings.isActualDefferedRendering) {
            if (useLight.enabled) useLight.enabled = false;
            if (Application.isPlaying) enabled = false;
            return;
        }
        var pos = _tr.position;
        float d = canEnabled ? hCamera.GetMinDist(ref pos) : 999999;
        if (d > distUse) {
            if (useLight.enabled) {
                useLight.enabled = false;
                return;
            }
        } else {
            if (d < distMin) {
                if (!useLight.enabled)
                    useLight.enabled = true;
                useLight.intensity = intensity;
                return;
            } else {
                if (!useLight.enabled)
                    useLight.enabled = true;
                // Linear scale from 1 at distMin to 0 at distUse, applied to the intensity read at
                // Start.
                float k = (1 - (d - distMin) / distMinMax);
                useLight.intensity = intensity * k;
                return;
            }
        }

    }

}
