/*
 * Sets up the magnetic bomb on the grenade base as a right-hand-only weapon, with a 500 repeat
 * time and a total count of 999999999.
 */
using UnityEngine;

public class PlayerWeaponeBomb : PlayerWeaponeGranatBase
{

    PlayerWeaponeBomb()
    {
        type = Type.Player_BombMagnet;
        Anim_Up = "Bomb";

        handsType = HandsUseType.OnlyRight;

        repeatShotTime = 500f;
    }
    internal override int maxTotalBulletsCount()
    {
        return 999999999;
    }
    protected override GameObject GetCahcheFrom()
    {
        return PlayerGlobalData.me.weapones.Bomb;
    }
}
