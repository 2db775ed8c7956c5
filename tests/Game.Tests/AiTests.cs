using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The AI's jobs (A1-A16) in the city of a game started as the player starts it: the traffic and police that
// the city lays (host Traffic) spawn around the player at home and live by their own brains.
public class AiTests : World
{
	readonly List<string> errors = new List<string>();

	public AiTests()
	{
		Debug.Logged += (text, type) => { if (type == LogType.Exception) errors.Add(text); };
	}

	PlayerControl Game(int frames = 150)
	{
		var player = CarWorld.Game();
		errors.Clear();
		EngineLoop.Frames(frames);
		return player;
	}

	void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

	static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

	static PlayerControl Walker() => All<AI_Human_Traffic>().First(h => h.enabled && !h.Input.ai.isPolice).Input.currentPlayer;

	static void Hit(Control victim, Control by, float damage)
	{
		var blow = new ImpactHandler.Data { type = ImpactHandler.Type.HandHit, pos = victim.body_pos + Vector3.up, dir = Vector3.forward, humanDamage = damage, who = WhoKill.Init(by), from = by };
		victim.body.GetComponent<ImpactHandler>().Impact(ref blow);
	}

	// A12: the player beats a passer-by near a patrolling officer: a star is raised, every officer stops being
	// traffic and hunts the player (police cars drive to him); an officer on foot walks up to him.
	[Fact]
	public void A12_PoliceChase_CrimeNearAPatrolRaisesAStarAndThePoliceCome()
	{
		var player = Game();
		var cops = All<AI_Police>();
		Assert.All(cops, c => Assert.Contains(c.CurrentState, new[] { PoliceState.IamTraffic, PoliceState.InCar }));
		var walker = Walker();
		walker.SetPosAndRot(player.body_pos + new Vector3(2, 0, 0), Quaternion.identity);
		EngineLoop.Frame();
		Hit(walker, player, 20);
		Assert.Equal(1, PoliceManager.me.Stars);
		EngineLoop.Frames(2);
		Assert.Same(player.transform, PoliceManager.me.Target);
		var onFoot = cops.First(c => !c.IsPoliceInCar());
		Assert.Equal(PoliceState.MoveToTarget, onFoot.CurrentState);
		Assert.All(cops.Where(c => c.IsPoliceInCar()), c => Assert.Equal(PoliceState.InCar, c.CurrentState));
		float from = (onFoot.BodyPos - player.body_pos).magnitude;
		EngineLoop.Frames(300);
		Assert.True((onFoot.BodyPos - player.body_pos).magnitude < from - 15);
		NoErrors();
	}
}
