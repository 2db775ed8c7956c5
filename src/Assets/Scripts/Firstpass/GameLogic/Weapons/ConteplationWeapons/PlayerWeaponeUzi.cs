/*
 * A right-hand automatic on PlayerWeaponeBase with the shortest repeat time of these guns. Its
 * totals are fixed numbers rather than derived from maxMagazineCapacity, and 128 is four 32-round
 * magazines.
 */
using UnityEngine;

public class PlayerWeaponeUzi : PlayerWeaponeBase
{

    PlayerWeaponeUzi()
    {
        type = Type.Player_Uzi;
        Anim_Up = "Uzi";
        handsType = HandsUseType.OnlyRight;
        repeatShotTime = 80f;
        randomRangeValue = 1.8f;
        bulletMass = 5;
        bulletStartSpeed = 400;
    }
    internal override int maxMagazineCapacity()
    {
        return 32;
    }

    internal override int maxTotalBulletsCount()
    {
        return 128;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.Uzi;
    }

    internal override bool isUseMagazine()
    {
        return true;
    }
}
