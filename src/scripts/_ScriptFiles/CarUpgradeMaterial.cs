/*
 * Applies or withdraws this variant's body texture and colour override on the parent car's
 * material as CarUpgrade marks the variant used or unused.
 */
using UnityEngine;

public class CarUpgradeMaterial: MonoBehaviour
{
    CarControl car;
    public bool isOverrideBodyTex;
    public Texture bodyTexture;
    public bool isOverrideBodyColor;
    public Color overrideBodyColor;

    internal void SetUsed(bool setUsed)
    {
        if (setUsed)
        {
            if(!car)
                car = GetComponentInParent<CarControl>();
            if (!car)
            {
                Debug.LogError("CarUpgradeMaterial, car is null, name: " + name, gameObject);
                return;
            }
            if(!car.carMaterial)
            {
                Debug.LogError("CarUpgradeMaterial, car.carMaterial is null, carName: " + car.name, gameObject);
                return;
            }
            car.carMaterial.SetOverride(this);
        }
        else
        {
            // Releasing only clears an override this variant set, then forgets the car so the next
            // use looks it up again.
            if(car)
            {
                if(car.carMaterial.overrideMat == this)
                {
                    car.carMaterial.SetOverride(null);
                }
                car = null;
            }
        }
    }
}
