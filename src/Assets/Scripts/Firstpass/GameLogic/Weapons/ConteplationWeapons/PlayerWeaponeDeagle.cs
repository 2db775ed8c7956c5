/*
 * Configures the Deagle as a right-hand pistol with a 12-round magazine, and its total is five
 * magazines, 12 * 5 = 60. It has no LateUpdate override, so its model is not re-aimed at the left
 * hand.
 */
using UnityEngine;

public class PlayerWeaponeDeagle : PlayerWeaponeBase
{

    PlayerWeaponeDeagle()
    {
        type = Type.Player_Deagle;
        Anim_Up = "Gun";
        handsType = HandsUseType.OnlyRight;
        repeatShotTime = 100f;
        bulletMass = 8;
        randomRangeValue = 1.7f;
        bulletStartSpeed = 600;
    }
    internal override int maxMagazineCapacity()
    {
        return 12;
    }

    internal override int maxTotalBulletsCount()
    {
        return maxMagazineCapacity() * 5;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.Deagle;
    }

    internal override bool isUseMagazine()
    {
        return true;
    }
     
}
