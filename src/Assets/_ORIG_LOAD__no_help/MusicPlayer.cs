/*
 * Plays random clips from musicsList on the attached AudioSource while the shared static flag
 * isNeedMusic is set, and fades the music out once the flag clears. CheckNeedMusic refreshes the
 * flag (RaceTime calls it on start and on destroy), and Update polls it every frame.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : MonoBehaviour
{
    public AudioClip[] musicsList;

    int curIndex;

    AudioSource mAudio;

    void Awake()
    {
        mAudio = GetComponent<AudioSource>();
        CheckNeedMusic();
    }

    static bool isNeedMusic;
    internal static void CheckNeedMusic()
    {
        // True while MissionBase.me refers to a live object.
        isNeedMusic = MissionBase.me || MissionBase.me;
    }

    void Update()
    {
        if (isNeedMusic)
        {
            if (!mAudio.isPlaying) Play();

            if (mAudio.clip != null)
            {
                // Fade window in seconds of clip time: 1.5 s into a clip the volume is 0.5, and
                // likewise 1.5 s before its end.
                float framesToShowHide = 3;
                if (mAudio.time < framesToShowHide)
                {
                    mAudio.volume = mAudio.time / framesToShowHide;
                    return;
                }

                float timeLeft = mAudio.clip.length - mAudio.time;
                if (timeLeft < framesToShowHide)
                {
                    mAudio.volume = timeLeft / framesToShowHide;
                    return;
                }

                mAudio.volume = 1f;
                return;
            }
        }
        else if (!isNeedMusic && mAudio.isPlaying)
        {
            // Drops by 0.005 per frame, so from full volume the music stops after 200 frames.
            mAudio.volume -= 0.005f;
            if (mAudio.volume <= 0)
            {
                mAudio.volume = 0;
                mAudio.Stop();
            }
        }
    }

    void Play()
    {
        int randomIndex = 0;

        // Redraws until it lands on a non-null clip that differs from the last one; the difference
        // is demanded only when more than one clip exists.
        do randomIndex = UnityEngine.Random.Range(0, musicsList.Length);
        while ((randomIndex == curIndex && musicsList.Length > 1) || musicsList[randomIndex] == null);

        curIndex = randomIndex;

        mAudio.Stop();

        mAudio.clip = musicsList[curIndex];
        mAudio.Play();
        mAudio.time = 0;
    }
}
