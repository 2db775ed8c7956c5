/*
 * Switches a mission's markers by whether the user's player is in the mission car. Outside, the
 * car's minimap icon and pointer are shown; inside, only the end point object is active.
 */
using UnityEngine;

public class Mis_Drive_BackMyCar : MissionBase
{
    public Mis_Car car;
    public Transform pointEnd;

    internal bool car_returned_back;

    private MiniMap_Icon carIcon;
    private TargetPointer pointer;

    private bool isUserInterEndPoint;
    [SerializeField] private bool isFindedCar;

    /// <summary>
    /// Icon and pointer are read from the car before base.Awake runs.
    /// </summary>
    protected override void Awake()
    {
        carIcon = car.GetComponent<MiniMap_Icon>();
        pointer = car.GetComponent<TargetPointer>();
        base.Awake();
    }

    private void Update()
    {
        // Updates stop once car_returned_back is set, unless FindThisCar was called.
        if (!isFindedCar)
        {
            if (car_returned_back)
            {
                return;
            }
        }

        var curInput = InputControl.GetFirstUser();
        if (!curInput || !curInput.current)
        {
            return;
        }

        UpMiniMapIconsEnable(curInput.currentPlayer);
    }

    public void FindThisCar()
    {
        isFindedCar = true;
    }

    void UpMiniMapIconsEnable(Control curPlayer)
    {
        bool in_car = car.item && car.item.control == curPlayer.parent_control;

        carIcon.enabled = !in_car;
        pointer.enabled = !in_car;

        pointEnd.gameObject.SetActive(in_car);
    }
}
