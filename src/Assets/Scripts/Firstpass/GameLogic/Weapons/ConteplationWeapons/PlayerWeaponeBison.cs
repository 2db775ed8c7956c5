/*
 * Configures the Bison on the "Ak47" up animation, with a 64-round magazine, 120 total bullets,
 * lighter and slower bullets and slightly wider spread than the AK-47.
 */
using UnityEngine;

public class PlayerWeaponeBison : PlayerWeaponeBase
{

    PlayerWeaponeBison()
    {
        type = Type.Player_Bison;
        Anim_Up = "Ak47";
        repeatShotTime = 120f;
        needMoveHandsDown = false;
        randomRangeValue = 1.6f;
        bulletMass = 5;
        bulletStartSpeed = 600;
    }
    internal override int maxMagazineCapacity()
    {
        return 64;
    }

    internal override int maxTotalBulletsCount()
    {
        return 120;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.Bison;
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();



        // After the base update, the model is aimed at the left hand plus an offset rotated into
        // that hand's frame.
        if (cachItem != null)
        {


            Vector3 bo = player.anims.lHand.position + player.anims.lHand.rotation * weaponeInfo.GetLookAtOffset(player);

            cachItem.obj.transform.LookAt(bo);
        }
    }

    internal override bool isUseMagazine()
    {
        return true;
    }
     
}
