/*
 * Turns a car's hits (mine, bullet, rocket, collision) into body damage. Each handler checks
 * GetCanDifform, converts the world hit point into car-local space and passes it to every
 * registered IPoint and to the CarDamageMeshs grid, which queues vertex deformation. Awake links
 * this component to CarControl and builds the grid. Update then drives the queued work, and the
 * grid turns this component off whenever its queue is empty. Fix and SetKilled pass the repair or
 * death state on to the grid, the child CarDamageMesh parts and the points.
 */
using UnityEngine;

public partial class CarDamage : FixIt
{
    internal CarControl car;
    public bool isDrawDebug;
    private void Awake()
    {
        car = GetComponent<CarControl>();
        car.damage = this;
        // Init reads car.body_collider, so car must be assigned first.
        damage_meshs.Init(this);
        // The queue is empty right after Init, so this disables the component and Update stops
        // running until a hit queues work.
        damage_meshs.CheckOnNeedUpdate();
    }
    private void OnDestroy()
    {
        damage_meshs?.DestroySelf();
        damage_meshs = null;
        arr.Clear();
        arr.TrimExcess();
        arr = null;
        points.Clear();
        points.TrimExcess();
        points = null;
        car = null;
    }
    private void Start()
    {
        // Child CarDamageMesh parts that are enabled with the car register their vertices in
        // OnEnable, which Unity runs before Start. Boxes that are still empty at this point are
        // dropped.
        damage_meshs?.RemoveNotUsedBoxes();
    }
    private void Update()
    {
        damage_meshs?.Update();
    }
    internal void Dist2CamWasChanget(Control.DistType2Cam curDist2Cam, Control.DistType2Cam wasTypeBeforeChange)
    {
        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];
            p?.CheckOnEnabled();
        }
    }
    bool GetCanDifform()
    {
        // Deformation is allowed unless the car has a bron that is in use and the car is in the
        // Near camera class. A missing car or bron counts as allowed.
        return car == null || car.bron == null || !car.bron.GetUse() || car.Dist2CamType != Control.DistType2Cam.Near;
    }
    internal void Mine(Vector3 pos)
    {
        if (GetCanDifform())
        {
            var val = 3000f;
            Quaternion rot = transform.rotation;
            // The mine uses the transform's rotation rather than car.body_rot_inv, and its normal
            // is world up expressed in the car's local frame.
            Quaternion invRot = Quaternion.Inverse(rot);
            Vector3 normal = invRot * Vector3.up;
            Vector3 local_pos = invRot * (pos - transform.position);
            // Pulls the blast point toward the car origin. A point 2 units to the side ends up at
            // 1.4.
            local_pos *= 0.7f;
            // Rebuilds the world position from the scaled local point, so the points and the grid
            // get the same location.
            pos = rot * local_pos + transform.position;
            CallPoints(pos, local_pos, normal, val, CarDamageMeshs.CarDamageType.cdt_Mine);
            var point_to_dir = Vector3.zero;
            if (damage_meshs != null)
                point_to_dir = damage_meshs.Diformation(local_pos, val, normal, CarDamageMeshs.CarDamageType.cdt_Mine);
            CallDeform(local_pos, val, point_to_dir, normal);
        }
    }
    internal void Bullet(Vector3 pos)
    {
        if (GetCanDifform())
        {
            var val = 3000f;
            // Bullets bring no normal, so local forward is used. ToLocalPos may still flip it.
            Vector3 normal = new Vector3(0, 0, 1);
            Vector3 local_pos = ToLocalPos(pos, ref normal);
            CallPoints(pos, local_pos, normal, val, CarDamageMeshs.CarDamageType.cdt_Bullet);
            if (damage_meshs != null)
                damage_meshs.Diformation(local_pos, val, normal, CarDamageMeshs.CarDamageType.cdt_Bullet);
        }
    }
    internal void Roket(Vector3 pos, Vector3 normal)
    {
        if (GetCanDifform())
        {
            var val = 3000f;
            Vector3 local_pos = ToLocalPos(pos, ref normal);
            CallPoints(pos, local_pos, normal, val, CarDamageMeshs.CarDamageType.cdt_Roket);
            var point_to_dir = Vector3.zero;
            if (damage_meshs != null)
                point_to_dir = damage_meshs.Diformation(local_pos, val, normal, CarDamageMeshs.CarDamageType.cdt_Roket);
            CallDeform(local_pos, val, point_to_dir, normal);
        }
    }
    internal void OnCollision(Collision coll, ref nHelp.Impact impact, bool isEnter)
    {
        if (GetCanDifform())
        {
            float minVel = 250;
            var coll_vel = impact.impulce;
            // Impulses of 250 or less do nothing. Only the excess counts as damage, so an impulse
            // of 400 gives 150.
            if (coll_vel > minVel)
            {
                var val = coll_vel - minVel;
                var pos = impact.point.point;
                var normal = impact.point.normal;
                var local_pos = ToLocalPos(pos, ref normal);
                CallPoints(pos, local_pos, normal, val, CarDamageMeshs.CarDamageType.cdt_Collision);
                var point_to_dir = Vector3.zero;
                if (damage_meshs != null)
                    point_to_dir = damage_meshs.Diformation(local_pos, val, normal, CarDamageMeshs.CarDamageType.cdt_Collision);
                CallDeform(local_pos, val, point_to_dir, normal);
            }
        }
    }
    Vector3 ToLocalPos(Vector3 pos, ref Vector3 normal)
    {
        normal = car.body_rot_inv * normal;
        Vector3 local_pos = car.body_rot_inv * (pos - car.body_pos);
        // Makes the normal point toward the body centre. A hit at local (1,0,0) with normal
        // (1,0,0) has a positive dot product, so the normal becomes (-1,0,0).
        if (Vector3.Dot(local_pos.normalized, normal) > 0)
            normal = normal * -1;
        return local_pos;
    }
    public void CallPoints(Vector3 pos, Vector3 local_pos, Vector3 normal, float value, CarDamageMeshs.CarDamageType type)
    {
        for (int i = 0; i < points.Count; i++)
            points[i].Damage(pos, local_pos, normal, value, type);
    }

    public void CallDeform(Vector3 local_pos, float value, Vector3 point_to_dir, Vector3 coll_dir)
    {
    }

    internal override void Fix(bool isNowAppear)
    {
        // The grid drops its deformed vertex streams, and each part clears its _Killed flag.
        damage_meshs?.Fix(isNowAppear);
        for (int i = 0; i < arr.Count; i++)
            arr[i].Fix(isNowAppear);
    }
    public void SetKilled()
    {
        // Marks every child part and every point as killed. The grid's own SetKilled has no body.
        damage_meshs.SetKilled();
        for (int i = 0; i < arr.Count; i++)
            arr[i].SetKilled();
        for (int i = 0; i < points.Count; i++)
            points[i].SetKilled();
    }
}
