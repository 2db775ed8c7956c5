/*
 * Builds a look-ahead path for a vehicle over a graph of track blocks. Starting from the car
 * position, it finds the block under the car and follows that block's outgoing neighbours, or its
 * incoming ones when driving against the block direction. It adds the crossing points until about
 * maxDist of path is covered. The points, their cumulative distances and the visited blocks live
 * in lists reused between calls, with add_count_points and add_count_blocks marking the valid
 * prefix, so Caclulate must run before the path or lines are read. While the car is inside the
 * current block's offset area, the side walls of the visited blocks are copied into lines and
 * lines_offset.
 */
using UnityEngine;
using System.Collections.Generic;

internal class AI_CalcWayBlocks : MonoBehaviour
{
    private InputControl input;

    internal int line_count = 0; //размер линий для дальнейшего оффсета

    private int add_count_points; //кол-во точек
    private int add_count_blocks; //кол-во тех блоков по которым проходим

    private Vector2 car_pos;
    private Vector2 car_dir;

    internal AI_TrassaBlock block_on; //блок на котором сейчас машинка
    /// <summary>
    /// Refilled by UnderBlock; any value above 1 forces the block to be looked up again on the next
    /// call.
    /// </summary>
    private int block_on_count; //кол-во проверок машинки на определение блока под собой
    internal float out_block_time; //время, которое мы выходим из блока

    private List<Vector2> points = new List<Vector2>(); //массив с найдеными вей поинтами
    private List<float> points_dist = new List<float>(); //массив с расстояниями от и до каждой точки
    private List<AI_TrassaBlock> use_blocks = new List<AI_TrassaBlock>(); //массив с найдеными блоками по которым мы проходим
    private List<LineVector2> lines = new List<LineVector2>(); //массив с линиями блоков по которым мы проходим

    /// <summary>
    /// Only entries below line_count are valid; later slots hold leftovers from earlier calls.
    /// </summary>
    internal List<LineVector2> lines_offset = new List<LineVector2>(); //массив с линиями блоков по которым мы проходим демо

    private List<Bonus> bonuses = new List<Bonus>();
    private List<Vector2> max_speed_points = new List<Vector2>();

    /// <summary>
    /// Path building stops once the length accumulated from the car position reaches this value.
    /// </summary>
    internal float maxDist = 60f; //максимальная дистанция до просчета

    private float dist_start_move_back;

    private float wrong_dir_time; //время неправильного движения
    public float dist_to_max_speed;

    private void Awake()
    {
        input = GetComponent<InputControl>();
    }

    private void OnDestroy()
    {
        points.Clear();
        points_dist.Clear();
        use_blocks.Clear();
        lines.Clear();
        lines_offset.Clear();
        bonuses.Clear();
        max_speed_points.Clear();
        block_on = null;

        input = null;
    }

    //расчет препятствий
    internal void Caclulate(Vector2 by_pos, Vector2 by_dir, bool caclByBlockDir)
    {
        // Without traffic blocks there is nothing to walk, and the previous path is left as it
        // was.
        if (!input.ai.HasBlocks())
        {
            return;
        }

        car_dir = by_dir; //направление машины
        car_pos = by_pos; //позиция машины

        //находим блок на котором машинка 
        if (block_on != null)
        {
            // The cached block is kept only while the car is still inside its quad and the lookup
            // that found it returned a count of at most 1.
            if (block_on_count > 1 || !block_on.quad.Intersection(car_pos))
            {
                block_on = null;
            }
        }

        if (block_on == null)
        {
            block_on_count = 0;
            bool bad;
            // The first argument is true for any behaviour other than racing.
            block_on = input.ai.GetBlocks().UnderBlock(!input.ai.isAiRacing(), car_pos, car_dir, out block_on_count, out bad); //определяем какому блоку принадлежит позиция
            // out_block_time records when the car first left a block. If UnderBlock reports bad
            // and no time is stored yet, it takes the current game time; a stored time is kept; a
            // good result sets it back to 0.
            out_block_time = bad ? out_block_time < Mathf.Epsilon ? nTime.Game : out_block_time : 0f;
        }
        // The counters are reset so the reused lists are overwritten from index 0, with the car
        // position as point 0.
        add_count_points = add_count_blocks = 0;

        AddPoint(car_pos); //добавляем точку в массив
        
        if (block_on != null)
        {
            // The walk goes forward when forced or when the car heading has a positive dot product
            // with the block direction; otherwise it follows incoming blocks backwards.
            if (caclByBlockDir || nHelp.Dot(block_on.dir, by_dir) > 0f)
            {
                CalcWayBlocks(block_on, car_pos, car_dir, 0f); //подсчет дальнейшего нахождения блоков и точек по которым мы проходим
            }
            else
            {
                CalcWayBlocksBack(block_on, car_pos, car_dir, 0f); //if we go back
            }
        }

        if (block_on != null && block_on.offset.quad.Intersection(car_pos))
        {
            BuildLines();
        }
        else
        {
            // Outside the offset area, the max-speed distance grows with speed along z: at z = 5
            // it is 10 + 10 = 20.
            var dist = 10f + Mathf.Abs(input.current.body_linear.z * 2);
            dist_to_max_speed = dist;
        }


        
    }

