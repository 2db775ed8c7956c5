/*
 * Each FixedUpdate, while Cam uses it, builds curSlot, the player's camera slot. It picks
 * weaponeSlot when the selected weapon needs a camera offset and baseSlot otherwise, then shifts
 * position and rotation by how far the last pitch is toward its clamp limits. When that choice
 * flips, it eases from the old slot to the new one.
 */
using UnityEngine;

public class CamPlayerLimits : MonoBehaviour
{
    Cam cam;

    [System.Serializable]
    public class Slot
    {
        public Vector3 pos;
        public Vector3 posOffsetWhenPitchMax;
        public Vector3 posOffsetWhenPitchMin;
        public Vector3 camRot;
        public Vector3 camRotWhenMin;
        public Vector3 rootOffset;
        public Vector3 rotPitch;
        public float fovy;

        public Vector2 clamp_pitch = new Vector2(-38, 38);

        /// <summary>
        /// pitchMaxAlpha and pitchMinAlpha, each in 0..1, weight the pitch-max and pitch-min
        /// position offsets; camRotWhenMin follows only the minimum.
        /// </summary>
        internal void ToSlot(Cam.Slot to, float pitchMaxAlpha, float pitchMinAlpha)
        {
            to.rootOffset = rootOffset;
            to.rot = Quaternion.Euler(camRot + camRotWhenMin * pitchMinAlpha);
            to.rotPitch = Quaternion.Euler(rotPitch);
            to.fovy = fovy;

            to.pos = pos + posOffsetWhenPitchMax * pitchMaxAlpha + posOffsetWhenPitchMin * pitchMinAlpha;
            to.clamp_pitch = clamp_pitch;
        }
    }

    public Cam.Slot curSlot = new Cam.Slot();
    public Slot baseSlot, weaponeSlot;
    Cam.Slot fromSlot = new Cam.Slot(), toSlot = new Cam.Slot();
    bool isOffsetUsed;
    float setOffsetTime;

    private void Awake()
    {
        cam = GetComponent<Cam>();
    }

    internal void Init()
    {
        enabled = true;
        cam.slots.Add(curSlot);
        FixedUpdate();
    }

    private void FixedUpdate()
    {
        if (cam.cur_slot != curSlot)
            return;

        PlayerControl plControl = PlayerControl.curPlyaer;
        bool isUseOffset = plControl && plControl.selectWeapone && plControl.selectWeapone.isNeedCamOffset();
        if( isOffsetUsed != isUseOffset)
        {
            isOffsetUsed = isUseOffset;
            setOffsetTime = nTime.GameThisFrame;
            fromSlot.CopyFrom(curSlot);
        }
        Slot s = (isUseOffset) ? weaponeSlot : baseSlot;

        // E.g. clamp (-38, 38) with pitch 19 gives a max alpha of 0.5 and a min alpha of 0; pitch
        // -19 gives 0 and 0.5.
        float pitchMaxAlpha = Mathf.Clamp01(cam.last_pitch / s.clamp_pitch.y);
        float pitchMinAlpha = Mathf.Clamp01(cam.last_pitch / s.clamp_pitch.x);

        s.ToSlot(toSlot, pitchMaxAlpha, pitchMinAlpha);

        // A change of slot blends over 400 game-time units toward the weapon slot and 1000 units
        // back; setOffsetTime -1 means no blend is running.
        if (setOffsetTime >= 0)
        {
            float mult = (isOffsetUsed) ? 400 : 1000;
            float to = Mathf.Clamp01((nTime.GameThisFrame - setOffsetTime) / mult);

            curSlot.LerpFromAB(fromSlot, toSlot, to);

            if (to >= 1)
                setOffsetTime = -1;
        }
        else
            curSlot.CopyFrom(toSlot);

        cam.setSlot(cam.slots.IndexOf(curSlot));
    }
}
