/*
 * DoClone makes one active copy of ObjectForClone for each active Mis_Point under PointParent.
 * Each copy goes under the template's parent, takes the point's pose and gets a numbered name.
 * ChangeClonedObject then lets subclasses adjust it.
 */
using UnityEngine;

public class Mis_CloneObject : MonoBehaviour
{
    public GameObject ObjectForClone;
    public GameObject PointParent;

    void Awake()
    {
    }

    void Update()
    {
    }

    public void DoClone()
    {
        int count = 0;
        var points = PointParent.GetComponentsInChildren<Mis_Point>();
        foreach (var point in points)
        {
            var go = GameObject.Instantiate(ObjectForClone, ObjectForClone.transform.parent);
            go.name = "cloned " + ObjectForClone.name + " " + (count++);
            // The clone is active before it is moved and adjusted, so its Awake and OnEnable run
            // at the template's pose.
            go.SetActive(true);
            go.transform.SetPositionAndRotation(point.transform.position, point.transform.rotation);
            ChangeClonedObject(go);
        }
    }

    protected virtual void ChangeClonedObject(GameObject obj)
    {
    }
}
