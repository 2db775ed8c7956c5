/*
 * Steers an AI car by choosing a 2D target point, move_to, once every ten Update calls. Each pass
 * pushes the car position ahead by its speed, then finds or keeps the track block under that
 * point. It then walks connected blocks recursively to build a path of about 60 units and the list
 * of blocks on it. Those blocks' walls become line segments that feed a curved free-distance probe
 * and the AI_RayTrace component, whose best point becomes the target; off the block's offset area,
 * a point along the path is used instead. While racing, bonuses can override the target, and
 * driving against the block direction raises the wrong-way flag and may respawn the car.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class AI_Race_MoveTo : MonoBehaviour {
    private float offset_by_speed = 0.1f;
    private InputControl input;
    public bool isDrawDebug;
    private AI_RayTrace ray_trace;
    internal AI_Race_CollisionWithControls car_detect;
    private int line_count;
    private int add_count_points;
    private int add_count_blocks;
    internal Vector2 move_to;
    /// <summary>
    /// Target before any bonus override; AddBonus measures wall distance against it.
    /// </summary>
    private Vector2 move_to_row;
    /// <summary>
    /// Nearest wall hit found by isMaxSpeedIntersect, or the fallback target when off the offset
    /// area.
    /// </summary>
    private Vector2 first_stena;
    private Vector2 car_pos;
    private Vector2 car_pos_with_offset_by_speed;
    private Vector2 car_dir;
    private Vector2 dir_to;
    internal AI_TrassaBlock block_on;
    /// <summary>
    /// Number of blocks the last UnderBlock query reported; above one forces a fresh query on the
    /// next pass.
    /// </summary>
    private int block_on_count;
    /// <summary>
    /// Game time when the lookahead point was first found off every block; zero means it is
    /// currently on a block.
    /// </summary>
    internal float out_block_time;
    /// <summary>
    /// Frame counter that limits the work in Update to every tenth call.
    /// </summary>
    private int last_up_inex;
    /// <summary>
    /// Race progress when backward driving began, paired with wrong_dir_time as its start time;
    /// zero marks each as unset.
    /// </summary>
    private float dist_start_move_back;
    private float wrong_dir_time;
    /// <summary>
    /// Parallel with points_dist, which holds the cumulative path length to each point; only the
    /// first add_count_points entries are current and the rest are stale reuse slots.
    /// </summary>
    private List<Vector2> points = new List<Vector2>();
    private List<float> points_dist = new List<float>();
    private List<AI_TrassaBlock> use_blocks = new List<AI_TrassaBlock>();
    /// <summary>
    /// Wall segments and their offset versions, paired by index; only the first line_count entries
    /// are current.
    /// </summary>
    private List<LineVector2> lines = new List<LineVector2>();
    private List<LineVector2> lines_offset = new List<LineVector2>();
    private List<Bonus> bonuses = new List<Bonus>();
    private List<Vector2> max_speed_points = new List<Vector2>();
    private int max_speed_step_count;
    public float dist_to_max_speed;
    private float max_radius_to_bonus = 3f;
    private bool ignore_raytrace;
    private Control cur_control;
    private static bool isPrintDebug;

    private void Awake() {
        this.input = base.GetComponent<InputControl>();
        this.ray_trace = this.input.gameObject.AddComponent<AI_RayTrace>();
        this.car_detect = this.input.gameObject.AddComponent<AI_Race_CollisionWithControls>();
    }

    private void OnDestroy() {
        Destroy(this.car_detect);
        Destroy(this.ray_trace);
        this.points.Clear();
        this.points_dist.Clear();
        this.use_blocks.Clear();
        this.lines.Clear();
        this.lines_offset.Clear();
        this.bonuses.Clear();
        this.max_speed_points.Clear();
        this.block_on = null;
        this.input = null;
        this.car_detect = null;
        this.ray_trace = null;
    }

    internal void Update() {
        if(!this.input.ai.HasTrassa()) {
            return;
        }
        AI_Race race = this.input.ai.isAiRacing() ? this.input.ai.GetAiRacing() : null;
        // The counter reaches 10, is reset, and the next nine calls return early.
        this.last_up_inex++;
        if(this.last_up_inex < 10) {
            return;
        }
        this.cur_control = this.input.currentOrParent;
        this.last_up_inex = 0;
        this.car_dir = this.cur_control.body_dir.xz().normalized;
        this.car_pos = this.cur_control.body_pos.xz();
        // Forward speed × 3.6 × offset_by_speed sets the lookahead, e.g. body_linear.z = 10 gives
        // 0.1 × 36 = 3.6 units along car_dir; reversing moves the point behind the car.
        Vector2 speed_offset = this.car_dir * this.offset_by_speed * (this.cur_control.body_linear.z * 3.6f);
        this.car_pos_with_offset_by_speed = this.car_pos + speed_offset;
        // The cached block is kept only while the lookahead point stays in its quad and the last
        // query found a single block.
        if(this.block_on != null && (this.block_on_count > 1 || !this.block_on.quad.Intersection(this.car_pos_with_offset_by_speed))) {
            this.block_on = null;
        }
        if(this.block_on == null) {
            this.block_on_count = 0;
            bool out_block = false;
            if(race != null) {
                AI_Trassa trassa = this.input.ai.GetTrassa();
                // While racing, blocks are marked by lap progress before UnderBlock picks one.
                trassa.blocks.MarkBlocksByDist(race.complite_on_lap, trassa);
            }
            this.block_on = this.input.ai.GetTrassa().blocks.UnderBlock(!this.input.ai.isAiRacing(), this.car_pos_with_offset_by_speed, this.car_dir, out this.block_on_count, out out_block);
            if(out_block) {
                // The time is stamped only on the first pass off the track, so out_block_time
                // tells how long the car has been off.
                if(Mathf.Abs(this.out_block_time) < Mathf.Epsilon) {
                    this.out_block_time = nTime.Game;
                }
            } else {
                this.out_block_time = 0f;
            }
        } else if(race != null) {
            this.out_block_time = 0f;
            // A dot product below -0.5 means the car points largely against the block direction,
            // more than 120 degrees apart when both vectors are unit length.
            if(nVec2.Dot(this.car_dir, this.block_on.dir) < -0.5f) {
                if(this.dist_start_move_back < Mathf.Epsilon) {
                    this.dist_start_move_back = race.complite;
                }
                // The flag is raised only after race progress has dropped more than 20 since
                // backward driving began, e.g. from 500 to 479.
                race.is_wrong_way = (this.dist_start_move_back - race.complite > 20f);
                if(this.wrong_dir_time < Mathf.Epsilon) {
                    this.wrong_dir_time = nTime.Game;
                }
                // After more than 7000 of nTime.Game spent backward, and if the race allows it,
                // the car respawns and the timer restarts.
                if(nTime.Game - this.wrong_dir_time > 7000f && race.can_auto_resp) {
                    this.wrong_dir_time = 0f;
                    if(this.cur_control.ToCar()) {
                        this.cur_control.ToCar().Resp();
                    }
                }
            } else {
                race.is_wrong_way = false;
                this.dist_start_move_back = 0f;
                this.wrong_dir_time = 0f;
            }
        }
        // Counters are reset rather than the lists cleared, so storage is reused and only the new
        // prefix matters; the path starts at the lookahead point.
        this.bonuses.Clear();
        this.add_count_points = 0;
        this.add_count_blocks = 0;
        this.AddPoint(this.car_pos_with_offset_by_speed);
        // Bonuses are gathered inside this walk, before lines, move_to_row and dir_to are
        // refreshed, so AddBonus sees the previous pass's values.
        this.CalcWayBlocks(this.block_on, this.car_pos_with_offset_by_speed, this.car_dir, 0f);
        // BuildLines must come first because CalculateMaxSpeed and DoRay read the line lists it
        // fills.
        if(this.block_on != null && this.block_on.offset.quad.Intersection(this.car_pos_with_offset_by_speed)) {
            this.BuildLines();
            this.CalculateMaxSpeed();
            this.ray_trace.DoRay(this.lines_offset, this.line_count, this.car_pos_with_offset_by_speed, this.block_on.dir);
            this.move_to = (this.move_to_row = this.ray_trace.GetBestPoint(this.car_pos_with_offset_by_speed, this.car_dir));
            this.ignore_raytrace = false;
        } else {
            // The fallback target lies 10 units plus twice the forward speed along the path; if
            // the path is shorter, move_to keeps its value from the previous pass.
            float dist_ahead = 10f + Mathf.Abs(this.cur_control.body_linear.z * 2f);
            this.GetPointOnWayByOffset(dist_ahead, ref this.move_to);
            this.first_stena = (this.move_to_row = this.move_to);
            this.dist_to_max_speed = dist_ahead;
            this.ignore_raytrace = true;
        }
        // Bonus choice may overwrite move_to, so dir_to is computed after it.
        this.CaclWayToBonus();
        this.dir_to = (this.move_to - this.car_pos_with_offset_by_speed).normalized;
        // cur_control is valid only during this pass, and CalculateMaxSpeed relies on it being
        // set.
        this.cur_control = null;
    }

    /// <summary>
    /// Turns each block on the path into two wall lines, right and left, each stored with its
    /// offset twin at the same index.
    /// </summary>
    private void BuildLines() {
        this.line_count = 0;
        for(int i = 0; i < this.add_count_blocks; i++) {
            AI_TrassaBlock block = this.use_blocks[i];
            this.AddLine(block.stena_right, block.offset.stena_right);
            this.AddLine(block.stena_left, block.offset.stena_left);
        }
        if(AI_CollisionElement.arr.NotEmpty()) {
            throw new Exception("imp it");
        }
        this.car_detect.UpdateIt();
    }

    /// <summary>
    /// When full, both lists grow to 1.5 times the needed count, then the slot at line_count - 1 is
    /// overwritten; e.g. the second line with a capacity of 1 grows both lists to 3. Entries past
    /// line_count keep old lines.
    /// </summary>
    internal void AddLine(LineVector2 line, LineVector2 offset) {
        this.line_count++;
        if(this.line_count > this.lines.Count) {
            int new_size = this.line_count + this.line_count / 2;
            while(this.lines.Size() < new_size) {
                this.lines.Add(new LineVector2(Vector2.zero, Vector2.zero));
            }
            while(this.lines_offset.Size() < new_size) {
                this.lines_offset.Add(new LineVector2(Vector2.zero, Vector2.zero));
            }
        }
        this.lines[this.line_count - 1] = line;
        this.lines_offset[this.line_count - 1] = offset;
    }

    /// <summary>
    /// Finds the first segment whose end lies at or beyond dist_offset and steps back from that
    /// end. Example: cumulative lengths 0, 8, 20 and offset 10 pick the second segment and step
    /// back 10 from its end, landing 2 units past the middle point. Returns false and leaves ret
    /// unchanged when the path is too short.
    /// </summary>
    private bool GetPointOnWayByOffset(float dist_offset, ref Vector2 ret) {
        for(int i = 1; i < this.add_count_points; i++) {
            if(dist_offset <= this.points_dist[i]) {
                Vector2 prev = this.points[i - 1];
                Vector2 next = this.points[i];
                float back = this.points_dist[i] - dist_offset;
                ret = next - (next - prev).normalized * back;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Probes free distance from car_pos along a curve that turns by ang × 40 degrees at each step.
    /// dist_to_max_speed becomes the length travelled before the first wall hit, at most look_dist.
    /// </summary>
    private void CalculateMaxSpeed() {
        float look_dist = 20f + Mathf.Abs(this.cur_control.body_linear.z * 2f);
        this.max_speed_step_count = 1;
        float horizontal = this.input.buts.GetHorizontal();
        // More steering input gives more, shorter steps, so the curve bends more often; e.g.
        // |horizontal| 0.5 gives 3 steps, and with speed 10 look_dist is 40, so each step is about
        // 13.3.
        if(Mathf.Abs(horizontal) > 0.6) {
            this.max_speed_step_count = 4;
        } else if((double) Mathf.Abs(horizontal) > 0.3) {
            this.max_speed_step_count = 3;
        } else if((double) Mathf.Abs(horizontal) > 0.0) {
            this.max_speed_step_count = 2;
        }
        int need_count = this.max_speed_step_count + 1;
        while(this.max_speed_points.Count < need_count) {
            this.max_speed_points.Add(Vector2.zero);
        }
        Vector2 from = this.car_pos;
        Vector2 step_dir = nVec2.Rot(this.car_dir, Mathf.Deg2Rad * -(this.cur_control.ang * 40f));
        float step_len = look_dist / (float) this.max_speed_step_count;
        bool hit = false;
        this.dist_to_max_speed = 0f;
        for(int i = 0; i < this.max_speed_step_count; i++) {
            // After a hit, the remaining entries repeat the start of the hitting segment and add
            // no distance.
            if(hit) {
                this.max_speed_points[i] = from;
            } else {
                Vector2 to = from + step_dir * step_len;
                this.max_speed_points[i] = to;
                if(this.isMaxSpeedIntersect(from, to)) {
                    this.max_speed_points[i] = this.first_stena;
                    this.dist_to_max_speed += (from - this.first_stena).magnitude;
                    hit = true;
                } else {
                    this.dist_to_max_speed += (from - to).magnitude;
                    from = to;
                    step_dir = nVec2.Rot(step_dir, Mathf.Deg2Rad * -(this.cur_control.ang * 40f));
                }
            }
        }
    }

    /// <summary>
    /// Tests the segment against every current wall line and stores the hit nearest p1 by FastLen
    /// in first_stena; -1 marks "no hit yet".
    /// </summary>
    private bool isMaxSpeedIntersect(Vector2 p1, Vector2 p2) {
        LineVector2 line = new LineVector2(p1, p2);
        float min_dist = -1f;
        bool result = false;
        for(int i = 0; i < this.line_count; i++) {
            Vector2 hit_point = Vector2.zero;
            if(this.lines[i].intersection(line, ref hit_point)) {
                float len = hVec2.FastLen(ref p1, ref hit_point);
                if(len < min_dist || Mathf.Abs(min_dist - -1f) < Mathf.Epsilon) {
                    min_dist = len;
                    this.first_stena = hit_point;
                    result = true;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Casts a 1000-unit ray along dir to the block's offset exit line and records the exit point
    /// and the block. It recurses into an exit block while the accumulated length is below 60; with
    /// no exit blocks the path ends.
    /// </summary>
    private void CalcWayBlocks(AI_TrassaBlock block, Vector2 by_pos, Vector2 dir, float dist) {
        if(block == null) {
            return;
        }
        this.BuildBonuses(block);
        LineVector2 line = new LineVector2(by_pos, by_pos + dir * 1000f);
        Vector2 out_pos = Vector2.zero;
        // If the ray misses the exit line, the block's pos_out is used and dir is recomputed from
        // it.
        if(!block.offset.line_out.intersection(line, ref out_pos)) {
            out_pos = block.offset.pos_out;
            dir = (by_pos - out_pos).normalized;
        }
        this.AddPoint(out_pos);
        this.AddUseBlock(block);
        dist += hVec2.FastLen(ref by_pos, ref out_pos);
        if(dist < 60f) {
            int count = block.out_blocks.Count;
            if(count == 1) {
                this.CalcWayBlocks(block.out_blocks[0], out_pos, dir, dist);
                return;
            }
            if(count > 1) {
                AI_TrassaBlock best_block = null;
                float best_ang = 0f;
                // Null exits and those with wp_out_stop are skipped, and the exit whose pos_out
                // lies most along the car's heading wins; if none qualify, best_block stays null
                // and the recursion stops.
                for(int i = 0; i < count; i++) {
                    AI_TrassaBlock next_block = block.out_blocks[i];
                    if(next_block != null && !next_block.wp_out_stop) {
                        float angeToBlock = this.GetAngeToBlock(next_block, out_pos, dir);
                        if(angeToBlock > best_ang || best_block == null) {
                            best_block = next_block;
                            best_ang = angeToBlock;
                        }
                    }
                }
                this.CalcWayBlocks(best_block, out_pos, dir, dist);
            }
        }
    }

    /// <summary>
    /// Uses car_dir rather than the dir argument, so the branch choice follows the car's heading.
    /// </summary>
    private float GetAngeToBlock(AI_TrassaBlock block, Vector2 pos, Vector2 dir) {
        return nHelp.Dot(this.car_dir, (block.pos_out - pos).normalized);
    }

    /// <summary>
    /// Only bonuses still ahead on the current lap, with dist_to_start beyond complite_on_lap, are
    /// considered.
    /// </summary>
    private void BuildBonuses(AI_TrassaBlock block) {
        if(this.input.ai.isAiRacing()) {
            AI_Race race = this.input.ai.GetAiRacing();
            for(int i = 0; i < block.bonuses.Count; i++) {
                Bonus bonus = block.bonuses[i];
                if(race.complite_on_lap < bonus.dist_to_start) {
                    this.AddBonus(bonus);
                }
            }
        }
    }

    /// <summary>
    /// Shrinks ret_dist to the nearest wall hit along line_to_car; -1 means no limit, otherwise
    /// only hits closer than the given value count.
    /// </summary>
    private void isIntersection(LineVector2 line_to_car, Vector2 car_pos, ref float ret_dist) {
        Vector2 hit_point = Vector2.zero;
        for(int i = 0; i < this.line_count; i++) {
            if(this.lines[i].intersection(line_to_car, ref hit_point)) {
                float len = hVec2.FastLen(ref car_pos, ref hit_point);
                if(len < ret_dist || Mathf.Abs(ret_dist - -1f) < Mathf.Epsilon) {
                    ret_dist = len;
                }
            }
        }
    }

    private void AddBonus(Bonus bonus) {
        // Skips bonuses with time_hide above zero and those within 6 units of the lookahead point.
        if(bonus.time_hide > Mathf.Epsilon || hVec2.FastLen(ref this.car_pos_with_offset_by_speed, ref bonus.pos) < 6f)
            return;
        if (!isPrintDebug) {
            isPrintDebug = true;
            Debug.LogWarning("need imp it");
        }
        Vector2 dir_to_bonus = (nHelp.RayCastSphere(bonus.pos, max_radius_to_bonus, this.car_pos_with_offset_by_speed, this.car_dir) - this.car_pos).normalized;
        float dot = nHelp.Dot(this.dir_to, dir_to_bonus);
        // Rejects bonuses more than about 26 degrees off the previous pass's dir_to, since cos 26°
        // ≈ 0.9.
        if(dot < 0.9) {
            return;
        }
        int count = this.bonuses.Count;
        // Keeps one bonus per type, preferring the one with the smaller dist_to_start.
        for(int i = 0; i < count; i++) {
            Bonus other = this.bonuses[i];
            if(other.type == bonus.type) {
                if(other.dist_to_start > bonus.dist_to_start) {
                    this.bonuses[i] = bonus;
                }
                return;
            }
        }
        // Rejects the bonus if a wall along its direction is nearer than 80% of the distance to
        // move_to_row, e.g. a target 50 away and a wall at 30, which is under 40.
        float max_dist = 100f;
        LineVector2 line_to_car = new LineVector2(this.car_pos_with_offset_by_speed, this.car_pos_with_offset_by_speed + dir_to_bonus * max_dist);
        this.isIntersection(line_to_car, this.car_pos_with_offset_by_speed, ref max_dist);
        if(hVec2.FastLen(ref this.car_pos_with_offset_by_speed, ref this.move_to_row) * 0.8f > max_dist) {
            return;
        }
        // The score is the alignment, with 0.3 added for key bonuses so they are favored.
        bonus.temp_value_need = dot;
        if(bonus.type == Bonus.BonusType.BonusKey) {
            bonus.temp_value_need += 0.3f;
        }
        this.bonuses.Add(bonus);
    }

    /// <summary>
    /// Picks the collected bonus with the highest score, aims move_to at the point RayCastSphere
    /// returns for its 3-unit sphere, and records current race progress in dist_to_wanted.
    /// </summary>
    private void CaclWayToBonus() {
        if(this.input.ai.isAiRacing()) {
            AI_Race race = this.input.ai.GetAiRacing();
            int count = this.bonuses.Count;
            if(count > 0) {
                Bonus best = null;
                float best_value = 0f;
                for(int i = 0; i < count; i++) {
                    Bonus candidate = this.bonuses[i];
                    if(candidate.temp_value_need > best_value || best == null) {
                        best = candidate;
                        best_value = candidate.temp_value_need;
                    }
                }
                this.move_to = nHelp.RayCastSphere(best.pos, this.max_radius_to_bonus, this.car_pos_with_offset_by_speed, this.car_dir);
                best.dist_to_wanted = race.complite;
            }
        }
    }

    /// <summary>
    /// Appends a point and its cumulative path length, growing both lists together; e.g. (0,0),
    /// (3,4), (3,10) give lengths 0, 5 and 11.
    /// </summary>
    private void AddPoint(Vector2 point) {
        while(this.add_count_points >= this.points.Size()) {
            this.points_dist.Add(0f);
            this.points.Add(Vector2.zero);
        }
        if(this.add_count_points == 0) {
            this.points_dist[0] = 0f;
        } else {
            float dist = this.points_dist[this.add_count_points - 1];
            dist += Vector2.Distance(point, this.points[this.add_count_points - 1]);
            this.points_dist[this.add_count_points] = dist;
        }
        this.points[this.add_count_points] = point;
        this.add_count_points++;
    }

    /// <summary>
    /// Overwrites a reused slot when one exists, otherwise appends.
    /// </summary>
    private void AddUseBlock(AI_TrassaBlock block) {
        if(this.add_count_blocks >= this.use_blocks.Size()) {
            this.use_blocks.Add(block);
        } else {
            this.use_blocks[this.add_count_blocks] = block;
        }
        this.add_count_blocks++;
    }

    /// <summary>
    /// Draws the path in grey, a cyan mark at the lookahead point, the speed probe in red, the
    /// offset walls in black, the ray trace unless it was skipped, and a vertical line at move_to.
    /// </summary>
    private void DrawDebug() {
        if(this.add_count_points <= 1)
            return;
        Color color = new Color(0.4f, 0.4f, 0.4f);
        for(int i = 1; i < this.add_count_points; i++) {
            AI.DebugDrawLine(this.points[i - 1], this.points[i], color);
        }
        color = new Color(0f, 1f, 1f);
        Vector2 mark = this.car_pos_with_offset_by_speed + new Vector2(0.3f, 0.3f);
        AI.DebugDrawLine(mark, mark + new Vector2(0.3f, 0.3f), color);
        Vector2 from = this.car_pos_with_offset_by_speed;
        color = new Color(1f, 0f, 0f);
        for(int j = 0; j < this.max_speed_step_count; j++) {
            AI.DebugDrawLine(from, this.max_speed_points[j], color);
            from = this.max_speed_points[j];
        }
        color = new Color(0f, 0f, 0f);
        for(int k = 0; k < this.line_count; k++) {
            AI.DebugDrawLine(this.lines_offset[k].a, this.lines_offset[k].b, color);
        }
        if(!this.ignore_raytrace) {
            this.ray_trace.DrawDebug(this.car_pos_with_offset_by_speed);
        }
        Debug.DrawLine(this.move_to.xYz(0f) - new Vector3(0f, 5f, 0f), this.move_to.xYz(0f) + new Vector3(0f, 5f, 0f));
    }
}
