using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The player's jobs (P1-P19) on a game started as the player starts it (World.Play): the user's human "Male"
// stands at home in the city; other humans come from the same pool.
public class PlayerTests : World
{
	readonly List<string> errors = new List<string>();

	public PlayerTests()
	{
		Debug.Logged += (text, type) => { if (type == LogType.Exception) errors.Add(text); };
	}

	// The game started as the player starts it; what went wrong before the player stood in the city is not ours.
	PlayerControl Game()
	{
		var player = Play();
		errors.Clear();
		return player;
	}

	void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

	// Another human from the people's pool, standing at pos (no input: nobody drives it).
	static PlayerControl Human(Vector3 pos)
	{
		var human = (PlayerControl)ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName("Male").control;
		human.SetPosAndRot(pos, Quaternion.identity);
		return human;
	}

	static ImpactHandler.Data Hit(ImpactHandler.Type type, Control from, Vector3 pos, float damage, float impulse = 0)
	{
		return new ImpactHandler.Data { type = type, pos = pos, dir = Vector3.forward, impVal = impulse, humanDamage = damage, who = WhoKill.Init(from), from = from };
	}

	// P1: the user's human wakes with its fists selected and a head, plays with root motion and is named for the
	// saves; a standing pedestrian of the map (tmp_init_human_traffic) gets its own AI that keeps it still; a
	// human given back to the pool hides its body far below the city.
	[Fact]
	public void P1_OnFootController_UserHumanWakesArmedAndPooledHumansHide()
	{
		var player = Game();
		Assert.IsType<PlayerWeaponeHand>(player.selectWeapone);
		Assert.True(player.GetComponent<PlayerHead>());
		Assert.True(player.animator.applyRootMotion);
		Assert.Equal("Male", PlayerControl.curPlayerPrefabName);

		var prefab = (PlayerControl)ControlLinks.human.links[0].file;
		prefab.tmp_init_human_traffic = true;
		var standing = UnityEngine.Object.Instantiate(prefab);
		prefab.tmp_init_human_traffic = false;
		Assert.Equal(InputControl.Type.Ai, standing.input.type);
		Assert.True(standing.input.ai.isHumanTraffic());

		var other = Human(player.body_pos + new Vector3(5, 0, 0));
		other.GetComponent<TrafficItem>().MoveToCache();
		Assert.False(other.gameObject.activeSelf);
		Assert.Equal(-5000, other.animator.transform.position.y);
		NoErrors();
	}

	// P2: W runs along the camera (move_y 4), with Shift it walks (move_y 1, slower), D turns the body to the
	// camera's right; a human dropped from 20 m flies (FlyDown 1, then 2 past -11.5 m/s) and lands on the ground.
	[Fact]
	public void P2_WalkRunFall_StickMovesTheBodyAndAnimatorAndAFallLands()
	{
		var player = Game();
		var start = player.body_pos;
		Input.SetKey(KeyCode.W, true);
		EngineLoop.Frames(50);
		Assert.Equal(4, player.animator.GetFloat("move_y"), 2);
		Assert.True(player.animator.GetBool("now_move"));
		float run = (player.body_pos - start).magnitude;
		Assert.True(Vector3.Dot(player.body_pos - start, player.cur_cam_dir * Vector3.forward) > run * 0.9f);
		Input.SetKey(KeyCode.LeftShift, true);
		EngineLoop.Frames(30);
		var walkStart = player.body_pos;
		EngineLoop.Frames(50);
		Assert.Equal(1, player.animator.GetFloat("move_y"), 2);
		Assert.True((player.body_pos - walkStart).magnitude < run / 2);
		Input.SetKey(KeyCode.LeftShift, false);
		Input.SetKey(KeyCode.W, false);
		Input.SetKey(KeyCode.D, true);
		EngineLoop.Frames(50);
		Input.SetKey(KeyCode.D, false);
		Assert.True(Quaternion.Angle(player.body_rot, player.cur_cam_dir * Quaternion.Euler(0, 90, 0)) < 30);

		player.SetPosAndRot(player.body_pos + new Vector3(0, 20, 0), player.body_rot);
		EngineLoop.Frames(30);
		Assert.Equal(1, player.animator.GetInteger("FlyDown"));
		EngineLoop.Frames(35);
		Assert.Equal(2, player.animator.GetInteger("FlyDown"));
		EngineLoop.Frames(60);
		Assert.InRange(player.body_pos.y, -1.1f, 0.2f);
	}
}
