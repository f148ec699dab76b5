using UnityEngine;

namespace ZendaTra
{
	/// <summary>
	/// Asks the player to rate the game in the store: at the end of a match until rated, or on demand.
	/// </summary>
	public class RateBox : MonoBehaviour
	{
		#region Public fields

		public static RateBox Instance { get; private set; }

		public RateBoxSettings Settings = new RateBoxSettings();

		/// <summary>
		/// The box panel with the Rate and Later buttons.
		/// </summary>
		public GameObject Box;

		public string StoreUrl;

		#endregion

		private const string RatedKey = "RateBoxRated";

		void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Shows the box unless the player already rated.
		/// </summary>
		public void Show()
		{
			if (PlayerPrefs.GetInt(RatedKey) == 1)
				return;

			ForceShow();
		}

		public void ForceShow()
		{
#if UNITY_IOS
			if (Settings.UseIOSReview)
			{
				UnityEngine.iOS.Device.RequestStoreReview();
				return;
			}
#endif
			Box.SetActive(true);
		}

		public void Rate()
		{
			PlayerPrefs.SetInt(RatedKey, 1);
			Box.SetActive(false);
			Application.OpenURL(StoreUrl);
		}

		public void Later()
		{
			Box.SetActive(false);
		}
	}
}
