/*
 * Picks a 2D steering point on the ground plane for a walking NPC and stores it in move_to_global.
 * The point is recalculated on one _Update call out of every ten. Each run reads the body position
 * and facing, then has AI_CalcWayBlocks compute the nearby way. If the body stands inside the
 * current block's offset quad, rays are cast through that block's offset lines to choose the
 * point. Otherwise the point is taken two units ahead along the way.
 */
using UnityEngine;

class AI_Human_CalcMoveTo : MonoBehaviour {

    InputControl input;
    AI_RayTrace ray_trace;
    AI_CalcWayBlocks wayBlocks;

    public bool isDrawDebug;

    // куда двигаться
    Vector2 cur_pos;
    Vector2 cur_dir;
    internal Vector2 move_to_global; // по сути просто движение по пути
    /// <summary>
    /// Counts calls, not time. Starting at 99 makes the first _Update compute at once, and
    /// ResetAll's value of 10 makes the next call compute.
    /// </summary>
    int last_up_inex = 99;

    private void Awake() {
        input = GetComponent<InputControl>();
        // Both helpers are added to the InputControl's object, not owned as plain fields, so
        // OnDestroy removes them explicitly.
        wayBlocks = input.gameObject.AddComponent<AI_CalcWayBlocks>();
        {
            wayBlocks.maxDist = 20;
        }
        ray_trace = input.gameObject.AddComponent<AI_RayTrace>();
    }

    private void OnDestroy() {
        Object.Destroy(ray_trace);
        Object.Destroy(wayBlocks);
        ray_trace = null;
        wayBlocks = null;
        input = null;
    }

    public void ResetAll() {
        last_up_inex = 10;
    }

    internal void _Update() {
        if (isDrawDebug) {
            DrawDebug();
        }

        last_up_inex++;
        if (last_up_inex < 10) {
            return;
        }
        last_up_inex = 0;

        if (!input.current) { return; }

        cur_pos = input.current.body_pos.xz();
        cur_dir = (input.current.body_rot * Vector3.forward).xz().normalized;

        wayBlocks.Caclulate(cur_pos, cur_dir, false);

        if (wayBlocks.block_on != null && wayBlocks.block_on.offset.quad.Intersection(cur_pos)) {
            ray_trace.DoRay(wayBlocks.lines_offset, wayBlocks.line_count, cur_pos, cur_dir);
            move_to_global = ray_trace.GetBestPoint(cur_pos, cur_dir);
            ray_trace.wasUsed = true;
        }
        else {
            float needOffset = 2;

            wayBlocks.GetPointOnWayByOffset(needOffset, ref move_to_global);
            ray_trace.wasUsed = true;
        }
    }

    void DrawDebug() {
        wayBlocks.DrawDebug();
        if (ray_trace.wasUsed) {
            ray_trace.DrawDebug(cur_pos);
        }

        Debug.DrawLine(move_to_global.xYz(0) - new Vector3(0, 5, 0), move_to_global.xYz(0) + new Vector3(0, 5, 0));
    }
}
