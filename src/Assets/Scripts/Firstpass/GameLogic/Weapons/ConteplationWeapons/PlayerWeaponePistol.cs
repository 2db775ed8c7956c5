/*
 * A handgun on PlayerWeaponeBase held in the right hand only. Its total follows the magazine size,
 * 15 × 5 = 75, so changing maxMagazineCapacity changes the total too.
 */
using UnityEngine;

public class PlayerWeaponePistol : PlayerWeaponeBase
{

    PlayerWeaponePistol()
    {
        type = Type.Player_Pistol;
        Anim_Up = "Gun";
        handsType = HandsUseType.OnlyRight;
        repeatShotTime = 150f;
        randomRangeValue = 1.7f;
        bulletMass = 6;
        bulletStartSpeed = 400;
    }
    internal override int maxMagazineCapacity()
    {
        return 15;
    }

    internal override int maxTotalBulletsCount()
    {
        return maxMagazineCapacity() * 5;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.Gun;
    }

    internal override bool isUseMagazine()
    {
        return true;
    }
}
