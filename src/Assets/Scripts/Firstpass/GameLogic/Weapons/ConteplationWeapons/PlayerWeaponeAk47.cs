/*
 * Configures the AK-47 as a magazine weapon with the "Ak47" up animation, a 32-round magazine, 160
 * total bullets and its own spread and bullet values, taking its model from PlayerGlobalData.
 */
using UnityEngine;

public class PlayerWeaponeAk47 : PlayerWeaponeBase
{

    PlayerWeaponeAk47()
    {
        type = Type.Player_Ak47;
        Anim_Up = "Ak47";
        repeatShotTime = 120f;
        needMoveHandsDown = false;
        randomRangeValue = 1.5f;
        bulletMass = 8;
        bulletStartSpeed = 715f;
    }
    internal override int maxMagazineCapacity()
    {
        return 32;
    }

    internal override int maxTotalBulletsCount()
    {
        return 160;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.Ak47;
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();



        // After the base update, the model turns toward a point offset from the left hand in that
        // hand's own frame, so the barrel follows the supporting hand.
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
