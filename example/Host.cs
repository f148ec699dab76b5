// Does the engine's part for the game: builds the scene that the scripts expect (blank placeholders for
// the art), runs frames of 0.02 s, and turns typed commands into the player's clicks and drags and the
// ball's hits.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZendaTra;

public class Host
{
	/// <summary>
	/// Length of one frame in seconds. Frames turns a duration into a count of these, so "wait 1"
	/// runs 50 frames and "wait 0.2" runs 10.
	/// </summary>
	public const float Step = 0.02f;
	public readonly gameController Game;
	public readonly optionsController Options;
	public readonly RateBox RateBox;
	/// <summary>
	/// Set by Shoot and read by Hit and Screen. It stays null until the first successful shot, so a
	/// "hit" before any throw does nothing.
	/// </summary>
	public Rigidbody LastThrown;

	public Host()
	{
		// Clears the scene and pending coroutines, so the tests can build a second Host in one
		// process. PlayerPrefs are not cleared, so choices saved by one launch are applied by the
		// next.
		Engine.Reset();
		new GameObject("Camera").AddComponent<Camera>();
		var main = new GameObject("main");
		Game = main.AddComponent<gameController>();
		Game.urlWS = Environment.GetEnvironmentVariable("RANKING_URL") ?? "http://localhost:5080/";
		Options = main.AddComponent<optionsController>();
		var canvas = Ui("Canvas", null, 800, 600);
		Game.Points = Ui("Points", canvas).AddComponent<TextMeshProUGUI>();
		Game.Points.gameObject.AddComponent<Animator>();
		Game.Shots = Ui("Shots", canvas).AddComponent<TextMeshProUGUI>();
		Game.Timeleft = Ui("Timeleft", canvas).AddComponent<TextMeshProUGUI>();
		Game.InitScreen = Ui("InitScreen", canvas);
		Game.Placar = Ui("Placar", canvas, active: false);
		Game.Ranking = Ui("Ranking", canvas, active: false);
		Game.Nick = Ui("Nick", canvas, active: false);
		Game.ContentRanking = Ui("ContentRanking", Game.Ranking);
		Game.ScrollRanking = Game.Ranking.AddComponent<ScrollRect>();
		Game.ScrollRanking.content = (RectTransform)Game.ContentRanking.transform;
		// Rows are prefabs with no parent, so they stay out of the scene. Only copies placed under
		// ContentRanking show up in Rows. Cell looks up the children by the names given here.
		Game.PosicaoRanking = Row("PosicaoRanking");
		Game.PosicaoRankingPlayer = Row("PosicaoRankingPlayer");
		Game.ImagePauseButton = new[] { new Sprite { name = "pause" }, new Sprite { name = "resume" } };
		Game.PauseButton = Ui("PauseButton", Game.Placar);
		Game.PauseButton.AddComponent<Image>().sprite = Game.ImagePauseButton[0];
		Game.Net = new GameObject("Net").AddComponent<Cloth>();
		Game.InputNick = Ui("InputNick", Game.Nick).AddComponent<InputField>();
		Game.SendNickButton = Ui("SendNickButton", Game.Nick).AddComponent<Button>();
		// There are three backboards, four backgrounds and seven balls. The numbers given to the
		// "backboard", "background" and "ball" commands are checked against these arrays by
		// optionsController.
		Options.Backboards = Enumerable.Range(0, 3).Select(i => new GameObject("Backboard" + i)).ToArray();
		Options.Backgrounds = Enumerable.Range(0, 4).Select(i => new GameObject("Background" + i)).ToArray();
		Options.DoisX = Ui("DoisX", canvas, active: false);
		Options.Balls = Enumerable.Range(0, 7).Select(i =>
		{
			// Every ball is a prefab, so FindGameObjectsWithTag("Ball") counts only the copies the
			// game spawns. Each ball starts kinematic, which is what Shoot looks for.
			var b = new GameObject("Ball" + i) { tag = "Ball", prefab = true };
			var script = b.AddComponent<ball>();
			script.Audio = new[] { new AudioClip { name = "floor" }, new AudioClip { name = "rim" }, new AudioClip { name = "net" } };
			// The last ball, index 6, gets NumberPoint 2 and every other ball gets 1. The test
			// that plays Ball6 expects "002" after one basket.
			script.NumberPoint = i == 6 ? 2 : 1;
			b.AddComponent<Rigidbody>().isKinematic = true;
			b.AddComponent<SphereCollider>();
			b.AddComponent<AudioSource>();
			return b;
		}).ToArray();
		Game.Ball = Options.Balls[0];
		// These are six targets for Hit. Each is tagged with its own name, except Tabela, which
		// stays Untagged.
		foreach (var name in new[] { "BeforePoint", "Point", "Rede", "Aro", "Chao", "Tabela" })
			new GameObject(name) { tag = name == "Tabela" ? "Untagged" : name }.AddComponent<Collider>();
		// Only Aro gets an AudioSource, so the rim sound is reported from Aro and not from the
		// ball.
		GameObject.Find("Aro").AddComponent<AudioSource>();
		RateBox = canvas.AddComponent<RateBox>();
		RateBox.Box = Ui("RateBoxPanel", canvas, 600, 400, false);
		RateBox.Box.AddComponent<Scaler>();
		RateBox.StoreUrl = "market://details?id=basketball";
		// The first frame calls Awake and then Start on every active behaviour. The remaining
		// frames let coroutines started there advance before the first command is read.
		Frames(3 * Step);
	}

