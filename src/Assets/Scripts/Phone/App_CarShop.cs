/*
 * Phone car-shop app: each button handler sets the group filter on the shared car-list screen and
 * then opens that screen.
 */
using UnityEngine;
using UnityEngine.UI;
using GroupType = CarControl.View.GroupType;
using Newtonsoft.Json;

public class App_CarShop : GamePhone_App
{
    public App_CarShop_Cars cars;

    public void OpenCars_Usual()
    {
        cars.group = new GroupType[] { GroupType.Russian, GroupType.Selo, GroupType.Sport };
        OpenSubScreen(cars);
    }
    public void OpenCars_Jip()
    {
        cars.group = new GroupType[] { GroupType.Jip };
        OpenSubScreen(cars);
    }
    public void OpenCars_Kamaz()
    {
        cars.group = new GroupType[] { GroupType.Kamaz, GroupType.Spec_Tehnika };
        OpenSubScreen(cars);
    }
    public void OpenCars_All()
    {
        // default(GroupType) is 0, and HasFlag with 0 is true for any value, so App_CarShop_Cars
        // lists every car.
        cars.group = new GroupType[1];
        OpenSubScreen(cars);
    }
}
