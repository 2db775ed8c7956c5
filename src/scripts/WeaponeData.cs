/*
 * Singleton holding weapon tables and recoil state. WasShot adds random recoil, scaled by (power /
 * 18)^0.7, to camera roll, spread and a yaw/pitch inertia. FixedUpdate decays these by their
 * multipliers each step and turns the camera, plus the touch press reference, by the inertia while
 * its magnitude exceeds 0.1. OnEnable sets me and builds the type-to-human-damage map that
 * GetHumanDamage reads, so that lookup needs an enabled instance.
 */
using UnityEngine;
using System.Collections.Generic;
public class WeaponeData : MonoBehaviour
{
    public static WeaponeData me;
    public WeaponeInfo[] infos;
    public Vector2 turn_when_shot_yaw;
    public Vector2 turn_when_shot_pitch;
    public Vector2 curInertial;
    public float mul_to_zero;
    float lastTimeShot;
    public float curSprey;
    public float mulSprey;
    public float addSpreyEveryShot;
    public Vector2 turn_cam_when_shot_roll;
    public float turn_roll = 0;
    public float turn_mul = 0.01f;
    public float turn_mul_touchs = 2f;
    public float turn_roll_cam_mul = 0.01f;
    void FixedUpdate()
    {
        // With the default turn_roll_cam_mul of 0.01, the target roll almost vanishes each step,
        // while the camera roll below follows it 20% of the way per step.
        turn_roll *= turn_roll_cam_mul;
        curInertial *= mul_to_zero;
        curSprey *= mulSprey;
        mEditorUtility.SetDirty(this);
        if (curInertial.magnitude > 0.1f)
        {
            if (Touchs.me)
            {
                Touchs.me._camYawWhenPress += curInertial.x * turn_mul * turn_mul_touchs;
                Touchs.me._camPitchWhenPress += curInertial.y * turn_mul * turn_mul_touchs;
            }
            Cam.me.turn(curInertial.x * turn_mul, curInertial.y * turn_mul, false);
        }

        Cam.me.turnRoll = Mathf.Lerp(Cam.me.turnRoll, turn_roll, 0.2f);
    }

    public void WasShot(float weaponeHitPower)
    {
        // Power 18 gives k = 1, and power 36 gives 2^0.7, about 1.62, so recoil grows more slowly
        // than power.
        var k = weaponeHitPower / 18f;
        k = Mathf.Pow(k, 0.7f);
        turn_roll += mRandom.Range(turn_cam_when_shot_roll.x, turn_cam_when_shot_roll.y) * k * 0.03f;

        curSprey += addSpreyEveryShot * k;
        curInertial.x += mRandom.Range(turn_when_shot_yaw.x, turn_when_shot_yaw.y) * k;
        curInertial.y += mRandom.Range(turn_when_shot_pitch.x, turn_when_shot_pitch.y) * k;
    }
    Dictionary<Weapone.Type, float> damageByType = new Dictionary<Weapone.Type, float>();
    private void OnEnable()
    {
        me = this;
        foreach (var info in infos)
        {
            // When several infos share a type, the last one wins.
            damageByType[info.type] = info.humanDamage;
        }
    }

    public static float GetHumanDamage(Weapone.Type weaponeType)
    {
        float result = 0f;
        if (me.damageByType.TryGetValue(weaponeType, out result))
        {
            return result;
        }
        // An unknown type logs an error once and is then cached as 0, so later calls return 0
        // silently.
        Debug.LogError("GetHumanDamage unknow type: " + weaponeType, me.gameObject);
        me.damageByType.Add(weaponeType, 0f);
        return 0f;
    }

}
