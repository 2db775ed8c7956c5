/*
 * Builds and queries a graph of track segments (AI_TrassaBlock), one block per pair of connected
 * waypoints. Init clears the old blocks and walks the waypoint graph depth-first, starting from
 * the track start or from every traffic start, and links each block to its predecessors and
 * successors. MarkBlocksByDist flags the blocks near a lap distance. For non-traffic callers,
 * UnderBlock and FindByPerpendicular consider only flagged blocks, so marking must run before
 * those lookups. The distance queries map a 2D position to a distance from the start by adding the
 * position's offset to a block's entry distance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class AI_TrassaBlocks
{
	internal void DestroySelf(){
		Clear();
	}
	internal void MarkForSelectBackAll(){
		for(int i = 0; i < blocks.Count; i++){
			blocks[i].is_mark_by_dist_to_player = false;
		}
	}
	private float GetAllDist(){
		return blocks.Sum(b => b.dist);
	}
	internal void Init(AI_Trassa trassa){
		Clear();
		// Offset per track type: 2.0 for Max, 1.0 for Traffic and 0.5 for every other type.
		use_offset_for_bloks = trassa.type == AI_Trassa.Type.Max ? 2.0f : trassa.type == AI_Trassa.Type.Traffic ? 1.0f : 0.5f;
		if (trassa.type == AI_Trassa.Type.Traffic || trassa.type == AI_Trassa.Type.Pedestrian)
		{
			for (int i = 0; i < trassa.traffic_ids.Count; i++)
			{
				WayPoint start_wp = trassa.traffic_ids[i];
				if (start_wp != null)
					Build(start_wp, null);
			}
		}
		else
		{
			if(trassa.start_id)
				Build(trassa.start_id, null);
		}
	}
	internal void DrawDebug(){
		for(int i = 0; i < blocks.Count; i++){
			blocks[i].DrawDebug(true);
		}
	}
	/// <summary>
	/// Flags the block that contains complit_on_lap, plus every block whose center lies from 100
	/// before to 150 after it. On a circuit the window wraps: with all_dist 1000 and complit_on_lap
	/// 50, the start becomes 950 and the end 200, so start &gt; end and blocks beyond 950 or before
	/// 200 are taken. On a sprint the start is clamped to 0 and the end is left past all_dist.
	/// </summary>
	internal void MarkBlocksByDist(float complit_on_lap, AI_Trassa trassa)
	{
		float dist_start = complit_on_lap - 100;
		float dist_end   = complit_on_lap + 150;
		if(dist_start < 0){
			if (trassa.isSprint()) dist_start = 0;
			else dist_start = trassa.all_dist - Mathf.Abs(dist_start);
		}
		if (dist_end > trassa.all_dist){
			if(!trassa.isSprint()) dist_end = dist_end - trassa.all_dist;
		}
		if(dist_start > dist_end){
			for(int i = 0; i < blocks.Count; i++){
				AI_TrassaBlock b = blocks[i];
				if (b.isDistInside(complit_on_lap))
				{
					b.is_mark_by_dist_to_player = true;
					continue;
				}
				float b_dist = b.center_dist_of_start;
				b.is_mark_by_dist_to_player = (b_dist > dist_start || b_dist < dist_end);
			}
		}else{
			for(int i = 0; i < blocks.Count; i++){
				AI_TrassaBlock b = blocks[i];
				if (b.isDistInside(complit_on_lap))
				{
					b.is_mark_by_dist_to_player = true;
					continue;
				}
				float b_dist = b.center_dist_of_start;
				b.is_mark_by_dist_to_player = (b_dist > dist_start && b_dist < dist_end);
			}
		}
	}
	internal AI_TrassaBlock UnderBlock(bool it_is_trassic, Vector2 point, Vector2 dir, out int block_on_count, out bool is_out_block){
		AI_TrassaBlock block_ret = null;
		is_out_block = false;
		block_on_count = 0;
		for(int i = 0; i < blocks.Count; ++i){
			AI_TrassaBlock block = blocks[i];
			// Traffic callers test every block, and other callers test only the blocks flagged by
			// MarkBlocksByDist.
			if( (block.is_mark_by_dist_to_player || it_is_trassic) && block.quad.Intersection(point)){
				block_on_count += 1;
				if(block_ret == null){
					block_ret = block;
				}else{
					// When several blocks overlap the point, the one whose direction best matches
					// dir is kept. A block that ends at a stop waypoint scores 0, and ties keep
					// the earlier block.
					float block_m  = Vector2.Dot(block_ret.dir, dir) * (block_ret.wp_out_stop ? 0 : 1);
					float nblock_m = Vector2.Dot(block.dir, dir) * (block.wp_out_stop ? 0 : 1);
					if(nblock_m > block_m) block_ret = block;
				}
			}
		}
		// The point is inside no eligible block, so the nearest block by perpendicular distance is
		// returned and the result is reported as outside.
		if(block_ret == null){
			block_ret = FindByPerpendicular(point, it_is_trassic);
			is_out_block = true;
		}
		return block_ret;
	}
	internal float GetDistByPos(Vector2 pos, bool canFindByPerpendicular = false)
	{
		AI_TrassaBlock block = Intersecion(pos);
		// Distance is the block's entry-waypoint distance plus the straight distance from its
		// entry point; for example, an entry distance of 120 with the point 5 units in gives 125.
		if (block != null)
			return block.wp_in_dist + (block.pos_in-pos).magnitude;
		if (!canFindByPerpendicular)
			return 0;
		return FindByPerpendicular(pos);
	}
	private AI_TrassaBlock GetBlockByDist(float dist)
	{
		int len = blocks.Count;
		for(int i = 0; i< len; i++){
			AI_TrassaBlock b = blocks[i];
			if(dist >= b.wp_in_dist && dist <= b.wp_out_dist)
				return b;
		}
		return null;
	}
	private AI_TrassaBlock GetBlockByOffset(float offset)
	{
		float cur_dist = 0;
		for(int i = 0; i< blocks.Count; i++){
			AI_TrassaBlock b = blocks[i];
			if(cur_dist + b.dist > offset){
				Debug.Log("Look in to this");
				offset = cur_dist + b.dist - offset;
				return b;
			}
			cur_dist += b.dist;
		}
		return blocks[0];
	}
	private AI_TrassaBlock Intersecion(Vector2 point)
	{
		int len = blocks.Count;
		for(int i=0;i<len;++i){
			AI_TrassaBlock block = blocks[i];
			if(block.quad.Intersection(point))
				return block;
		}
		return null;
	}
	internal AI_TrassaBlock NearByPerpendicular(Vector2 point, Vector2 dir, ref float retDist){
		AI_TrassaBlock retBlock = null;
		for(int i = 0; i < blocks.Count; ++i){
			AI_TrassaBlock block = blocks[i];
			// Blocks facing against dir (negative dot) are skipped. retDist carries the best
			// distance so far, but the first accepted block is always taken, whatever retDist
			// held.
			if (nHelp.Dot(block.dir, dir) < 0) continue;
			float dist = block.PerpendicularDist(point);
			if(dist < retDist || retBlock == null){
				retDist = dist;
				retBlock = block;
			}
		}
		return retBlock;
	}
	internal AI_TrassaBlock FindByPerpendicular(Vector2 point, bool it_is_traffic)
	{
		AI_TrassaBlock nb = null;
		float min_dist = 0;
		int len = blocks.Count;
		for(int i=0;i<len;++i){
			AI_TrassaBlock block = blocks[i];
			if(!it_is_traffic && !block.is_mark_by_dist_to_player) continue;
			float dist = block.PerpendicularDist(point);
			if(dist < min_dist || nb == null){
				min_dist = dist;
				nb = block;
			}
		}
		return nb;
	}
	internal float FindByPerpendicular(Vector2 point)
	{
		AI_TrassaBlock nb = null;
		float min_dist = 0;
		int len = blocks.Count;
		Vector2 found_per_point = Vector2.zero;
		for(int i=0;i<len;++i){
			AI_TrassaBlock block = blocks[i];
			Vector2 per_point = block.Perpendicular(point);
			float dist = (per_point-point).magnitude;
			if(dist < min_dist || nb == null){
				min_dist = dist;
				nb = block;
				found_per_point = per_point;
			}
		}
		if(nb == null)
			return 0;
		// Uses the same measure as GetDistByPos, but measures to the foot of the perpendicular on
		// the nearest block rather than to the point itself. With no blocks it returns 0.
		return nb.wp_in_dist + (nb.pos_in-found_per_point).magnitude;
	}
	internal void Build(WayPointsBinary.Item wp, AI_TrassaBlock from_block, WayPointsBinary.Item[] items)
	{
		if (wp == null)
		{
			return;
		}
		for (int i = 0; i < wp.connect_to.Length; i++)
		{
			int i_index = wp.connect_to[i];
			var next_wp = items[i_index];
			if (next_wp != null)
			{
				AI_TrassaBlock block = GetBlock(wp, next_wp);
				// A block that already exists for this pair is reused and not walked again, which
				// stops the recursion on looped waypoint graphs. It is still linked to from_block,
				// so branches that merge get connected.
				if (block == null)
				{
					block = new AI_TrassaBlock(this, wp, next_wp, 0);
					blocks.Add(block);
					Build(next_wp, block, items);
				}
				if (from_block != null)
				{
					block.in_blocks.Add(from_block);
					from_block.out_blocks.Add(block);
				}
			}
		}
	}
	/// <summary>
	/// Same depth-first walk as the binary overload, over WayPoint references instead of indexed
	/// items.
	/// </summary>
	private void Build(WayPoint wp, AI_TrassaBlock from_block)
	{
		if (wp == null) return;
		for (int i = 0; i < wp.connect_to.Count; i++)
		{
			WayPoint n_wp = wp.connect_to[i];
			if (n_wp != null)
			{
				AI_TrassaBlock block = GetBlock(wp, n_wp);
				if (block == null)
				{
					block = new AI_TrassaBlock(this, wp, n_wp, 0);
					blocks.Add(block);
					Build(n_wp, block);
				}
				if (from_block != null)
				{
					block.in_blocks.Add(from_block);
					from_block.out_blocks.Add(block);
				}
			}
		}
	}
	private AI_TrassaBlock GetBlock(WayPointsBinary.Item w_in, WayPointsBinary.Item w_out){
		for(int i = 0; i < blocks.Count; i++){
			var b = blocks[i];
			if(b.wp_in_binary == w_in && b.wp_out_binary == w_out)
				return b;
		}
		return null;
	}
	private AI_TrassaBlock GetBlock(WayPoint w_in, WayPoint w_out){
		for(int i = 0; i < blocks.Count; i++){
			AI_TrassaBlock b = blocks[i];
			if(b.wp_in == w_in && b.wp_out == w_out)
				return b;
		}
		return null;
	}
	private void Clear()
	{
		for (int i = 0; i < blocks.Count; i++)
			blocks[i].Destroy();
		blocks.Clear();
	}
	/// <summary>
	/// Every block built from the waypoint graph. Lookups scan it in order, so earlier blocks win
	/// ties.
	/// </summary>
	internal List<AI_TrassaBlock> blocks = new List<AI_TrassaBlock>();
	internal float use_offset_for_bloks = 0.5f;
}
