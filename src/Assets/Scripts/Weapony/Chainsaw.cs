/*
 * Chainsaw weapon that plays its sounds while selected and keeps the player rotated while fire is
 * held. Its fire is rate-limited and sets an animation flag and plays particles at the fire point.
 */
using System;
using UnityEngine;

public class Chainsaw : PlayerWeaponeBase
{
    public AudioSource enableSound;
    public AudioSource workSound;

    /// <summary>
    /// Sets base-class fields: no arm alignment and no cached object.
    /// </summary>
    private Chainsaw()
    {
        Anim_Up = "Chainsaw";
        alignLArm = false;
        alignRArm = false;

        repeatShotTime = 80;
        isNeedCreateCachObj = false;
    }

    internal override void YouSelect(Boolean setSelect)
    {
        base.YouSelect(setSelect);
        if (setSelect) {
            enableSound.Play();
            workSound.Play();
        } else {
            enableSound.Stop();
            workSound.Stop();
        }
    }

    internal override Boolean ForceRotatePlayer()
    {
        return firePressed;
    }

    internal override void Fire()
    {
        // Fires only when more than repeatShotTime, 80 as set in the constructor, has passed on
        // nTime.GameThisFrame since last_time_shot.
        if ((nTime.GameThisFrame - last_time_shot > repeatShotTime))
        {
            last_time_shot = nTime.GameThisFrame;
            player.animator.SetBool(Anim_Shot, true);
            wasShot = true;

            if (weaponeInfo && weaponeInfo.firePoint)
            {
                var go = weaponeInfo.GetPartiles();
                if (go)
                    CachParticles.me.PlayAll(weaponeInfo.firePoint, go);
            }
        }
    }
}
