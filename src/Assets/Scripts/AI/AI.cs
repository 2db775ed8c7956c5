/*
 * Switches a character between racing, car-traffic and human-traffic behaviour components that it
 * adds to and destroys on its own GameObject, with a police component kept alongside them. Each of
 * these three Init methods returns the existing component if there is one; otherwise it calls
 * DeInitAll first, so at most one of the three exists at a time. Shooting and life-change events
 * are passed to the AI_Core components collected in Start. Attack and panic requests are stored as
 * flags and used when human traffic is next created.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI : MonoBehaviour
{
    [SerializeField] internal float angry_level = 0.5f; //0 - no angry/ 1 - very angry

    internal InputControl input;
    AI_Trassa cur_trassa;
    AI_Race racing;
    AI_Car_Traffic _carTraffic;
    AI_Human_Traffic _humanTraffic;
    AI_Police _policeTraffic;
    bool _needToAttackUser;
    bool _needToBeCrazy;

    /// <summary>
    /// Gathered once in Start, so it lists the AI_Core components present at that moment. Entries
    /// destroyed later fail Unity's null check and are skipped by the loops below.
    /// </summary>
    AI_Core[] AiCores;
    Control _whoAttacked;
    Control _whoNeedAttack;
    public bool isPolice;

    private void Awake()
    {
        input = GetComponent<InputControl>();
    }

    private void Start()
    {
        AiCores = GetComponents<AI_Core>();
    }

    internal bool isCarTraffic()
    {
        return _carTraffic != null;
    }

    internal bool isAiRacing()
    {
        return racing != null;
    }

    internal bool isHumanTraffic()
    {
        return _humanTraffic != null;
    }

    internal AI_Race GetAiRacing()
    {
        return racing;
    }

    internal AI_Human_Traffic GetAiHumanTraffic()
    {
        return _humanTraffic;
    }

    internal AI_Car_Traffic InitAiCarTraffic()
    {
        if (_carTraffic != null) return _carTraffic;

        DeInitAll();
        _carTraffic = gameObject.AddComponent<AI_Car_Traffic>();

        // With police attached and at least one wanted star, the police component is switched off
        // traffic behaviour right after the car-traffic component is added.
        if (_policeTraffic && PoliceManager.me.Stars > 0)
        {
            _policeTraffic.SwitchTrafficBehavior(false, null);
        }

        return _carTraffic;
    }

    internal AI_Police InitAiPoliceTraffic(Weapone.Type startWeapon)
    {
        // Unlike the other Init methods this does not call DeInitAll, so police behaviour sits
        // alongside whatever traffic or racing component already exists.
        if (_policeTraffic != null) return _policeTraffic;

        _policeTraffic = gameObject.AddComponent<AI_Police>();
        _policeTraffic.GenerateWeapon(startWeapon);
        isPolice = true;

        return _policeTraffic;
    }

    internal AI_Police GetAIPolice()
    {
        return _policeTraffic;
    }

    internal AI_Human_Traffic InitAiHumanTraffic()
    {
        if (_humanTraffic != null) return _humanTraffic;

        DeInitAll();
        _humanTraffic = gameObject.AddComponent<AI_Human_Traffic>();

        // A police character under an active wanted level gets its new human-traffic component
        // disabled.
        if (_policeTraffic && PoliceManager.me.Stars > 0)
        {
            _humanTraffic.enabled = false;
        }

        _humanTraffic.ResetAll();

        // Set by NeedAttack; the stored attacker becomes the fight target as soon as the
        // pedestrian behaviour exists.
        if (_needToAttackUser)
        {
            _humanTraffic.StartFight(_whoNeedAttack);
        }

        // Set by NeedSpawnPanicHuman and cleared after one use, so a later re-init does not start
        // another panic.
        if (_needToBeCrazy)
        {
            _humanTraffic.StartPanic(_whoAttacked);
            _needToBeCrazy = false;
        }

        return _humanTraffic;
    }

    internal AI_Race InitAIRace()
    {
        if (racing == null)
        {
            DeInitAll();
            racing = gameObject.AddComponent<AI_Race>();
        }
        return racing;
    }

    internal bool HasBlocks()
    {
        // Car traffic is checked first, so its blocks would win if both traffic components
        // existed; GetBlocks follows the same order.
        if (_carTraffic != null)
        {
            return _carTraffic.blocks != null;
        }
        else
        if (_humanTraffic != null)
        {
            return _humanTraffic.blocks != null;
        }
        else
        {
            return false;
        }
    }

    internal AI_TrassaBlocks GetBlocks()
    {
        if (_carTraffic)
        {
            return _carTraffic.blocks;
        }
        else
        if (_humanTraffic)
        {
            return _humanTraffic.blocks;
        }
        else
        {
            return null;
        }
    }

    internal void NearShooting(Control whoShoot = null)
    {
        foreach (var c in AiCores)
        {
            if (c && c.enabled)
            {
                c.NearShooting(whoShoot);
            }
        }
    }

    internal List<Sector> GetSectorsWithBlocks(Vector3 pos, float radius)
    {
        // An empty result is turned into null, so callers only need a null check.
        var res = SectorsXZ.me.GetSectorsByPosAndRadius(pos, radius);
        if(res != null && res.Count > 0)
        {
            return res;
        }

        return null;
    }

    internal bool HasTrassa()
    {
        return racing != null && racing.trassa != null;
    }

    internal AI_Trassa GetTrassa()
    {
        AI_Trassa ret = null;

        if (racing != null)
        {
            ret = racing.trassa;
        }

        return ret;
    }

    /// <summary>
    /// Destroys racing and both traffic components but leaves the police component in place.
    /// </summary>
    internal void DeInitAll()
    {
        DeInitRacing();

        if (_carTraffic) Destroy(_carTraffic);
        if (_humanTraffic) Destroy(_humanTraffic);

        _carTraffic = null;
        _humanTraffic = null;
        
    }

    internal void DeInitRacing()
    {
        if (racing)
        {
            Destroy(racing);
        }

        racing = null;
    }

    /// <summary>
    /// Maps a segment on the XZ plane into world space at a fixed height of 5 so it shows above the
    /// ground in the Scene view.
    /// </summary>
    public static void DebugDrawLine(Vector2 p0, Vector2 p1, Color setColor)
    {
        float height = 5f;
        Debug.DrawLine(new Vector3(p0.x, height, p0.y), new Vector3(p1.x, height, p1.y), setColor);
    }

    internal void CurrentChanged(Control wasControl)
    {
        if (_humanTraffic)
        {
            _humanTraffic.CurrentChanged();

            // A police character on foot goes back to car traffic. InitAiCarTraffic destroys the
            // human-traffic component, and the new car-traffic component then also receives
            // CurrentChanged on the next line.
            if (isPolice)
            {
                InitAiCarTraffic();
            }
        }
        if (_carTraffic) _carTraffic.CurrentChanged();
        if (racing) racing.CurrentChanged(wasControl);
    }

    public void LiveChanged(bool nowDead, WhoKill who)
    {
        foreach (var c in AiCores)
        {
            if (c && c.enabled)
            {
                c.LiveChanged(nowDead, who);
            }
        }
    }

    /// <summary>
    /// Stores the attacker for a later InitAiHumanTraffic and reports a non-fatal hit to every
    /// active core.
    /// </summary>
    public void NeedAttack(WhoKill whoKill)
    {
        _whoNeedAttack = whoKill.control;
        _needToAttackUser = true;
        LiveChanged(false, whoKill);
    }

    public void NeedSpawnPanicHuman(Control whoAttacked)
    {
        _whoAttacked = whoAttacked;
        _needToBeCrazy = true;
    }

    /// <summary>
    /// Police characters leave the car door open after getting out; every other character closes
    /// it.
    /// </summary>
    public bool isNeedCloseDoorAfterExitFromCar()
    {
        if (_policeTraffic)
        {
            return false;
        }

        return true;
    }
}
