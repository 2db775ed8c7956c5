/*
 * Declares the state that CarDamage shares. This is the list of IPoint receivers, the damage grid
 * and the list of child CarDamageMesh parts. It also declares the IPoint contract for objects that
 * react to hits. Node is one IPoint that pushes a Transform away from an impact and adds itself to
 * its car's CarDamage point list when built with a non-null transform.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class CarDamage : FixIt
{
    internal List<IPoint> points = new List<IPoint>();
    /// <summary>
    /// Created here so that Awake can Init it. OnDestroy sets it to null.
    /// </summary>
    internal CarDamageMeshs damage_meshs = new CarDamageMeshs();
    internal List<CarDamageMesh> arr = new List<CarDamageMesh>();
    public interface IPoint
    {
        void Damage(Vector3 pos, Vector3 local_pos, Vector3 dir, float value, CarDamageMeshs.CarDamageType type);
        void Deform(Vector3 local_pos, float value, Vector3 point_to_dir, Vector3 coll_dir);
        void SetKilled();
        void CheckOnEnabled();
    }
    private class Node : IPoint
    {
        Transform node;
        float val_color;
        Node(CarControl car, Transform setNode)
        {
            node = setNode;
            val_color = 0;
            if (node != null)
            {
                var damage = car.GetComponent<CarDamage>();
                if (damage != null)
                    damage.points.Add(this);
            }
        }
        public void Damage(Vector3 pos, Vector3 local_pos, Vector3 dir, float value, CarDamageMeshs.CarDamageType type)
        {
        }
        void IPoint.Deform(Vector3 local_pos, float value, Vector3 point_to_dir, Vector3 coll_dir)
        {
            var local_point = node.localPosition;
            var len = hVec3.FastLen(ref local_pos, ref local_point);
            // Within 1 unit, the push is reduced by 0.9 times the damage already taken, capped at
            // 1. With value 300 at len 0.5 the first hit moves the node 0.15. The same hit again
            // gives 1.5-1 = 0.5, a move of 0.05.
            if (len < 1)
            {
                var val_num = (1f - len) * value * 0.01f;
                var v = val_color * 0.9f;
                val_color += val_num;
                if (v > 1) v = 1;
                val_num = val_num - v;
                if (val_num < 0) val_num = 0;
                var to_moving = (local_point - point_to_dir).normalized * val_num * 0.1f;
                node.localPosition = local_point + to_moving;
            }
        }

        void IPoint.SetKilled()
        {
        }

        void IPoint.CheckOnEnabled()
        {
        }
    }
}
