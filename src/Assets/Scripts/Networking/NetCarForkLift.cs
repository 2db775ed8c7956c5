/*
 * Networked companion for a car's forklift, tying a CarSystem_ForkLift to a synced pair of
 * half-precision values for fork height and angle. Every enabled instance sits in a static list.
 * The server scans that list to give ownership of the companion whose carGo matches a car, and
 * clients scan it to link a forklift system to its companion. The owning client sends values with
 * the commands on channel 3. The server writes the SyncVars, and the hooks store the values that
 * other clients receive.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class NetCarForkLift : NetworkBehaviour 
{
    #region static
    static List<NetCarForkLift> instances = new List<NetCarForkLift>();


    #endregion

    #region Network : net clone

    public NetworkIdentity netIdentity;
    public CarSystem_ForkLift forkLift;

    [SyncVar] public GameObject carGo;
    NetControl netControl;


    #endregion

    #region Network : callUpdate

    [SyncVar(hook = "UpValue_Pos")] internal System.Half pos;
    [SyncVar(hook = "UpValue_Rot")] internal System.Half rot;
    /// <summary>Подъем вилки</summary>
    void UpValue_Pos(System.Half val) { pos = val; }
    /// <summary>Угол вилки</summary>
    void UpValue_Rot(System.Half val) { rot = val; }

    #endregion

    #region unity funcs

    void OnEnable()
    {
        instances.Add(this);
    }
    void OnDisable()
    {
        instances.RemoveFast(this);
    }

    private void OnDestroy()
    {
        OnDisable();
    }

    public override void OnStartClient()
    {
        // Without carGo there is no car to link, so the forklift stays unlinked here.
        if (!carGo) return;


        netControl = carGo.GetComponent<NetControl>();
        if(netControl.control)
        {
            forkLift = netControl.control.GetComponent<CarSystem_ForkLift>();
            forkLift.netForkLift = this;
        }
    }

    public override void OnStartServer()
    {
        // The server links its forklift in the same way.
        OnStartClient();
    }

    #endregion



    #region Cmd : from client to server

    /// <summary>Угол вилки</summary>
    [Command(channel = 3)]
    public void Cmd_ForkLiftRot(System.Half val) { rot = val; }

    /// <summary>Подъем вилки</summary>
    [Command(channel = 3)]
    public void Cmd_ForkLiftPos(System.Half val) { pos = val; }

    #endregion


    #region server

    public static void SetOwner(NetControl netControl, NetworkIdentity ownderIdentity)
    {
        GameObject go = netControl.gameObject;

        for(int i=0;i<instances.Count;i++)
        {
            NetCarForkLift c = instances[i];
            if (c.carGo == go)
            {
                // Only the first matching companion gets the owner, because the search stops
                // there.
                NetManagerStaticTools.SetOwner(c.netIdentity, ownderIdentity, true);
                return;
            }
        }
    }

    #endregion


    #region client

    public static void TryFindForThisForkLift(CarSystem_ForkLift carSystemForkLift, CarControl car)
    {
        GameObject go = car.net_control.gameObject;

        for (int i = 0; i < instances.Count; i++)
        {
          
            NetCarForkLift c = instances[i];
            if (c.carGo == go)
            {
                c.forkLift = carSystemForkLift;
                carSystemForkLift.netForkLift = c;
                return;
            }
        }

        // Reached when no enabled instance has a carGo equal to the car's net control object.
        Debug.LogError("Fail to find NetForkLift, for car: "+ (car ? car.name : "null"), car.gameObject);

    }

    #endregion

}
