/*
 * Lists the cars whose group flags contain any entry of group, rebuilding the list on each enable,
 * and opens the single-car screen for the car the player picks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class App_CarShop_Cars : GamePhone_AppScreen
{
    public CarControl.View.GroupType[] group;
    public CarUI_ScrollList carScrollList;
    public App_CarShop_Car car;
    void OnEnable()
    {
        UpListOwnCars();
    }
    void UpListOwnCars()
    {
        ControlArray cAll = ControlArray.byType(ControlArray.Type.Car);

        List<string> carNames = new List<string>();

        foreach (var c in cAll.controls)
        {
            CarControl cc = c.control as CarControl;
            if (cc)
            {
                bool add= false;
                // For example, group {Jip, Kamaz} adds a car whose flags contain either value.
                foreach (var G in group)
                {
                    if (cc.view.GetGroupType().HasFlag(G))
                        add = true;
                }
                if (add)
                    carNames.Add(cc.name);
            }
        }

        // Detached while the list is refilled, so only selections made after SetCarList returns
        // open the car screen.
        carScrollList.eventChangeSelectCar = null;
        carScrollList.SetCarList(carNames);
        carScrollList.eventChangeSelectCar = () =>
        {
            car.carName = carScrollList.selectCar;
            curApp.OpenSubScreen(car);
        };
    }
}