    private void BuildLines()
    {
        line_count = 0;

        for (int block_index = 0; block_index < add_count_blocks; block_index++)
        {
            AI_TrassaBlock block = use_blocks[block_index];
            AddLine(block.stena_right, block.offset.stena_right);
            AddLine(block.stena_left, block.offset.stena_left);
        }

        if (nHelp.NotEmpty(AI_CollisionElement.arr))
        {
            throw new System.Exception("imp it");
        }
    }

    /// <summary>
    /// Capacity grows to 1.5 times the needed count: line_count values of 1, 2 and 4 give sizes 1,
    /// 3 and 6, so resizing is rare during a pass.
    /// </summary>
    internal void AddLine(LineVector2 line, LineVector2 offset)
    {
        line_count++;
        if (line_count > lines.Count)
        {
            int new_size = line_count + line_count / 2;
            
            while (nHelp.Size(lines) < new_size)
            {
                lines.Add(new LineVector2(Vector2.zero, Vector2.zero));
            }

            while (nHelp.Size(lines_offset) < new_size)
            {
                lines_offset.Add(new LineVector2(Vector2.zero, Vector2.zero));
            }
        }

        lines[line_count - 1] = line;
        lines_offset[line_count - 1] = offset;
    }

    /// <summary>
    /// Walks the cumulative distances to the first point at or beyond the offset, then steps back
    /// from it along its segment. Example: points (0,0) and (10,0) with distances 0 and 10 and an
    /// offset of 4 give add_dist 6 and ret (4,0). Returns false, leaving ret unchanged, when the
    /// offset is beyond the path or there are fewer than two points.
    /// </summary>
    internal bool GetPointOnWayByOffset(float dist_offset, ref Vector2 ret)
    {
        for (int point_index = 1; point_index < add_count_points; point_index++)
        {
            if (dist_offset <= points_dist[point_index])
            {
                Vector2 p0 = points[point_index - 1];
                Vector2 p1 = points[point_index];

                float add_dist = points_dist[point_index] - dist_offset;

                ret = p1 - (p1 - p0).normalized * add_dist;
                return true;
            }
        }
        return false;
    }

    private bool isMaxSpeedIntersect(Vector2 p1, Vector2 p2)
    {
        throw new System.Exception("Imp it");
    }

    /// <summary>
    /// Each step casts a ray from the entry point along dir. If it misses the block's exit line,
    /// the exit position is used and dir becomes the direction from that exit back toward the entry
    /// point.
    /// </summary>
    private void CalcWayBlocks(AI_TrassaBlock block, Vector2 by_pos, Vector2 dir, float dist)
    {
        if (block == null) return;

        //получаем пересечение той линии, по которой мы проходим и edge блока
        LineVector2 line_to_out = new LineVector2(by_pos, by_pos + dir * 1000);

        Vector2 intersection = Vector2.zero;
        if (!block.offset.line_out.intersection(line_to_out, ref intersection))
        {
            intersection = block.offset.pos_out;
            dir = (by_pos - intersection).normalized;
        }

        AddPoint(intersection);
        AddUseBlock(block);

        dist += hVec2.FastLen(ref by_pos, ref intersection);

        if (dist < maxDist)
        {
            int size = block.out_blocks.Count;
            // A single exit is followed directly. With several, the candidate whose exit point
            // lines up best with the car heading wins, skipping null blocks and those marked
            // wp_out_stop. If all are skipped, b_block stays null and the recursion ends at the
            // null check.
            if (size == 1)
            {
                CalcWayBlocks(block.out_blocks[0], intersection, dir, dist);
            }
            else if (size > 1)
            {
                AI_TrassaBlock b_block = null;
                float b_ange = 0f;
                for (int i = 0; i < size; i++)
                {
                    AI_TrassaBlock o_block = block.out_blocks[i];
                    if (o_block == null || o_block.wp_out_stop) continue;

                    float ange = GetAngeToBlock(o_block, intersection, dir);

                    if (ange > b_ange || b_block == null)
                    {
                        b_block = o_block;
                        b_ange = ange;
                    }
                }

                CalcWayBlocks(b_block, intersection, dir, dist);
            }
        }
    }

