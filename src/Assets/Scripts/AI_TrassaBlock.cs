/*
 * Represents one stretch of track between an entry and an exit waypoint, built from either
 * WayPoint objects or WayPointsBinary items. The stretch is stored as a flat XZ centre segment
 * with entry and exit lines, left and right walls and a quad, plus its 3D ends and direction.
 * Blocks link through in_blocks and out_blocks into a graph; PrevForTraffic and NextForTraffic
 * pick the neighbour a traffic car moves to, and the distance helpers measure along the centre
 * segment. A block built with an offset below Mathf.Epsilon also builds a twin in offset from the
 * same waypoints, using the set's use_offset_for_bloks value.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AI_TrassaBlock
{
    /// <summary>
    /// Owning set; it supplies the offset width for the twin and clears back-walk marks in
    /// GetMaxBack.
    /// </summary>
    private AI_TrassaBlocks blocks;

    internal Vector3 pos_in3;
    internal Vector3 pos_out3;
    internal Vector3 dir3;

    private Vector2 in_left;
    private Vector2 in_right;
    private Vector2 out_left;
    private Vector2 out_right;

    internal List<AI_TrassaBlock> in_blocks = new List<AI_TrassaBlock>();
    internal List<AI_TrassaBlock> out_blocks = new List<AI_TrassaBlock>();
    internal List<Bonus> bonuses = new List<Bonus>();

    internal Vector2 pos_in;
    internal Vector2 pos_out;
    internal Vector2 dir;
    internal Quaternion rot;

    internal float dist;
    internal float dist3;
    internal float center_dist_of_start;

    internal LineVector2 line_in;
    internal LineVector2 line_out;

    internal LineVector2 stena_left;
    internal LineVector2 stena_right;

    internal LineVector2 line_in_to_out;
    internal WayPoint wp_in;
    internal WayPoint wp_out;
    internal WayPointsBinary.Item wp_in_binary;
    internal WayPointsBinary.Item wp_out_binary;

    internal Quad quad;

    /// <summary>
    /// Twin block built from the same waypoints, with edges taken at the set's offset value.
    /// </summary>
    internal AI_TrassaBlock offset;

    private Color draw_color;

    private LineVector2 line_in_offset;
    private LineVector2 line_out_offset;
    private LineVector2 line_left_offset;
    private LineVector2 line_right_offset;

    /// <summary>
    /// Visited mark for GetMaxBackRecursive, so the backward walk stops at a block it has already
    /// seen.
    /// </summary>
    private bool is_mark_for_select_back;

    internal bool is_mark_by_dist_to_player;

    /// <summary>
    /// Route distances of the entry and exit waypoints, copied at construction; isDistInside and
    /// center_dist_of_start measure from wp_in_dist.
    /// </summary>
    internal float wp_in_dist;
    internal float wp_out_dist;
    internal bool wp_in_stop;
    internal bool wp_out_stop;

    internal AI_TrassaBlock(AI_TrassaBlocks set_blocks, WayPoint set_w_in, WayPoint set_w_out, float offset_value = 0)
    {
        blocks = set_blocks;
        wp_in = set_w_in;
        wp_out = set_w_out;
        pos_in3 = set_w_in.GetPosW();
        pos_out3 = set_w_out.GetPosW();
        in_left = set_w_in.GetLeft(offset_value).xz();
        in_right = set_w_in.GetRight(offset_value).xz();
        out_left = set_w_out.GetLeft(offset_value).xz();
        out_right = set_w_out.GetRight(offset_value).xz();
        wp_in_dist = wp_in.dist;
        wp_out_dist = wp_out.dist;

        if (offset_value < Mathf.Epsilon) offset = new AI_TrassaBlock(blocks, set_w_in, set_w_out, set_blocks.use_offset_for_bloks);
        Init();

    }
    internal AI_TrassaBlock(AI_TrassaBlocks set_blocks, WayPointsBinary.Item set_w_in, WayPointsBinary.Item set_w_out, float offset_value = 0)
    {
        blocks = set_blocks;
        wp_in_binary = set_w_in;
        wp_out_binary = set_w_out;
        pos_in3 = set_w_in.pos;
        pos_out3 = set_w_out.pos;
        in_left = set_w_in.GetLeft(offset_value).xz();
        in_right = set_w_in.GetRight(offset_value).xz();
        out_left = set_w_out.GetLeft(offset_value).xz();
        out_right = set_w_out.GetRight(offset_value).xz();
        wp_in_dist = set_w_in.dist;
        wp_out_dist = set_w_out.dist;

        if (offset_value < Mathf.Epsilon) offset = new AI_TrassaBlock(blocks, set_w_in, set_w_out, set_blocks.use_offset_for_bloks);
        Init();
    }
    private void Init()
    {
        pos_in = pos_in3.xz();
        pos_out = pos_out3.xz();
        // The 0.001 keeps dist above zero so GetPos3ByOffset cannot divide by zero when the ends
        // coincide in XZ; e.g. ends 10 apart give 10.001.
        dist = (pos_out - pos_in).magnitude + 0.001f;
        dist3 = (pos_out3 - pos_in3).magnitude + 0.001f;
        dir = (pos_out - pos_in).normalized;
        dir3 = (pos_out3 - pos_in3).normalized;

        line_in = new LineVector2(in_left, in_right);
        line_out = new LineVector2(out_left, out_right);

        // line_in.a and line_out.a are the left edge points, so the walls join the left ends and
        // the right ends of the stretch.
        stena_left = new LineVector2(line_in.a, line_out.a);
        stena_right = new LineVector2(line_in.b, line_out.b);

        line_in_to_out = new LineVector2(pos_in, pos_out);

        // The corners run in-left, out-left, out-right, in-right, going around the stretch.
        quad = new Quad(line_in.a, line_out.a, line_out.b, line_in.b);

        draw_color *= 0.8f;

        Vector3 fwd = (pos_out3 - pos_in3).normalized;
        // For forward (0,0,1) this gives (1,0,0), and right becomes (0,1,0); both are passed to
        // FromAxes in that order.
        Vector3 up = Quaternion.Euler(0, 90, 0) * fwd;
        Vector3 right = Vector3.Cross(fwd, up);

        rot = nQuat.FromAxes(up, right, fwd);

        is_mark_by_dist_to_player = false;

        // E.g. wp_in_dist 100 and dist 20.001 give 110.0005, the route distance of the stretch's
        // middle.
        center_dist_of_start = wp_in_dist + dist / 2;
    }

    /// <summary>
    /// Both ends are inclusive; with wp_in_dist 100 and dist 20.001, the values 100 and 120 are
    /// inside but 120.01 is not.
    /// </summary>
    internal bool isDistInside(float d)
    {
        return d >= wp_in_dist && d <= wp_in_dist + dist;
    }
    internal void Destroy()
    {

    }

    internal void DrawDebug(bool select)
    {
        // Selected blocks draw blue, blocks marked near the player use the last colour given, and
        // all others are dim grey.
        Color c = select ? new Color(0, 0, 1) : (is_mark_by_dist_to_player ? draw_color : new Color(0.1f, 0.1f, 0.1f, 0.7f));

        AI.DebugDrawLine(in_left, out_left, c);
        AI.DebugDrawLine(in_right, out_right, c);
    }
    internal void DrawDebug(Color c)
    {
        draw_color = c;
        AI.DebugDrawLine(in_left, out_left, c);
        AI.DebugDrawLine(in_right, out_right, c);
    }

    /// <summary>
    /// Turns a distance from the entry into a point by dividing by the flat length; Vector3.Lerp
    /// clamps, so offsets past either end give that end. E.g. offset 5 on dist 10.001 gives roughly
    /// the midpoint.
    /// </summary>
    internal Vector3 GetPos3ByOffset(float offset)
    {
        var dis = offset / dist;
        return Vector3.Lerp(pos_in3, pos_out3, dis);
    }
    /// <summary>
    /// Projects the point onto the centre segment and returns how far the projection lies from the
    /// entry, between 0 and the segment's length.
    /// </summary>
    private float GetOffsetByPos(Vector3 pos)
    {
        Vector2 perp = nVec2.ClosestPointOnSegment(pos.xz(), pos_in, pos_out);
        return (pos_in - perp).magnitude;
    }
    private float GetOffsetByPos(Vector2 pos2)
    {
        Vector2 perp = nVec2.ClosestPointOnSegment(pos2, pos_in, pos_out);
        return (pos_in - perp).magnitude;
    }
    internal float GetDistToCenter(Vector3 pos)
    {
        Vector3 center = (pos_in3 + pos_out3) / 2;
        return (pos - center).magnitude;
    }

    internal float DistToOut(Vector2 pos2)
    {
        Vector2 perp = nVec2.ClosestPointOnSegment(pos2, pos_in, pos_out);
        return (pos_out - perp).magnitude;
    }
    internal float DistToIn(Vector2 pos2)
    {
        Vector2 perp = nVec2.ClosestPointOnSegment(pos2, pos_in, pos_out);
        return (pos_in - perp).magnitude;
    }
    /// <summary>
    /// The height comes from projecting the point onto the segment and interpolating the heights of
    /// the two ends at that spot.
    /// </summary>
    private float GetYByPos(Vector3 p)
    {
        return GetPos3ByOffset(GetOffsetByPos(p)).y;
    }
    /// <summary>
    /// Clears the marks on every block in the set, then walks backwards through random inputs until
    /// it reaches a block with no inputs or one already visited.
    /// </summary>
    private AI_TrassaBlock GetMaxBack()
    {
        blocks.MarkForSelectBackAll();

        return GetMaxBackRecursive();
    }
    private AI_TrassaBlock GetMaxBackRecursive()
    {
        if (!is_mark_for_select_back)
        {
            is_mark_for_select_back = true;

            int count = in_blocks.Count;
            if (count > 0)
            {
                if (count > 1)
                {
                    count = Random.Range(0, count - 1);
                    return in_blocks[count].GetMaxBackRecursive();
                }
                else return in_blocks[0].GetMaxBackRecursive();
            }
        }
        return this;
    }

    public Vector2 Perpendicular(Vector2 point)
    {
        Vector2 nearestOnLine = nVec2.ClosestPointOnSegment(point, pos_in, pos_out);
        return nearestOnLine;
    }

    public float PerpendicularDist(Vector2 point)
    {
        Vector2 nearest = nVec2.ClosestPointOnSegment(point, pos_in, pos_out);

        return (nearest - point).magnitude;
    }
    /// <summary>
    /// Returns the first previous or next block that SpawnHelper counts as running the same way as
    /// dir3, or null.
    /// </summary>
    public AI_TrassaBlock GetCodirPrevOrNextBlock(bool isPrev)
    {
        List<AI_TrassaBlock> needBlocks = isPrev ? in_blocks : out_blocks;

        if (needBlocks == null || needBlocks.Count < 1)
        {
            return null;
        }

        foreach (AI_TrassaBlock block in needBlocks)
        {
            if (SpawnHelper.IsCodirBlock(block, dir3, true))
            {
                return block;
            }
        }
        return null;
    }

    /// <summary>
    /// A single input is returned as is. Otherwise null and stopped blocks are skipped, and the
    /// block whose entry lies most in the car's direction wins; the first candidate is always
    /// taken. E.g. with carDir (0,1), an entry straight ahead (dot 1) beats one to the side (dot
    /// 0).
    /// </summary>
    public AI_TrassaBlock PrevForTraffic(Vector2 carPos, Vector2 carDir)
    {
        AI_TrassaBlock prevForTraffic = null;

        int inBlocksCount = in_blocks.Count;
        if (inBlocksCount == 1)
        {
            prevForTraffic = in_blocks[0];
        }
        else
        {
            float currentMaxDot = 0;
            for (int i = 0; i < inBlocksCount; i++)
            {
                var block = in_blocks[i];
                if (block == null) continue;

                if (block.wp_out_stop) continue;

                float dot = nHelp.Dot(carDir, (block.pos_in - carPos).normalized);

                if (dot > currentMaxDot || prevForTraffic == null)
                {
                    prevForTraffic = block;
                    currentMaxDot = dot;
                }
            }
        }

        return prevForTraffic;
    }

    /// <summary>
    /// A single exit is returned as is, and no exits give null. Otherwise each usable exit whose
    /// direction gives a dot above -0.2 is taken if nothing is chosen yet, or else replaces the
    /// choice on a coin flip. E.g. three usable exits are chosen with chances 1/4, 1/4 and 1/2.
    /// </summary>
    public AI_TrassaBlock NextForTraffic(Vector2 carPos, Vector2 carDir)
    {
        AI_TrassaBlock nextForTraffic = null;

        int outBlocksCount = out_blocks.Count;
        if (outBlocksCount == 1)
        {
            nextForTraffic = out_blocks[0];
        }
        else
        {
            for (int i = 0; i < outBlocksCount; i++)
            {
                var block = out_blocks[i];
                if (block == null) continue;

                if (block.wp_out_stop) continue;

                float dot = nHelp.Dot(carDir, block.dir);

                if (dot > -0.2f
                    && (nextForTraffic == null || Random.Range(0, 2) == 0))
                {
                    nextForTraffic = block;
                }
            }
        }

        return nextForTraffic;
    }
}
