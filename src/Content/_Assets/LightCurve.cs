using UnityEngine;

/// <summary>
/// Light of an effect: its intensity follows the curve over the duration, from the start each time Play is called (pooled effects in CachParticles/CachSounds).
/// </summary>
public class LightCurve : MonoBehaviour {
    public AnimationCurve curve = AnimationCurve.Linear(0, 1, 1, 0);
    public float duration = 1;
    public float intensityMul = 1;

    private Light lightSource;
    private float startTime;

    private void Awake() {
        lightSource = GetComponent<Light>();
    }

    private void OnEnable() {
        Play();
    }

    internal void Play() {
        startTime = Time.time;
        enabled = true;
        Update();
    }

    private void Update() {
        if (!lightSource) return;
        float t = duration > 0 ? (Time.time - startTime) / duration : 1;
        lightSource.intensity = curve.Evaluate(t) * intensityMul;
        if (t >= 1) enabled = false;
    }
}
