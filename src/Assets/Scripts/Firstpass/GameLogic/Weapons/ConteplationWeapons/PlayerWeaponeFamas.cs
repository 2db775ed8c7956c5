/*
 * Configures the Famas as a magazine rifle on the "Ak47" up animation, with a 25-round magazine,
 * 90 total bullets and a 100 repeat time.
 */
using UnityEngine;

public class PlayerWeaponeFamas : PlayerWeaponeBase
{

    PlayerWeaponeFamas()
    {
        type = Type.Player_Famas;
        Anim_Up = "Ak47";
        repeatShotTime = 100f;
        needMoveHandsDown = false;
        randomRangeValue = 1.5f;
        bulletMass = 7;
        bulletStartSpeed = 600;
    }
    internal override int maxMagazineCapacity()
    {
        return 25;
    }

    internal override int maxTotalBulletsCount()
    {
        return 90;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.Famas;
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();



        // After the base update, the model looks at a point offset from the left hand in that
        // hand's frame, keeping the rifle lined up with the supporting hand.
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
