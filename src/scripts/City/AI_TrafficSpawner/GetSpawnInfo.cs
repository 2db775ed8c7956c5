/*
 * Picks a spawn position and rotation for AI traffic on the car or human blocks of the sectors
 * around the first camera, and answers lane queries for cars near a given point. GetSpawnInfo
 * stores the spawn type, user and distance limits in fields, then CalcBestPointInBlock and
 * IsValidBlock read them while sampling each nearby block, so those helpers only make sense inside
 * a GetSpawnInfo call. The direction queries use the same sector lookup with radius 150 and keep
 * only car blocks with at most two in plus out links, then match by direction, distance and side.
 * _sectors is overwritten by each lookup.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnHelper
{
    #region properties
    private float _usedMinDist;
    private float _usedMaxDist;
    List<Sector> _sectors;

    Vector3 averCarSize = new Vector3(2.5f, 1f, 3.5f);

    /// <summary>
    /// Distance from the camera of the best point accepted so far; -1 means none yet, which lets
    /// the first valid point through.
    /// </summary>
    float _bestPointDist;

    InputControl _user;

    ControlArray.Type _type;

    List<AI_TrassaBlock> sectorBlocks;

    #endregion
    /// <summary>
    /// Returns the valid sample point nearest to the first camera, or null when no sector or no
    /// point qualifies.
    /// </summary>
    public SpawnInfo GetSpawnInfo(float minDist, float maxDist, ControlArray.Type type)
    {
        Vector3? bestPointPos = null;
        Quaternion? bestPointRot = null;

        _type = type;

        _bestPointDist = -1;
        Vector2 xzSpawn = nHelp.xz(hCamera.firstCamGlobalPos);
        _sectors = SectorsXZ.me.GetSectorsByPosAndRadius(new Vector3(xzSpawn.x, 0, xzSpawn.y), 150);

        _user = InputControl.GetFirstUser();

        // The search center moves ahead by three times the user's velocity as reduced by nHelp.xz,
        // and the minimum distance grows by that offset; an offset of length 30 with minDist 40
        // makes _usedMinDist 70.
        if (_user && _user.current)
        {
            Vector2 xz = nHelp.xz(_user.current.body_linearW * 3);
            xzSpawn = xzSpawn + xz;
            _usedMinDist = minDist + xz.magnitude;
            _usedMaxDist = maxDist;
        }

        if (_sectors.Count == 0)
        {
            return null;
        }

        foreach (var _sector in _sectors)
        {
            // Car and police car types search car blocks; all other types search human blocks.
            sectorBlocks = IsCarSpawn(type) ? _sector.carBlocksSector : _sector.humanBlocksSector;
            foreach (var block in sectorBlocks)
            {
                // Only blocks whose in-to-out line passes within _usedMinDist of the shifted
                // center are sampled.
                if (IsNearBlock(xzSpawn, block))
                {
                    CalcBestPointInBlock(block, ref bestPointPos, ref bestPointRot);
                }
            }
        }

        if (!bestPointPos.HasValue || !bestPointRot.HasValue)
        {
            return null;
        }

        SpawnInfo spawnInfo = new SpawnInfo()
        {
            position = bestPointPos.Value,
            rotation = bestPointRot.Value
        };
        return spawnInfo;
    }
    /// <summary>
    /// Measures the distance from spawnNearOf to the point ClosesPoint returns on the block's
    /// in-to-out line.
    /// </summary>
    private bool IsNearBlock(Vector2 spawnNearOf, AI_TrassaBlock block)
    {
        Vector2 v2Projection = block.line_in_to_out.ClosesPoint(spawnNearOf);
        return (v2Projection - spawnNearOf).magnitude < _usedMinDist;
    }
    /// <summary>
    /// Gathers the car blocks of every sector within 150 of pos into one new AI_TrassaBlocks, with
    /// no filtering.
    /// </summary>
    public AI_TrassaBlocks GetCurrentBlocksBySector(Vector3 pos)
    {
        _sectors = SectorsXZ.me.GetSectorsByPosAndRadius(nHelp.xYz(pos), 150);
        AI_TrassaBlocks blocks = new AI_TrassaBlocks();
        foreach (Sector s in _sectors)
        {
            blocks.blocks.AddRange(s.carBlocksSector);
        }

        return blocks;
    }
    /// <summary>
    /// Returns the car block nearest to pos by center distance among those within 60 that run along
    /// dir, or against it when isCodir is false, and have at most two in plus out links; null if
    /// none.
    /// </summary>
    public AI_TrassaBlock CalcNearestCodirBlock(Vector3 pos, Vector3 dir, bool isCodir)
    {
        _sectors = SectorsXZ.me.GetSectorsByPosAndRadius(nHelp.xYz(pos), 150);
        AI_TrassaBlock bestBlock = null;

        foreach (var _sector in _sectors)
        {
            sectorBlocks = _sector.carBlocksSector;
            foreach (var block in sectorBlocks)
            {
                if (block.GetDistToCenter(pos) > 60)
                    continue;
                int inOut = CountInOutBlocks(block, true) + CountInOutBlocks(block, false);
                if (!IsCodirBlock(block, dir, isCodir))
                    continue;
                if (inOut > 2)
                    continue;
                if (bestBlock == null)
                    bestBlock = block;
                else
                {
                    if (bestBlock.GetDistToCenter(pos) > block.GetDistToCenter(pos))
                        bestBlock = block;
                }
            }
        }
        return bestBlock;
    }

    /// <summary>
    /// Searches from the block's midpoint for the nearest block running the opposite way.
    /// </summary>
    public AI_TrassaBlock TryToFindNotCodirtBlock(AI_TrassaBlock block)
    {
        Vector3 posCenter = ((block.pos_in3 + block.pos_out3) / 2f);
        return CalcNearestCodirBlock(posCenter, block.dir3, false);
    }
    /// <summary>
    /// Among codirectional car blocks whose centers lie within 20 of this block's midpoint and that
    /// have at most two links, keeps the one on the requested side with the largest center
    /// distance.
    /// </summary>
    public AI_TrassaBlock TryToFindNearLeftOrRightBlock(AI_TrassaBlock block, bool findLeftBlock)
    {
        if (block == null)
            return null;

        Vector3 posCenter = ((block.pos_in3 + block.pos_out3) / 2f);
        _sectors = SectorsXZ.me.GetSectorsByPosAndRadius(new Vector3(posCenter.x, 0, posCenter.z), 150);
        AI_TrassaBlock bestBlock = null;

        foreach (var _sector in _sectors)
        {
            sectorBlocks = _sector.carBlocksSector;
            foreach (var block2 in sectorBlocks)
            {
                if (block2.GetDistToCenter((block.pos_in3 + block.pos_out3) / 2f) > 20)
                    continue;
                int inOut = CountInOutBlocks(block2, true) + CountInOutBlocks(block2, false);
                if (!IsCodirBlock(block2, block.dir3, true))
                    continue;
                if (inOut > 2)
                    continue;
                if ((IsBlock2OnLeft(block, block2) && findLeftBlock) || (!IsBlock2OnLeft(block, block2) && !findLeftBlock))
                {
                    if (bestBlock == null)
                        bestBlock = block2;
                    else
                    {
                        if (bestBlock.GetDistToCenter(posCenter) < block2.GetDistToCenter(posCenter))
                            bestBlock = block2;
                    }
                }
            }
        }
        return bestBlock;
    }
    /// <summary>
    /// For unit directions the 0.97 threshold accepts angles up to about 14 degrees from dir, or
    /// from its reverse when isCodir is false.
    /// </summary>
    public static bool IsCodirBlock(AI_TrassaBlock block, Vector3 dir, bool isCodir)
    {
        float dot = Vector3.Dot(block.dir3, dir);
        return isCodir ? dot > 0.97f : dot < -0.97f;
    }
    /// <summary>
    /// Returns -1 for a null block, else the count of in or out links.
    /// </summary>
    public int CountInOutBlocks(AI_TrassaBlock block, bool inBlocks)
    {
        if (block == null)
            return -1;
        if (inBlocks)
            return block.in_blocks.Count;
        else
            return block.out_blocks.Count;

    }
    private bool IsBlock2OnLeft(AI_TrassaBlock block1, AI_TrassaBlock block2)
    {
        // A positive nHelp.Cross of the block direction and the vector between the two in points
        // is taken as left.
        Vector3 vDirBlocks = (block2.pos_in3 - block1.pos_in3).normalized;
        float signAngle = nHelp.Cross(block1.dir3, vDirBlocks);
        return signAngle > 0;
    }
    private bool IsForwardBlock(AI_TrassaBlock block, Vector3 pos)
    {
        Vector3 to = (_user.currentOrParent.body_dir - pos).normalized;
        float dot = Vector3.Dot(block.dir3, to);
        return dot < 0;
    }

    private bool IsCarSpawn(ControlArray.Type type)
    {
        switch (type)
        {
            case ControlArray.Type.Car:
            case ControlArray.Type.PoliceCar:
                return true;
            case ControlArray.Type.Human:
            case ControlArray.Type.Policeman:
                return false;
            default:
                // Unknown types are logged and treated as human traffic.
                Debug.LogError("Неправильный тип трафика: " + type);
                return false;
        }
    }
    /// <summary>
    /// Samples the block every 5 units from pos_in3; each point passing IsValidBlock replaces the
    /// best, and since IsValidBlock rejects points farther than _bestPointDist, the last accepted
    /// point is the nearest so far across all blocks. A block 12 long yields samples at 0, 5 and
    /// 10.
    /// </summary>
    private void CalcBestPointInBlock(AI_TrassaBlock block, ref Vector3? bestPointPos, ref Quaternion? bestPointRot)
    {
        Vector3 posHuman = hCamera.firstCamGlobalPos;
        for (float i = 0; i < block.dist3; i += 5)
        {
            Vector3 spawnPoint = block.pos_in3 + block.dir3 * i;
            float curDist2Point = Vector3.Distance(posHuman, spawnPoint);
            if (!IsValidBlock(curDist2Point, block, spawnPoint))
                continue;
            _bestPointDist = curDist2Point;
            bestPointPos = spawnPoint;
            bestPointRot = block.rot;
        }
    }

    /// <summary>
    /// Checks run in order: not closer than _usedMinDist, not farther than the current best, not
    /// beyond _usedMaxDist, a user with a controlled body, and an empty box around the point.
    /// </summary>
    private bool IsValidBlock(float curDist2Point, AI_TrassaBlock block, Vector3 spawnPoint)
    {
        if (curDist2Point < _usedMinDist)
            return false;
        if (curDist2Point > _bestPointDist && _bestPointDist > 0)
            return false;
        if (curDist2Point > _usedMaxDist)
            return false;
        if (!_user || !_user.currentOrParent)
            return false;
        Vector3 to = (_user.currentOrParent.body_pos - spawnPoint).normalized;
        // CheckBox takes half extents, so the test volume is 5 by 2 by 7, raised 0.6 and turned
        // along the block.
        if (Physics.CheckBox(spawnPoint + Vector3.up * 0.6f, averCarSize, Quaternion.FromToRotation(Vector3.forward, block.dir3), -131073))
            return false;
        // While the user drives a car with a z velocity above 10, points behind the user are
        // rejected: to points from the spawn point toward the user, so a positive dot with the
        // user's heading means the point lies behind.
        if (_user.currentOrParent is CarControl && _user.currentOrParent.body_linearW.z > 10)
        {
            if (Vector3.Dot(_user.currentOrParent.body_dir, to) > 0)
                return false;

            // With at least one star, police cars must also sit on a block heading against the
            // user's direction, so they come toward the player.
            if (_type == ControlArray.Type.PoliceCar && PoliceManager.me.Stars > 0)
            {
                Vector3 userDir = _user.currentOrParent.body_dir;
                return Vector3.Dot(block.dir3, userDir) < 0;
            }
        }
        return true;
    }
}


public class SpawnInfo
{
    internal Vector3 position;
    internal Quaternion rotation;
    internal bool lastBack;
}
