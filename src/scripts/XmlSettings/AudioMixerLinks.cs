/*
 * Turns 0–100 volume sliders into levels on the mixer parameters named after each group, scaling
 * music by musicMulVolume. Every group is muted while an ad shows, and all except master and menu
 * music are muted while MenuEsc exists.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerLinks : MonoBehaviour
{
    public AudioMixerGroup master;
    public AudioMixerGroup effects;
    public AudioMixerGroup music;
    public AudioMixerGroup carEngine;
    public AudioMixerGroup menuMusic;

    public float musicMulVolume = 0.6f;

    public void UpVolume(bool enableIt, float setTotal, float setEffects, float setMusic, float setCarEngine, float setMenuMusic)
    {
        AudioMixer mixer = master.audioMixer;
        mixer.SetFloat(master.name, Db(enableIt && !Ads.nowVisible ? setTotal / 100f : 0));

        mixer.SetFloat(effects.name, Db(!MenuEsc.me && !Ads.nowVisible ? setEffects / 100f : 0));

        mixer.SetFloat(music.name, Db(!MenuEsc.me && !Ads.nowVisible ? setMusic / 100f * musicMulVolume : 0));
        mixer.SetFloat(carEngine.name, Db(!MenuEsc.me && !Ads.nowVisible ? setCarEngine / 100f : 0));

        mixer.SetFloat(menuMusic.name, Db(!Ads.nowVisible ? setMenuMusic / 100f : 0));
    }

    /// <summary>
    /// Computes -80 × (1 - v^0.2): 1 gives 0 dB, 0 gives -80 dB, and 0.5 gives about -10.4 dB.
    /// </summary>
    float Db(float v)
    {
        return (1 - Mathf.Pow(v, 0.2f)) * -80;
    }
}
