/*
 * A right-hand handgun on PlayerWeaponeBase using the Gun animation. Its total follows the
 * magazine size, 12 × 5 = 60, and, unlike the rifles, no LateUpdate turns its model toward the
 * left hand.
 */
using UnityEngine;

public class PlayerWeaponeUsp : PlayerWeaponeBase
{

    PlayerWeaponeUsp()
    {
        type = Type.Player_Usp;
        Anim_Up = "Gun";
        handsType = HandsUseType.OnlyRight;
        repeatShotTime = 130f;
        randomRangeValue = 1.6f;
        bulletMass = 6;
        bulletStartSpeed = 450;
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
        return PlayerGlobalData.me.weapones.Usp;
    }

    internal override bool isUseMagazine()
    {
        return true;
    }
}
