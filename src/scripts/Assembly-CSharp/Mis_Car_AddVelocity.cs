/*
 * Once the linked Mis_Car has spawned its car, sets the car body's velocity to Velocity along the
 * car's forward axis a single time and then disables itself.
 */
using UnityEngine;

public class Mis_Car_AddVelocity : MonoBehaviour
{
    public float Velocity = 10f;
    public Mis_Car Car;

    private void OnEnable()
    {
        if (!Car)
        {
            Car = GetComponent<Mis_Car>();
        }

        if (!Car)
        {
            Car = GetComponentInParent<Mis_Car>();
        }
    }

    private void Update()
    {
        if (Car.item)
        {
            Car.item.control.body.velocity = Car.item.control.body.rotation * new Vector3(0, 0f, Velocity);
            enabled = false;
        }
    }
}
