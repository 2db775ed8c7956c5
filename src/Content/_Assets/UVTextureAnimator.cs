/*
 * Plays a sprite sheet by setting the material's texture scale and offset. Enabling restarts it at
 * frame 0, and Update derives the frame from the time elapsed since then.
 */
using UnityEngine;

/// <summary>
/// Plays a sprite sheet of columns x rows frames on the renderer's material, at fps, once or looped (pooled effects in CachParticles/CachSounds).
/// </summary>
public class UVTextureAnimator : MonoBehaviour {
    public int columns = 4;
    public int rows = 4;
    public float fps = 30;
    public bool isLoop;

    private Material material;
    private float startTime;
    private bool playing;

    private void Awake() {
        var rend = GetComponent<Renderer>();
        // Renderer.material gives this renderer its own material copy, so the offsets do not
        // change other objects.
        if (rend) material = rend.material;
    }

    private void OnEnable() {
        RePlay();
    }

    internal bool isPlayed() {
        return playing;
    }

    internal void RePlay() {
        startTime = Time.time;
        playing = true;
        SetFrame(0);
    }

    private void Update() {
        if (!playing) return;
        int total = Mathf.Max(1, columns * rows);
        int frame = (int)((Time.time - startTime) * fps);
        if (frame >= total) {
            if (!isLoop) {
                playing = false;
                return;
            }
            // With fps 30 and a 4x4 sheet, 0.6 s gives frame 18, which wraps to frame 2.
            frame %= total;
        }
        SetFrame(frame);
    }

    private void SetFrame(int frame) {
        if (!material) return;
        int cols = Mathf.Max(1, columns), rws = Mathf.Max(1, rows);
        material.mainTextureScale = new Vector2(1f / cols, 1f / rws);
        // Rows count from the top of the texture. Frame 5 with 4 columns and 4 rows gives an
        // offset of (0.25, 0.5).
        material.mainTextureOffset = new Vector2((frame % cols) / (float)cols, 1f - (frame / cols + 1) / (float)rws);
    }
}
