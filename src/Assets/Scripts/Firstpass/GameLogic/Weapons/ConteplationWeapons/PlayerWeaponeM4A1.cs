/*
 * Rifle settings on PlayerWeaponeBase. The constructor sets type, animation, fire rate, spread and
 * bullet values, and the total of 150 bullets is five 30-round magazines.
 */
using UnityEngine;

public class PlayerWeaponeM4A1 : PlayerWeaponeBase
{

    PlayerWeaponeM4A1()
    {
        type = Type.Player_M4A1;
        Anim_Up = "Ak47";
        needMoveHandsDown = false;
        repeatShotTime = 100f;
        randomRangeValue = 1.4f;
        bulletMass = 7;
        bulletStartSpeed = 880;
    }
    internal override int maxMagazineCapacity()
    {
        return 30;
    }

    internal override int maxTotalBulletsCount()
    {
        return 150;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.M4A1;
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();

        // After base.LateUpdate, and only while the model exists, the model is turned to face a
        // point placed by the left hand's position plus its rotated look-at offset.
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
