/*
 * Keeps one static list of collision elements, shared across the program.
 */
using System.Collections.Generic;
using UnityEngine;

class AI_CollisionElement {
    public static List<AI_CollisionElement> arr = new List<AI_CollisionElement>();
    AI_CollisionElement(Transform node) { throw new System.Exception("Imp it"); }
}
