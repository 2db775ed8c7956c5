/*
 * A trigger zone opens the scene garage menu when a user who controls a car stays within 2 units
 * of it on the horizontal plane. createdFor holds users the menu was already opened for, so it
 * opens once per stay. When the last of them leaves, lastCar is cleared. The child object is
 * hidden while a car is set and shown again after it is cleared, and the stay check ignores
 * everything while the child is hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventCarGarage : MonoBehaviour
{
    public CarGarageUI CarGarageUi;
    private List<InputControl> createdFor = new List<InputControl>();
    private CarControl lastCar;
    private Transform child;

    internal static InputControl input;

    private void Awake()
    {
        child = transform.GetChild(0);
    }

    private void OnTriggerStay(Collider coll)
    {
        if (CarGarageUI.me || !child.gameObject.activeInHierarchy) return;

        // Only the x/z distance counts, so height differences are ignored.
        if ((nHelp.xz(coll.transform.position) - nHelp.xz(transform.position)).magnitude > 2)
        {
            return;
        }

        InputControl user = hPhysics.TryGetHandleInput_FromUser(coll, 20);
        if (!user) return;
        CarControl car = user.currentOrParent.ToCar();
        if (!car)
        {
            GameUI.me.ShowPopup("Popup.NeedCar", 2, false);
            return;
        }

        if (createdFor.IndexOf(user) == -1)
        {
            createdFor.Add(user);
            SetLastCar(car);
            MenuEsc.editCarInSceneGarage = car;
            var esc = MenuEsc.OpenIt().ResetAllShowAs();
            esc.needShowCarsOnStart = true;
            esc.IgnoreBackButton = true;
        }
    }

    private void OnTriggerExit(Collider coll)
    {
        // The static input is overwritten on every exit with the user found for the leaving
        // collider.
        input = hPhysics.TryGetHandleInput_FromUser(coll, -1);
        if (createdFor.Remove(input) && nHelp.isEmpty(createdFor))
            SetLastCar(null);
    }

    private void SetLastCar(CarControl carControl)
    {
        if (lastCar == carControl) return;
        lastCar = carControl;
        child.gameObject.SetActive(lastCar == null);
    }
}
