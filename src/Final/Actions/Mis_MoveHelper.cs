/*
 * A debug-build teleport menu. H collects every Mis_DebugSpawnPoint in the scene and shows a list
 * of buttons, and J hides the list. Each button is labelled with the parent name of its point.
 * Clicking a button creates a temporary PlayerTeleport one unit above the point with the point's
 * rotation, runs Init, refreshes the list and destroys the teleport object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Покажет на экране кнопку для перемещения, реагирует на клавишу h
/// </summary>
public class Mis_MoveHelper : MonoBehaviour
{
    private void GetData()
    {
        _objects = FindObjectsOfType<Mis_DebugSpawnPoint>().Select(x => x.gameObject).ToList();
    }

    void Update()
    {
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.H))
        {
            GetData();
            _isShow = true;
            return;
        }
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.J))
        {
            _isShow = false;
            return;
        }
    }
    bool _isShow;
    void OnGUI()
    {
        if (!_isShow)
        {
            return;
        }
        GUILayout.BeginArea(new Rect(10, 200, 100, 100));

        foreach (GameObject o in _objects)
        {

            // Skips entries whose object was destroyed since the last GetData.
            if (!o)
            {
                continue;
            }

            // The label needs each spawn point to have a parent transform.
            if (GUILayout.Button(o.transform.parent.name))
            {
                var teleport = PlayerTeleport.CreatGo("Mis_Teleport, object.name: " + o.name);
                teleport.transform.position = o.transform.position + Vector3.up;
                teleport.transform.rotation = o.transform.rotation;
                teleport.Init(false, false);
                GetData();
                Destroy(teleport.gameObject);
            }
        }
        GUILayout.EndArea();
    }

    private List<GameObject> _objects = new List<GameObject>();
}
