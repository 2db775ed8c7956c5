/*
 * Follows a chain of up to five consecutive traffic blocks that begins at the block under the
 * agent. It returns a point a given distance ahead along that chain. The current block is kept
 * while the agent stays within 3 units of it. Failing that, the next block, then any chain block
 * within 3 units, and finally a sector scan are tried. move_to keeps its last value whenever
 * nothing new is found.
 */
using System.Collections.Generic;
using UnityEngine;

internal class CalcWayBlocks {
    InputControl input;

    // куда двигаться
    Vector2 car_pos;
    Vector2 car_dir;

    internal Vector2 move_to;

    internal AI_TrassaBlock curBlock;

    internal List<AI_TrassaBlock> nearBlocks = new List<AI_TrassaBlock>();
    float _lastTimeCalcBlocks;
    List<AI_TrassaBlock> _sectorBlocks;

    float _lastTimeCalcUpdate;


    internal CalcWayBlocks(InputControl setInput) {
        input = setInput;
    }


    /// <summary>
    /// No change is made if the AI has no block data, and the previous move_to is returned.
    /// </summary>
    internal Vector2 Caclulate(Vector2 by_pos, Vector2 by_dir, float needOffset) {
        if (input.ai.HasBlocks()) {

            car_dir = by_dir;
            car_pos = by_pos;

            if (curBlock != null) {
                // Drifting more than 3 units sideways from the current block tries its successor.
                // A null result forces the searches below.
                if (curBlock.PerpendicularDist(car_pos) > 3f) {
                    curBlock = TryToGetNewCurBlockInNearBlocks();
                }
            }

            if (curBlock == null) {
                if (nearBlocks.Count > 0) {
                    foreach (var aB in nearBlocks) {
                        if (aB.PerpendicularDist(car_pos) <= 3) {
                            curBlock = aB;
                            AddBlocksToNearBlock(curBlock);

                            break;
                        }
                    }
                }
            }

            if (curBlock == null) {
                FindCurBlokInSectorsBlocks();
            }

            UpMoveTo(needOffset);
        }

        return move_to;
    }

    /// <summary>
    /// The successor must lie within 4 units, a looser limit than the 3 that releases the current
    /// block, so a hand-over near a joint is accepted.
    /// </summary>
    AI_TrassaBlock TryToGetNewCurBlockInNearBlocks() {
        AI_TrassaBlock c_t = null;
        if (curBlock != null) {
            c_t = curBlock.NextForTraffic(car_pos, car_dir);
        }

        if (c_t == null) {
            return null;
        }

        if (c_t.PerpendicularDist(car_pos) >= 4) {
            return null;
        }

        AddBlocksToNearBlock(c_t);

        return c_t;
    }

    /// <summary>
    /// Drops the front block and refills to five by extending from the current last entry. The
    /// block argument is only reused as the loop variable. Nothing happens on an empty chain.
    /// </summary>
    void AddBlocksToNearBlock(AI_TrassaBlock block) {
        if (nearBlocks.Count == 0) {
            return;
        }

        nearBlocks.RemoveAt(0);

        while (nearBlocks.Count < 5 && nearBlocks.Count > 0) {
            block = nearBlocks[nearBlocks.Count - 1].NextForTraffic(car_pos, car_dir);
            if (block == null) {
                return;
            }
            nearBlocks.Add(block);
        }
    }

    /// <summary>
    /// Walks the chain, using up the offset. The first block counts only from the agent's
    /// perpendicular foot to its exit, and later blocks count their whole length. Example: offset
    /// 10, first remaining 3, second length 5, third length 6, gives third.pos_in + dir·2. A chain
    /// shorter than the offset leaves move_to unchanged.
    /// </summary>
    void UpMoveTo(float needOffset) {
        for (int i = 0; i < nearBlocks.Count; i++) {
            AI_TrassaBlock b = nearBlocks[i];
            float temp_dist = 0;

            if (i == 0) {

                Vector2 offset_per = b.Perpendicular(car_pos);
                temp_dist = (b.pos_out - offset_per).magnitude;

                if (needOffset < temp_dist) {
                    move_to = offset_per + b.dir * needOffset;
                    return;
                }
            }
            else {
                temp_dist = b.dist;

                if (needOffset < temp_dist) {
                    move_to = b.pos_in + b.dir * needOffset;
                    return;
                }
            }

            needOffset -= temp_dist;
        }
    }

    /// <summary>
    /// The throttle limits the sector scan to one per 1000 on the nTime.Ms clock. The chain is
    /// cleared and rebuilt from whatever block is found, even when none is.
    /// </summary>
    void FindCurBlokInSectorsBlocks() {
        if ((nTime.Ms - _lastTimeCalcBlocks) < 1000) {
            return;
        }

        _lastTimeCalcBlocks = nTime.Ms;
        float dist_from_block = 0;

        nearBlocks.Clear();

        var posCar3 = new Vector3(car_pos.x, 0, car_pos.y);
        var pp = input.ai.GetSectorsWithBlocks(posCar3, 150);

        if (pp != null && pp.Count > 0) {
            {
                curBlock = NearBlockByPerpInSectors(pp, car_pos, car_dir, ref dist_from_block);
            }
        }

        CalcBlocks(curBlock, 10, 0);
    }

    /// <summary>
    /// Picks block lists by traffic type, car or human, and skips sectors without one. Blocks
    /// pointing against the heading, with a negative dot product, are ignored. The closest by
    /// perpendicular distance wins. The ret == null test accepts the first candidate, since the
    /// caller passes 0 in retDist.
    /// </summary>
    internal AI_TrassaBlock NearBlockByPerpInSectors(IEnumerable<Sector> sectors, Vector2 point, Vector2 dir,
  ref float retDist) {

        AI_TrassaBlock ret = null;
        foreach (Sector s in sectors) {
            {
                _sectorBlocks = null;
                if (input.ai.isCarTraffic()) {
                    _sectorBlocks = s.carBlocksSector;
                }
                else if (input.ai.isHumanTraffic()) {
                    _sectorBlocks = s.humanBlocksSector;
                }

                if (_sectorBlocks == null) {
                    continue;
                }
            }

            foreach (AI_TrassaBlock tB in _sectorBlocks) {
                if (nHelp.Dot(tB.dir, dir) >= 0) {
                    float curDist = tB.PerpendicularDist(point);
                    if (curDist < retDist || ret == null) {
                        retDist = curDist;
                        ret = tB;
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Follows each block's successor along its own direction. The chain is bounded only by the
    /// count of five or a missing successor.
    /// </summary>
    void CalcBlocks(AI_TrassaBlock block, float maxDist, float curDist = 0) {
        if (block == null) { return; }
        nearBlocks.Add(block);
        while (nearBlocks.Count < 5) {
            block = block.NextForTraffic(car_pos, block.dir);
            if (block == null) { break; }
            nearBlocks.Add(block);
            curDist += block.dist;
        }
    }

    /// <summary>
    /// The current block is drawn magenta and the others red, raised half a unit above the ground.
    /// </summary>
    internal void DrawDebug() {
        Color c = new Color(1, 0, 0, 1);
        Color ce = new Color(1, 0, 1, 1);
        Vector3 offset = new Vector3(0, 0.5f, 0);
        for (int i = 0; i < nearBlocks.Count; i++) {
            if (curBlock != nearBlocks[i]) {
                Debug.DrawLine(nearBlocks[i].pos_in3 + offset, nearBlocks[i].pos_out3 + offset, c);
            }
            else {
                Debug.DrawLine(nearBlocks[i].pos_in3 + offset, nearBlocks[i].pos_out3 + offset, ce);
            }
        }
    }
}