    /// <summary>
    /// Mirrors CalcWayBlocks for driving against the block direction: it crosses each block's entry
    /// line and follows in_blocks, skipping those marked wp_in_stop.
    /// </summary>
    private void CalcWayBlocksBack(AI_TrassaBlock block, Vector2 by_pos, Vector2 dir, float dist)
    {
        if (block == null) return;

        LineVector2 line_to_out = new LineVector2(by_pos, by_pos + dir * 1000);

        Vector2 intersection = Vector2.zero;
        if (!block.offset.line_in.intersection(line_to_out, ref intersection))
        {
            intersection = block.offset.pos_in;
            dir = (by_pos - intersection).normalized;
        }

        AddPoint(intersection);
        AddUseBlock(block);

        dist += hVec2.FastLen(ref by_pos, ref intersection);

        if (dist < maxDist)
        {
            int size = block.in_blocks.Count;
            if (size == 1)
            {
                CalcWayBlocksBack(block.in_blocks[0], intersection, dir, dist);
            }
            else if (size > 1)
            {
                AI_TrassaBlock b_block = null;
                float b_ange = 0f;
                for (int i = 0; i < size; i++)
                {
                    AI_TrassaBlock o_block = block.in_blocks[i];

                    if (o_block == null || o_block.wp_in_stop) continue;

                    float ange = GetAngeToBlock(o_block, intersection, dir);

                    if (ange > b_ange || b_block == null)
                    {
                        b_block = o_block;
                        b_ange = ange;
                    }
                }

                CalcWayBlocksBack(b_block, intersection, dir, dist);
            }
        }
    }

    /// <summary>
    /// The dir parameter is not read. The score is the dot product of car_dir, the heading given to
    /// Caclulate, with the direction to the block's exit point, where 1 means straight ahead.
    /// </summary>
    private float GetAngeToBlock(AI_TrassaBlock block, Vector2 pos, Vector2 dir)
    {
        return nHelp.Dot(car_dir, (block.pos_out - pos).normalized);
    }

    /// <summary>
    /// A ret_dist of -1 means no hit yet. The first intersection replaces it, and later ones
    /// replace it only if they are nearer to car_pos.
    /// </summary>
    private void isIntersection(LineVector2 line_to_car, Vector2 car_pos, ref float ret_dist)
    {
        Vector2 intersection = Vector2.zero;

        for (int i = 0; i < line_count; i++)
        {
            if (lines[i].intersection(line_to_car, ref intersection))
            {
                float addDist = hVec2.FastLen(ref car_pos, ref intersection);

                if (addDist < ret_dist || Mathf.Abs(ret_dist - -1f) < Mathf.Epsilon)
                {
                    ret_dist = addDist;
                }
            }
        }
    }

    private void AddPoint(Vector2 point)
    {
        // The lists grow one slot at a time, and only when the reused storage is full.
        while (add_count_points >= nHelp.Size(points))
        {
            points_dist.Add(0f);
            points.Add(Vector2.zero);
        }

        // The first point gets distance 0, and each later point adds its straight length from the
        // previous one, so points_dist holds the path length up to every point.
        if (add_count_points == 0)
        {
            points_dist[0] = 0f;
        }
        else
        {
            float dist = points_dist[add_count_points - 1];
            dist += (point - points[add_count_points - 1]).magnitude;
            points_dist[add_count_points] = dist;
        }

        points[add_count_points] = point;
        add_count_points++;
    }

    private void AddUseBlock(AI_TrassaBlock block)
    {
        // A reused slot is overwritten when one is available, so stale blocks beyond
        // add_count_blocks may stay in the list.
        if (add_count_blocks >= nHelp.Size(use_blocks))
        {
            use_blocks.Add(block);
        }
        else
        {
            use_blocks[add_count_blocks] = block;
        }

        add_count_blocks++;
    }

    //РИСОВАНИЕ

    internal void DrawDebug()
    {
        // Draws the path segments in grey, a short cyan marker beside the car and the offset wall
        // lines in black.
        if (add_count_points > 1)
        {
            Color col = new Color(0.4f, 0.4f, 0.4f);
            for (int i = 1; i < add_count_points; i++)
            {
                AI.DebugDrawLine(points[i - 1], points[i], col);
            }

            col = new Color(0f, 1f, 1f);
            Vector2 who_is_pos = car_pos + new Vector2(0.3f, 0.3f);
            AI.DebugDrawLine(who_is_pos, who_is_pos + new Vector2(0.3f, 0.3f), col);

            col = new Color(0f, 0f, 0f);
            for (int i = 0; i < line_count; i++)
            {
                AI.DebugDrawLine(lines_offset[i].a, lines_offset[i].b, col);
            }
        }
    }
}
