// Stand-ins for Unity's UI, TextMesh Pro, networking and social API, the ad network and Play Games, not
// those packages: only the members that the game's scripts call. Ads and the achievements UI print a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		internal readonly List<Action> calls = new List<Action>();
		public void AddListener(Action call) => calls.Add(call);
		public void Invoke() => calls.ToList().ForEach(call => call());
	}
}

namespace UnityEngine.UI
{
	public class Text : Component { public string text = ""; }

	public class InputField : Component { public string text = ""; }

	public class Image : Component { public Sprite sprite; }

	public class ScrollRect : Component
	{
		public RectTransform content;
		public float verticalNormalizedPosition;
	}

	public class Button : Component
	{
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent();

		/// <summary>
		/// Carries the runtime listeners over to the copy. Unity's Instantiate copies only
		/// listeners saved with the object, not those added with AddListener.
		/// </summary>
		internal override Component Copy()
		{
			var b = (Button)base.Copy();
			b.onClick = new UnityEvent();
			b.onClick.calls.AddRange(onClick.calls);
			return b;
		}
	}
}

namespace TMPro
{
	public class TextMeshProUGUI : UnityEngine.Component { public string text = ""; }
}

namespace UnityEngine.Networking
{
	public class DownloadHandler { public string text; }

	/// <summary>Does the real HTTP request when Send is called, and blocks until it is done.</summary>
	public class UnityWebRequest
	{
		static readonly HttpClient client = new HttpClient();
		readonly string url;
		readonly WWWForm form;
		public bool isError;
		public string error;
		public DownloadHandler downloadHandler = new DownloadHandler();

		UnityWebRequest(string url, WWWForm form)
		{
			this.url = url;
			this.form = form;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, null);

		public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, form);

		/// <summary>
		/// Blocks until the response arrives and returns an operation that is already finished. In
		/// Unity, Send starts the request and returns at once. Any failure, including an HTTP
		/// exception, is reported through isError and error.
		/// </summary>
		public AsyncOperation Send()
		{
			try
			{
				var response = form == null ? client.GetAsync(url).Result
					: client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
				downloadHandler.text = response.Content.ReadAsStringAsync().Result;
			}
			catch (Exception e)
			{
				isError = true;
				error = e.GetBaseException().Message;
			}
			return new AsyncOperation();
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; }
		bool completed { get; }
	}

	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		string userName { get; }
		bool authenticated { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadAchievements(Action<IAchievement[]> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}
}

namespace UnityEngine
{
	/// <summary>Forwards to the active platform.</summary>
	public static class Social
	{
		/// <summary>
		/// Null until PlayGamesPlatform.Activate runs in this stub. Unity's Social.Active supplies
		/// a default local platform instead.
		/// </summary>
		public static ISocialPlatform Active;
		public static ILocalUser localUser => Active.localUser;
		public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
		public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
	}
}

namespace GooglePlayGames
{
	/// <summary>Signs in the player that PLAY_GAMES_USER names; achievements live in memory for the run.</summary>
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		class Achievement : IAchievement
		{
			public string id { get; set; }
			public bool completed { get; set; }
		}

		readonly List<Achievement> achievements = new List<Achievement>();

		public static void Activate() => UnityEngine.Social.Active = new PlayGamesPlatform();

		public ILocalUser localUser => this;
		public string userName { get; private set; }
		public bool authenticated => userName != null;

		public void Authenticate(Action<bool> callback)
		{
			var user = Environment.GetEnvironmentVariable("PLAY_GAMES_USER");
			userName = string.IsNullOrEmpty(user) ? null : user;
			callback(authenticated);
		}

		public void LoadAchievements(Action<IAchievement[]> callback) => callback(achievements.ToArray());

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			var a = achievements.Find(x => x.id == achievementID);
			if (a == null)
				achievements.Add(a = new Achievement { id = achievementID });
			a.completed |= progress >= 100;
			callback(true);
		}

		public void ShowAchievementsUI() => Console.WriteLine("achievements: " + string.Join(", ",
			achievements.Select(a => a.id + (a.completed ? " (completed)" : ""))));
	}
}

namespace GoogleMobileAds.Api
{
	public class AdSize { public static readonly AdSize Banner = new AdSize(); }

	public enum AdPosition { Bottom }

	public class AdRequest
	{
		public class Builder
		{
			public Builder AddTestDevice(string deviceId) => this;
			public AdRequest Build() => new AdRequest();
		}
	}

	public class Ad
	{
		readonly string adUnitId;
		bool loaded;
		public Ad(string adUnitId) => this.adUnitId = adUnitId;
		/// <summary>
		/// Marks the ad loaded at once and ignores the request. The real plugin loads over the
		/// network and finishes later.
		/// </summary>
		public void LoadAd(AdRequest request) => loaded = true;
		public bool IsLoaded() => loaded;
		public void Show() => Console.WriteLine($"ad: {GetType().Name} {adUnitId} shown");
		public void Destroy() => Console.WriteLine($"ad: {GetType().Name} {adUnitId} destroyed");
	}

	public class InterstitialAd : Ad { public InterstitialAd(string adUnitId) : base(adUnitId) { } }

	public class BannerView : Ad { public BannerView(string adUnitId, AdSize size, AdPosition position) : base(adUnitId) { } }
}
