/*
 * Tests of the ranking flow, each driving the game through a Host with text commands against a
 * RankingServer on a local port. The constructor clears PlayerPrefs, starts the server on a free
 * loopback port and publishes that URL in RANKING_URL. Dispose stops the server and clears both
 * environment variables, so every test starts from empty state. Match plays one launch's match;
 * Rows flattens the ranking for assertions.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class RankingTests : IDisposable
{
	readonly RankingServer server;

	public RankingTests()
	{
		// Clearing first keeps a nick, id or score saved by an earlier test out of this one.
		PlayerPrefs.DeleteAll();
		var url = FreeUrl();
		server = new RankingServer(url);
		Environment.SetEnvironmentVariable("RANKING_URL", url);
	}

	/// <summary>A loopback address that nothing listens on.</summary>
	static string FreeUrl()
	{
		// Port 0 makes the OS pick an unused port; stopping the listener leaves the URL free for
		// whoever binds next.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		var url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
		free.Stop();
		return url;
	}

	public void Dispose()
	{
		server.Stop();
		Environment.SetEnvironmentVariable("RANKING_URL", null);
		Environment.SetEnvironmentVariable("PLAY_GAMES_USER", null);
	}

	/// <summary>A new launch plays a match, scoring one basket or none.</summary>
	static Host Match(bool basket, Host host = null)
	{
		host ??= new Host();
		host.Run("play");
		host.Run("shoot 0 1");
		if (basket)
		{
			host.Run("hit BeforePoint");
			host.Run("hit Point");
		}
		host.Run("wait 121");
		return host;
	}

	/// <summary>
	/// Each row reads "number nick points", with " me" appended on the player's own row.
	/// </summary>
	static string[] Rows(Host host) => host.Rows.Select(r =>
		$"{Host.Cell(r, "number")} {Host.Cell(r, "nick")} {Host.Cell(r, "points")}{(r == host.PlayerRow ? " me" : "")}").ToArray();

	[Fact]
	public void ANickIsRegisteredAndTheRankingMarksThePlayer()
	{
		Match(true).Run("nick bob");
		// With local prefs wiped, the next launch acts as a new player while bob stays on the
		// server.
		PlayerPrefs.DeleteAll();
		var host = Match(false);
		host.Run("nick");
		Assert.True(host.Game.Nick.activeSelf);
		Assert.False(PlayerPrefs.HasKey("nick"));
		var url = host.Game.urlWS;
		// An address nothing listens on makes the nick send fail, so the panel stays open and
		// nothing is saved.
		host.Game.urlWS = FreeUrl();
		host.Run("nick ace");
		Assert.True(host.Game.Nick.activeSelf && host.Game.SendNickButton.interactable);
		Assert.False(host.Game.Ranking.activeSelf || PlayerPrefs.HasKey("nick"));
		host.Game.urlWS = url;
		host.Run("nick ace");
		Assert.False(host.Game.Nick.activeSelf);
		Assert.True(host.Game.Ranking.activeSelf);
		Assert.Equal(new[] { "1 bob 1", "2 ace 0 me" }, Rows(host));
		Assert.Equal(0.5f, host.Game.ScrollRanking.verticalNormalizedPosition);
	}

	[Fact]
	public void TheNextMatchKeepsTheBestScoreAndSendsTheEditedNick()
	{
		var host = Match(true);
		host.Run("nick ace");
		host.Run("edit");
		Assert.Equal("ace", host.Game.InputNick.text);
		host.Run("nick ace2");
		Assert.Equal("ace2", Host.Cell(host.PlayerRow, "nick"));
		host.Run("again");
		Match(false, host);
		Assert.False(host.Game.Nick.activeSelf);
		Assert.Equal(new[] { "1 ace2 1 me" }, Rows(host));
	}

	[Fact]
	public void ASignedInPlayersAccountIsRestoredAtLaunch()
	{
		Environment.SetEnvironmentVariable("PLAY_GAMES_USER", "ace@play");
		Match(true).Run("nick ace");
		PlayerPrefs.DeleteAll();
		// A new Host with empty prefs must restore nick, id and score from the server for the
		// signed-in user.
		new Host();
		Assert.Equal(("ace", 1, 1), (PlayerPrefs.GetString("nick"), PlayerPrefs.GetInt("id"), PlayerPrefs.GetInt("pontos")));
	}
}
