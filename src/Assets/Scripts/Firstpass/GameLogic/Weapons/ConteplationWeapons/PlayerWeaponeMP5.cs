/*
 * Submachine gun settings on PlayerWeaponeBase, sharing the Ak47 hands animation with the M4A1.
 * Its total of 120 bullets is four 30-round magazines.
 */
using UnityEngine;

public class PlayerWeaponeMP5 : PlayerWeaponeBase
{

    PlayerWeaponeMP5()
    {
        type = Type.Player_MP5;
        Anim_Up = "Ak47";
        needMoveHandsDown = false;
        repeatShotTime = 90f;
        randomRangeValue = 1.5f;
        bulletMass = 6;
        bulletStartSpeed = 400;
    }
    internal override int maxMagazineCapacity()
    {
        return 30;
    }

    internal override int maxTotalBulletsCount()
    {
        return 120;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.MP5;
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();

        // This runs after base.LateUpdate, so each frame the model, when present, ends pointed at
        // the left hand's offset point, the offset being rotated with that hand.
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