	static GameObject Ui(string name, GameObject parent, float width = 100, float height = 50, bool active = true)
	{
		var o = new GameObject(name) { activeSelf = active };
		o.AddComponent<RectTransform>().rect = new Rect { width = width, height = height };
		o.transform.SetParent(parent?.transform);
		return o;
	}

	static GameObject Row(string name)
	{
		var row = Ui(name, null);
		row.prefab = true;
		Ui("number", row).AddComponent<TextMeshProUGUI>();
		Ui("nick", row).AddComponent<Text>();
		Ui("points", row).AddComponent<TextMeshProUGUI>();
		Ui("edit_nick", row).AddComponent<Button>();
		return row;
	}

	public static void Frames(float seconds)
	{
		// Rounding is needed because 0.2 / 0.02 is not exactly 10 in floating point. A duration of
		// zero or less runs no frame.
		for (int i = (int)Math.Round(seconds / Step); i > 0; i--)
			Engine.Step(Step);
	}

	/// <summary>Does one command, then lets three frames run.</summary>
	public void Run(string line)
	{
		// The split happens at the first space only, so "shoot 0.1 0.8" gives the argument "0.1
		// 0.8". A bare word gets the argument "".
		var words = line.Split(' ', 2);
		var arg = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "play": Game.initializeGame(); break;
			case "shoot":
				// The invariant culture makes a dot the decimal mark whatever the machine's
				// locale. A word that is not a number makes float.Parse throw.
				var xy = arg.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				Shoot(xy[0], xy[1]);
				break;
			case "hit": Hit(arg); break;
			// Returns before the trailing three frames, so "wait" advances exactly the time asked
			// for.
			case "wait": Frames(float.Parse(arg, CultureInfo.InvariantCulture)); return;
			case "nick":
				Game.InputNick.text = arg;
				Game.sendNick();
				break;
			// Clicks the edit button in the player's own ranking row. When no such row is shown,
			// PlayerRow is null and nothing happens.
			case "edit": PlayerRow?.Cast<Transform>().First(c => c.gameObject.name == "edit_nick").GetComponent<Button>().onClick.Invoke(); break;
			case "pause": Game.ClickPauseGame(); break;
			case "again": Game.playAgain(); break;
			case "rate":
				// "yes" and "later" press the box's buttons. Any other argument, including none,
				// goes through the game's own rate action.
				if (arg == "yes") RateBox.Rate();
				else if (arg == "later") RateBox.Later();
				else Game.RateGame();
				break;
			case "options": Options.UpdateContent(); break;
			case "backboard": Options.ChangeBackboard(int.Parse(arg)); break;
			case "background": Options.ChangeBackground(int.Parse(arg)); break;
			case "ball": Options.ChangeBall(int.Parse(arg)); break;
			case "save": Options.SaveConfig(); break;
			case "cancel": Options.ReloadSavedConfig(); break;
			case "achievements": Options.ShowConquers(); break;
			// Unknown commands run no frames, so the scene is left untouched.
			default: Console.WriteLine("unknown command: " + line); return;
		}
		Frames(3 * Step);
	}

	/// <summary>Presses on the ball in play, drags it to the screen point for a frame, releases it.</summary>
	void Shoot(float x, float y)
	{
		// Finds the last active ball that is still kinematic, meaning one not yet thrown. If there
		// is none, the command does nothing.
		var b = GameObject.FindGameObjectsWithTag("Ball").LastOrDefault(o => o.GetComponent<Rigidbody>().isKinematic);
		if (b == null)
			return;
		// One frame runs with the button down and the mouse at (x, y), so Update sees
		// GetButtonDown at the new point. The release flag set next is still up during the first
		// of Run's trailing frames.
		Input.SetButton(true);
		b.SendMessage("OnMouseDown");
		Input.mousePosition = new Vector3(x, y, 0);
		Engine.Step(Step);
		Input.SetButton(false);
		b.SendMessage("OnMouseUp");
		LastThrown = b.GetComponent<Rigidbody>();
	}

	/// <summary>The last thrown ball meets a scene object: its trigger, or a collision.</summary>
	void Hit(string name)
	{
		// GameObject.Find returns only active objects. So an unknown target name, or a thrown ball
		// that has since been removed or hidden, ends the command here.
		var target = GameObject.Find(name)?.GetComponent<Collider>();
		var b = LastThrown?.gameObject;
		if (target == null || b == null || !b.activeInHierarchy)
			return;
		// BeforePoint, Point and Rede arrive as trigger entries. Aro, Chao and Tabela arrive as
		// collisions.
		if (name is "BeforePoint" or "Point" or "Rede")
			b.SendMessage("OnTriggerEnter", target);
		else
			b.SendMessage("OnCollisionEnter", new Collision { collider = target });
	}

	/// <summary>
	/// The children of ContentRanking, in their sibling order, which is the order Screen prints
	/// them.
	/// </summary>
	public Transform[] Rows => Game.ContentRanking.transform.Cast<Transform>().ToArray();

	public Transform PlayerRow => Rows.FirstOrDefault(r => r.gameObject.name == "PosicaoRankingPlayer");

	public static string Cell(Transform row, string name)
	{
		var cell = row.Cast<Transform>().First(c => c.gameObject.name == name);
		// The nick cell carries a UI Text and the other cells carry TextMeshProUGUI, so Text is
		// tried first.
		return cell.GetComponent<Text>()?.text ?? cell.GetComponent<TextMeshProUGUI>().text;
	}

	/// <summary>
	/// Reads optionsController's private CurrentBall field by reflection. The result is null when
	/// the field is unset or the ball is not active in the scene.
	/// </summary>
	public GameObject PreviewBall => typeof(optionsController).GetField("CurrentBall", BindingFlags.NonPublic | BindingFlags.Instance)
		.GetValue(Options) is GameObject b && b.activeInHierarchy ? b : null;

	static string Shown(GameObject o) => o.activeSelf ? "shown" : "hidden";

	public string Screen()
	{
		// The first line adds PAUSED when timeScale is 0. The ranking lines mark the player's own
		// row.
		var lines = new[]
		{
			$"points {Game.Points.text}  shots {Game.Shots.text}  time {Game.Timeleft.text}{(Time.timeScale == 0 ? "  PAUSED" : "")}",
			$"start screen {Shown(Game.InitScreen)}, scoreboard {Shown(Game.Placar)}, nick {Shown(Game.Nick)}, ranking {Shown(Game.Ranking)}, "
				+ $"rate box {Shown(RateBox.Box)} (scale {RateBox.Box.transform.localScale.x:0.##})",
		}.Concat(Rows.Select(r => $"  {Cell(r, "number")}. {Cell(r, "nick")} {Cell(r, "points")}{(r == PlayerRow ? "  <- you" : "")}"))
		.Append($"ranking scroll {Game.ScrollRanking.verticalNormalizedPosition:0.##}")
		.Append($"balls in play {GameObject.FindGameObjectsWithTag("Ball").Length}, net colliders {Game.Net.sphereColliders.Length}, "
			+ $"last throw velocity {LastThrown?.velocity}")
		.Append($"options: backboard {Array.FindIndex(Options.Backboards, o => o.activeSelf)}, background "
			+ $"{Array.FindIndex(Options.Backgrounds, o => o.activeSelf)}, preview ball {PreviewBall?.name ?? "none"}, "
			+ $"2x badge {Shown(Options.DoisX)}, match ball {Game.Ball.name}");
		return string.Join(Environment.NewLine, lines);
	}
}
