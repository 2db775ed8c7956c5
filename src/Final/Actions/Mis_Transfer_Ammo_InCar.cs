/*
 * Checks that cargo boxes stay on a car. Each frame it box-casts around the car body and counts
 * hits whose rigidbody is one of the child rigidbodies of cubes. The first time fewer than all are
 * found, it sends LoseBoxes to this object's PlayMakerFSM. isLoseBoxes makes this happen once.
 */
using UnityEngine;

public class Mis_Transfer_Ammo_InCar : MissionBase
{
    public Mis_Car car;
    public GameObject cubes;

    private Rigidbody[] boxes;
    private float car_dead_time;
    private bool isLoseBoxes;

    RaycastHit[] hits = new RaycastHit[30];
    protected override void Awake()
    {
        boxes = cubes.GetComponentsInChildren<Rigidbody>();
        base.Awake();
    }

    void Update()
    {
        if (!car.item)
            return;

        // Uses half-extents of 3.5 x 2.5 x 3.5, starts one unit above the body and sweeps 10 units
        // backward. Only the layer hPhysics.layerIgnoreRayCast is hit, and at most 30 hits are
        // kept.
        var c = Physics.BoxCastNonAlloc(car.item.control.body_pos + Vector3.up, new Vector3(3.5f, 2.5f, 3.5f), Vector3.back, hits, Quaternion.identity, 10, 1 << hPhysics.layerIgnoreRayCast);

        var hasBoxCount = 0;
        for (int i = 0; i < c; ++i)
        {
            var r = hits[i].rigidbody;

            foreach (var item in boxes)
            {
                if (item == r)
                {
                    ++hasBoxCount;
                    break;
                }
            }
        }

        if (!isLoseBoxes && hasBoxCount < boxes.Length)
        {
            isLoseBoxes = true;
            GetComponent<PlayMakerFSM>().Fsm.Event("LoseBoxes");
            return;
        }
    }
}
