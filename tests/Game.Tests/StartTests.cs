using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start (jobs S1, S3): from the first scene to the player walking in the city, and the game clock's pause.
public class StartTests : World
{
	[Fact]
	public void S1_Boot_ReachesMisc_AndNuligineDrivesThePlayerWalkingInTheCity()
	{
		var main = Boot();
		Assert.Equal("Misc", SceneManager.GetActiveScene().name);
		Assert.True(main);
		Assert.Equal(Time.time * 1000, nTime.GameThisFrame);
		Assert.True(MenuEsc.me);

		var player = Play();
		Assert.True(player);
		Assert.False(MenuEsc.me);
		Assert.Equal(City.home.x, player.body_pos.x, 1);
		Assert.Equal(0, player.body_pos.y, 1);

		Vector3 from = player.body_pos;
		Hold(KeyCode.W, 50);
		Assert.True(player.body_pos.z > from.z + 3);
		Assert.Equal(0, player.body_pos.y, 1);
	}

	[Fact]
	public void S3_GameClock_PausesWhileNuligineIsPausedOrTheMenuIsOpen_AndResumes()
	{
		var main = Boot();
		Play();
		Assert.Equal(1f, Time.timeScale);

		main.isPaused = true;
		EngineLoop.Frame();
		Assert.Equal(0f, Time.timeScale);
		float stopped = Time.time;
		EngineLoop.Frames(5);
		Assert.Equal(stopped, Time.time);

		main.isPaused = false;
		EngineLoop.Frame();
		Assert.Equal(1f, Time.timeScale);

		Hold(KeyCode.Escape, 1);
		Assert.True(MenuEsc.me);
		Assert.Equal(0f, Time.timeScale);
		Hold(KeyCode.Escape, 1);
		Assert.False(MenuEsc.me);
		Assert.Equal(1f, Time.timeScale);
	}
}
