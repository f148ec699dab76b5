/*
 * Drive the game through Host commands the way a player would, then check the HUD text, panels,
 * ball count, saved preferences and printed lines. Each test clears PlayerPrefs in its constructor
 * and builds a fresh Host, whose constructor empties the stubbed scene. Parallel runs are turned
 * off because the engine, PlayerPrefs, Console and the environment variable are all shared by the
 * whole process. Launch sets PLAY_GAMES_USER so the stub platform signs in only when a name is
 * given. Output captures what one command prints.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	public GameTests() => PlayerPrefs.DeleteAll();

	static Host Launch(string user = null)
	{
		Environment.SetEnvironmentVariable("PLAY_GAMES_USER", user);
		return new Host();
	}

	static int Balls => GameObject.FindGameObjectsWithTag("Ball").Length;

	static bool Unit(Quaternion q) => MathF.Abs(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w - 1) < 1e-4f;

	static string Output(Host host, string command)
	{
		var was = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		host.Run(command);
		Console.SetOut(was);
		return output.ToString();
	}

	[Fact]
	public void LaunchShowsTheHudSavesDefaultsAndAppliesTheSavedChoice()
	{
		var host = Launch();
		// After the three start frames, the HUD shows zero points, zero shots and a two-minute
		// clock.
		Assert.Equal(new[] { "000", "000", "02:00" }, new[] { host.Game.Points.text, host.Game.Shots.text, host.Game.Timeleft.text });
		Assert.True(PlayerPrefs.HasKey("IdBall"));
		Assert.True(host.Game.InitScreen.activeSelf);
		// The second Launch resets the scene but keeps PlayerPrefs, so these stored indexes are
		// applied: backboard 2 alone is active and the match ball is Balls[6].
		PlayerPrefs.SetInt("IdBackboard", 2);
		PlayerPrefs.SetInt("IdBall", 6);
		host = Launch();
		Assert.Equal(new[] { false, false, true }, Array.ConvertAll(host.Options.Backboards, b => b.activeSelf));
		Assert.Same(host.Options.Balls[6], host.Game.Ball);
	}

	[Fact]
	public void PlayHidesTheStartScreenSpawnsABallAndRunsTheClock()
	{
		var host = Launch();
		host.Run("play");
		Assert.False(host.Game.InitScreen.activeSelf);
		Assert.True(host.Game.Placar.activeSelf);
		Assert.Equal(1, Balls);
		Assert.Single(host.Game.Net.sphereColliders);
		Assert.True(Unit(GameObject.FindGameObjectsWithTag("Ball")[0].transform.rotation));
		host.Run("wait 1");
		// "wait 1" is 50 frames of 0.02 s, which takes one second off the clock.
		Assert.Equal("01:59", host.Game.Timeleft.text);
	}

	[Fact]
	public void AShotThrowsFromTheReleasePointAndBringsTheNextBall()
	{
		var host = Launch();
		host.Run("play");
		host.Run("shoot 0.1 0.8");
		// The expected text uses Vector3.ToString's format of at most two decimals.
		Assert.Equal("(4, 32, 65)", host.LastThrown.velocity.ToString());
		Assert.Equal("001", host.Game.Shots.text);
		// Right after the throw, the thrown ball is the only one. About 0.2 s later the next ball
		// has appeared, and within 15 s the thrown ball is gone from the scene.
		Assert.Equal(1, Balls);
		host.Run("wait 0.2");
		Assert.Equal(2, Balls);
		host.Run("wait 15");
		Assert.Equal(1, Balls);
		Assert.False(host.LastThrown.gameObject.activeInHierarchy);
	}

	[Fact]
	public void ABasketCountsOnceAndOnlyAfterBeforePoint()
	{
		var host = Launch();
		host.Run("play");
		host.Run("shoot 0 1");
		// Point alone scores nothing. Only the Point that follows BeforePoint counts, and it plays
		// the point_add animation, printed by the Animator stub.
		host.Run("hit Point");
		Assert.Equal("000", host.Game.Points.text);
		host.Run("hit BeforePoint");
		Assert.Contains("point_add", Output(host, "hit Point"));
		// A second Point after the basket leaves the score at 001.
		host.Run("hit Point");
		Assert.Equal("001", host.Game.Points.text);
		Assert.Equal(1, host.Game.NumberBallInRow);
	}

	[Fact]
	public void BouncesSoundAndAMissThatHitsTheFloorEndsTheStreak()
	{
		var host = Launch();
		host.Run("play");
		host.Run("shoot 0 1");
		host.Run("hit BeforePoint");
		host.Run("hit Point");
		// Net and floor sounds come from the ball's own AudioSource, and the rim sound from Aro's.
		Assert.Contains("sound: net from Ball0", Output(host, "hit Rede"));
		Assert.Contains("sound: rim from Aro", Output(host, "hit Aro"));
		Assert.Contains("sound: floor from Ball0", Output(host, "hit Chao"));
		// Hitting the floor after a basket keeps the streak. Later, a miss that touches Tabela
		// keeps it too, and only Chao resets it to 0.
		Assert.Equal(1, host.Game.NumberBallInRow);
		host.Run("wait 0.2");
		host.Run("shoot 0 1");
		host.Run("hit Tabela");
		Assert.Equal(1, host.Game.NumberBallInRow);
		host.Run("hit Chao");
		Assert.Equal(0, host.Game.NumberBallInRow);
	}

	[Fact]
	public void TheClockTurnsRedThenTheMatchEndsWithTheRateBoxAndTheNickPrompt()
	{
		var host = Launch();
		host.Run("play");
		// With 9 seconds left the clock text is red and the box is still hidden. Ten more seconds
		// pass the two-minute mark and the match ends.
		host.Run("wait 111");
		Assert.StartsWith("<#ff0000>00:0", host.Game.Timeleft.text);
		Assert.False(host.RateBox.Box.activeSelf);
		host.Run("wait 10");
		Assert.True(host.Game.stopTime);
		Assert.True(host.RateBox.Box.activeSelf);
		Assert.True(host.Game.Nick.activeSelf);
	}

	[Fact]
	public void PauseHoldsTheClockUntilResumed()
	{
		var host = Launch();
		host.Run("play");
		host.Run("wait 1");
		host.Run("pause");
		// Pause sets timeScale to 0, so deltaTime is 0 and the five seconds do not count.
		host.Run("wait 5");
		Assert.Equal("01:59", host.Game.Timeleft.text);
		host.Run("pause");
		host.Run("wait 1");
		Assert.Equal("01:58", host.Game.Timeleft.text);
	}

	[Fact]
	public void PlayAgainResetsTheMatch()
	{
		var host = Launch();
		host.Run("play");
		host.Run("shoot 0 1");
		host.Run("wait 121");
		host.Run("again");
		Assert.True(host.Game.InitScreen.activeSelf);
		Assert.Equal(new[] { "000", "000" }, new[] { host.Game.Points.text, host.Game.Shots.text });
		Assert.Equal(0, Balls);
		// The next "play" destroys the previous match's interstitial ad, which the ad stub prints.
		Assert.Contains("ad: InterstitialAd YOUR_INTERSTITIAL_AD_UNIT_ID destroyed", Output(host, "play"));
		host.Run("wait 1");
		Assert.Equal("01:59", host.Game.Timeleft.text);
	}

	[Fact]
	public void TheRateBoxShowsUntilRatedAndTheRateButtonAlwaysShowsIt()
	{
		var host = Launch();
		host.Run("play");
		host.Run("wait 121");
		Assert.True(host.RateBox.Box.activeSelf);
		// Rating stores the flag in PlayerPrefs, so the next match end skips the box. A bare
		// "rate" still forces it open.
		Assert.Contains("open url: market://", Output(host, "rate yes"));
		Assert.False(host.RateBox.Box.activeSelf);
		host.Run("again");
		host.Run("play");
		host.Run("wait 121");
		Assert.False(host.RateBox.Box.activeSelf);
		host.Run("rate");
		Assert.True(host.RateBox.Box.activeSelf);
		host.Run("rate later");
		Assert.False(host.RateBox.Box.activeSelf);
	}

	/// <summary>
	/// Each basket is a shot, BeforePoint then Point, and 0.2 s so that the next ball is in place.
	/// </summary>
	static void Baskets(Host host, int count)
	{
		for (int i = 0; i < count; i++)
		{
			host.Run("shoot 0 1");
			host.Run("hit BeforePoint");
			host.Run("hit Point");
			host.Run("wait 0.2");
		}
	}

	/// <summary>
	/// A miss is a shot that only hits the floor, which ends the streak.
	/// </summary>
	static void Miss(Host host)
	{
		host.Run("shoot 0 1");
		host.Run("hit Chao");
		host.Run("wait 0.2");
	}

	static string PreviewAfter(Host host, string command)
	{
		host.Run(command);
		return host.PreviewBall.name;
	}

	[Fact]
	public void WithoutSignInNothingIsReportedAndOnlyTheFirstItemsCanBeChosen()
	{
		var host = Launch();
		host.Run("play");
		// Five baskets unlock nothing without sign-in. Ball, backboard and background stay at
		// index 0 in both directions, and showing achievements prints nothing.
		Baskets(host, 5);
		host.Run("wait 121");
		host.Run("again");
		host.Run("options");
		Assert.True(Unit(host.PreviewBall.transform.rotation));
		Assert.Equal(new[] { "Ball0", "Ball0" }, new[] { PreviewAfter(host, "ball 1"), PreviewAfter(host, "ball -1") });
		Assert.True(Unit(host.PreviewBall.transform.rotation));
		host.Run("backboard 1");
		host.Run("background -1");
		Assert.True(host.Options.Backboards[0].activeSelf && host.Options.Backgrounds[0].activeSelf);
		Assert.Equal("", Output(host, "achievements"));
	}

	[Fact]
	public void AStreakAndPointsUnlockTheirBallsAndLockedOnesAreSkippedBothWays()
	{
		var host = Launch("ace");
		host.Run("play");
		// The score is 5 + 5 × 3 = 20, hence "020". Moving forward from Ball0 gives Ball1, then
		// Ball3 (skipping the locked Ball2), then wraps to Ball0. One step back from Ball0 gives
		// Ball3.
		Baskets(host, 5);
		for (int i = 0; i < 5; i++)
		{
			Miss(host);
			Baskets(host, 3);
		}
		Assert.Equal("020", host.Game.Points.text);
		host.Run("wait 121");
		host.Run("again");
		host.Run("options");
		Assert.Equal(new[] { "Ball1", "Ball3", "Ball0", "Ball3" },
			new[] { PreviewAfter(host, "ball 1"), PreviewAfter(host, "ball 1"), PreviewAfter(host, "ball 1"), PreviewAfter(host, "ball -1") });
		Assert.Equal("achievements: YOUR_ACHIEVEMENT_ID_BALL_1 (completed), YOUR_ACHIEVEMENT_ID_BALL_3 (completed)",
			Output(host, "achievements").Trim());
	}

	[Fact]
	public void TheSavedTwoXBallPlaysTheNextMatchAndCancelRestoresTheSavedChoice()
	{
		var host = Launch("ace");
		host.Run("play");
		// After sixty baskets, one step back from Ball0 wraps to Ball6 and shows the 2x badge.
		// Save stores that choice. Cancel restores the saved background 0 and hides the preview.
		// The next match plays Ball6, worth 2 per basket.
		Baskets(host, 60);
		host.Run("wait 121");
		host.Run("again");
		host.Run("options");
		Assert.Equal("Ball6", PreviewAfter(host, "ball -1"));
		Assert.True(host.Options.DoisX.activeSelf);
		host.Run("save");
		host.Run("options");
		host.Run("background 1");
		Assert.True(host.Options.Backgrounds[1].activeSelf);
		host.Run("cancel");
		Assert.True(host.Options.Backgrounds[0].activeSelf);
		Assert.Null(host.PreviewBall);
		host.Run("play");
		Baskets(host, 1);
		Assert.Equal("002", host.Game.Points.text);
	}

	[Fact]
	public void TheScalerShrinksTheRateBoxWithinItsParentAndOtherwiseKeepsScaleOne()
	{
		var host = Launch();
		var box = (RectTransform)host.RateBox.Box.transform;
		host.Run("rate");
		Assert.Equal(1, box.localScale.x);
		// Host builds an 800 by 600 canvas, and 800/1000 is the 0.8 asserted. Without a parent the
		// scale goes back to 1.
		box.rect = new Rect { width = 1000, height = 500 };
		host.Run("wait 0.02");
		Assert.Equal(0.8f, box.localScale.x, 0.0001f);
		box.SetParent(null);
		host.Run("wait 0.02");
		Assert.Equal(1, box.localScale.x);
	}
}
