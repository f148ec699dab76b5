/*
 * Chooses which backboard, background and ball are shown, and locks every choice past index 0
 * behind a completed achievement. Start and ReloadSavedConfig read the saved ids from PlayerPrefs,
 * and SaveConfig writes them and gives gameController the chosen ball prefab to spawn. The Change
 * methods step through each array with wraparound, skip locked entries, and show a preview ball.
 * The Achievement list is filled by gameController after sign-in and refreshed by UpdateContent;
 * the Check methods report achievements as score thresholds are reached.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class optionsController : MonoBehaviour {
	/// <summary>
	/// Entry i above 0 is unlocked by the achievement at i-1 in the matching id array, so each id
	/// array needs at least Length-1 entries: 3 backboards for 2 ids, 4 backgrounds for 3, 7 balls
	/// for 6.
	/// </summary>
	public GameObject[] Backboards = new GameObject[3];
	public GameObject[] Backgrounds = new GameObject[4];
	public GameObject[] Balls = new GameObject[7];
	private int IdBackboard;
	private int IdBackground;
	private int IdBall;
	private GameObject CurrentBall;
	public IAchievement[] Achievement;

	/// <summary>
	/// Position matters: entry k unlocks ball k+1 and is also reported by the score checks below.
	/// </summary>
	private string[] IdConquistaBolasAndroid = {"YOUR_ACHIEVEMENT_ID_BALL_1",
												"YOUR_ACHIEVEMENT_ID_BALL_2",
												"YOUR_ACHIEVEMENT_ID_BALL_3",
												"YOUR_ACHIEVEMENT_ID_BALL_4",
												"YOUR_ACHIEVEMENT_ID_BALL_5",
												"YOUR_ACHIEVEMENT_ID_BALL_6"};

	private string[] IdConquistaTabelasAndroid = {
												"YOUR_ACHIEVEMENT_ID_BACKBOARD_1",
												"YOUR_ACHIEVEMENT_ID_BACKBOARD_2"
											};

	private string[] IdConquistaCenariosAndroid = {   
											"YOUR_ACHIEVEMENT_ID_BACKGROUND_1",
											"YOUR_ACHIEVEMENT_ID_BACKGROUND_2",
											"YOUR_ACHIEVEMENT_ID_BACKGROUND_3"
										};

	/// <summary>
	/// Shown only while the last ball is selected.
	/// </summary>
	public GameObject DoisX;


	/// <summary>
	/// Applies the saved choice only once the keys exist; gameController.Start creates them with
	/// zeros on first launch.
	/// </summary>
	void Start(){
		if(PlayerPrefs.HasKey("IdBackboard")){
			IdBackboard = PlayerPrefs.GetInt("IdBackboard");
			IdBackground = PlayerPrefs.GetInt("IdBackground");
			IdBall = PlayerPrefs.GetInt("IdBall");
			HideAll(Backboards);
			Backboards[IdBackboard].SetActive(true);
			HideAll(Backgrounds);
			Backgrounds[IdBackground].SetActive(true);
			GetComponent<gameController>().Ball = Balls[IdBall];
		}
	}

	/// <summary>
	/// Opens customization from the saved ids and spawns a preview of the saved ball. The
	/// achievement refresh is asynchronous, so the unlock checks may use the older list until the
	/// callback runs.
	/// </summary>
	public void UpdateContent(){
		IdBackboard = PlayerPrefs.GetInt("IdBackboard");
		IdBackground = PlayerPrefs.GetInt("IdBackground");
		IdBall = PlayerPrefs.GetInt("IdBall");
		if(IdBall == Balls.Length - 1){
			DoisX.SetActive(true);
		}else{
			DoisX.SetActive(false);
		}
		CurrentBall = Instantiate (Balls[IdBall], new Vector3(0, 0, -6.5f), Quaternion.identity);

		if(Social.localUser.authenticated){
			Social.LoadAchievements(achievements => {
		        Achievement = achievements;
		    });
		}
	}

	/// <summary>
	/// index is a step of +1 or -1. The loop keeps moving in the same direction until it reaches an
	/// entry whose achievement is completed, or index 0, which is always free, so it ends. Example
	/// with 3 backboards: from 0, +1 gives 1; if the first achievement is incomplete it moves to 2;
	/// if the second is complete it stops there, otherwise it wraps to 0.
	/// </summary>
	public void ChangeBackboard(int index){
		if(index > 0){
			IdBackboard += index;
			if(IdBackboard >= Backboards.Length){
				IdBackboard = 0;
			}
			if(IdBackboard != 0){
				bool ok = false;
				while(!ok){
					if(IdBackboard == 0){
						ok = true;
					}else{
						string idConquista = string.Empty;
						idConquista = IdConquistaTabelasAndroid[IdBackboard - 1];
						if(ReturnIsCompleted(idConquista)){
							ok = true;
						}else{
							IdBackboard ++;
							if(IdBackboard >= Backboards.Length){
								IdBackboard = 0;
							}
						}
					}
				}
			}
		}else{
			// Stepping back from 0 wraps to the last entry before the unlock search moves
			// downward.
			IdBackboard += index;
			if(IdBackboard < 0){
				IdBackboard = Backboards.Length - 1;
			}
			if(IdBackboard != 0){
				bool ok = false;
				while(!ok){
					if(IdBackboard == 0){
						ok = true;
					}else{
						string idConquista = string.Empty;
						idConquista = IdConquistaTabelasAndroid[IdBackboard - 1];
						if(ReturnIsCompleted(idConquista)){
							ok = true;
						}else{
							IdBackboard--;
							if(IdBackboard < 0){
								IdBackboard = Backboards.Length - 1;
							}
						}
					}
				}
			}
		}
		HideAll(Backboards);
		Backboards[IdBackboard].SetActive(true);
	}

	/// <summary>
	/// Same unlock walk as ChangeBackboard, using the background achievement ids.
	/// </summary>
	public void ChangeBackground(int index){
		if(index > 0){
			IdBackground += index;
			if(IdBackground >= Backgrounds.Length){
				IdBackground = 0;
			}
			if(IdBackground != 0){
				bool ok = false;
				while(!ok){
					if(IdBackground == 0){
						ok = true;
					}else{
						string idConquista = string.Empty;
						idConquista = IdConquistaCenariosAndroid[IdBackground - 1];
						if(ReturnIsCompleted(idConquista)){
							ok = true;
						}else{
							IdBackground ++;
							if(IdBackground >= Backgrounds.Length){
								IdBackground = 0;
							}
						}
					}
				}
			}
		}else{
			IdBackground += index;
			if(IdBackground < 0){
				IdBackground = Backgrounds.Length - 1;
			}
			if(IdBackground != 0){
				bool ok = false;
				while(!ok){
					if(IdBackground == 0){
						ok = true;
					}else{
						string idConquista = string.Empty;
						idConquista = IdConquistaCenariosAndroid[IdBackground - 1];
						if(ReturnIsCompleted(idConquista)){
							ok = true;
						}else{
							IdBackground--;
							if(IdBackground < 0){
								IdBackground = Backgrounds.Length - 1;
							}
						}
					}
				}
			}
		}
		HideAll(Backgrounds);
		Backgrounds[IdBackground].SetActive(true);
	}

	/// <summary>
	/// Same unlock walk for balls, plus the DoisX toggle. The old preview is destroyed before the
	/// new one is created, so only one preview exists at a time.
	/// </summary>
	public void ChangeBall(int index){
		if(index > 0){
			IdBall += index;
			if(IdBall >= Balls.Length){
				IdBall = 0;
			}
			if(IdBall != 0){
				bool ok = false;
				while(!ok){
					if(IdBall == 0){
						ok = true;
					}else{
						string idConquista = string.Empty;
						idConquista = IdConquistaBolasAndroid[IdBall - 1];
						if(ReturnIsCompleted(idConquista)){
							ok = true;
						}else{
							IdBall ++;
							if(IdBall >= Balls.Length){
								IdBall = 0;
							}
						}
					}
				}
			}
		}else{
			IdBall += index;
			if(IdBall < 0){
				IdBall = Balls.Length - 1;
			}
			if(IdBall != 0){
				bool ok = false;
				while(!ok){
					if(IdBall == 0){
						ok = true;
					}else{
						string idConquista = string.Empty;
						idConquista = IdConquistaBolasAndroid[IdBall - 1];
						if(ReturnIsCompleted(idConquista)){
							ok = true;
						}else{
							IdBall--;
							if(IdBall < 0){
								IdBall = Balls.Length - 1;
							}
						}
					}
				}
			}
		}
		if(IdBall == Balls.Length - 1){
			DoisX.SetActive(true);
		}else{
			DoisX.SetActive(false);
		}
		DestroyImmediate(CurrentBall);
		CurrentBall = Instantiate (Balls[IdBall], new Vector3(0, 0, -6.5f), Quaternion.identity);
	}

	/// <summary>
	/// Returns false when the list has not loaded or the id is absent; otherwise the first matching
	/// entry decides.
	/// </summary>
	private bool ReturnIsCompleted(string IdAchiement){
		if(Achievement == null)
			return false;
		foreach(IAchievement conquista in Achievement){
			if(conquista.id.Equals(IdAchiement)){
				if(conquista.completed)
					return true;
				else
					return false;
			}
		}

		return false;
	}

	/// <summary>
	/// Disables every entry, so the caller can then enable just one.
	/// </summary>
	private void HideAll(GameObject[] objects){
		foreach(GameObject obj in objects){
			obj.SetActive(false);
		}
	}

	/// <summary>
	/// Cancel path: restores the saved look and discards the preview ball.
	/// </summary>
	public void ReloadSavedConfig(){
		IdBackboard = PlayerPrefs.GetInt("IdBackboard");
		IdBackground = PlayerPrefs.GetInt("IdBackground");
		IdBall = PlayerPrefs.GetInt("IdBall");
		HideAll(Backboards);
		Backboards[IdBackboard].SetActive(true);
		HideAll(Backgrounds);
		Backgrounds[IdBackground].SetActive(true);
		if(CurrentBall != null)
			DestroyImmediate(CurrentBall);
	}

	/// <summary>
	/// gameController.initBall instantiates Ball, so the next round uses the prefab set here.
	/// </summary>
	public void SaveConfig(){
		PlayerPrefs.SetInt("IdBackboard",IdBackboard);
		PlayerPrefs.SetInt("IdBackground",IdBackground);
		PlayerPrefs.SetInt("IdBall",IdBall);
		GetComponent<gameController>().Ball = Balls[IdBall];
		if(CurrentBall != null)
			DestroyImmediate(CurrentBall);
	}

	#region conquistas
	public void ShowConquers(){
		if(Social.localUser.authenticated){
        	Social.ShowAchievementsUI();
		}
	}

	/// <summary>
	/// Reports only at exactly 5 or 10, completing the first or second ball achievement at 100
	/// percent.
	/// </summary>
	public void CheckAchievement(int pontosSeguidos){
		Debug.Log(pontosSeguidos);
		switch(pontosSeguidos){
			case 5:
				if(Social.localUser.authenticated){
					string idConquista = "conquista.bola.1";
					idConquista = IdConquistaBolasAndroid[0];
					Social.ReportProgress(idConquista, 100.0, (bool success) => {
					});
				}
				break;
			case 10:
				if(Social.localUser.authenticated){
					string idConquista = "conquista.bola.2";
					idConquista = IdConquistaBolasAndroid[1];
					Social.ReportProgress(idConquista, 100.0, (bool success) => {
					});
				}			
				break;
		}
	}

	/// <summary>
	/// Every threshold at or below the score is reported on each call. A score of 55 reports balls
	/// 3 to 5 and the first background, and the reports repeat because gameController calls this
	/// after every point.
	/// </summary>
	public void CheckAchievementPoint(int pontos){
		Debug.Log(pontos);
		if(pontos >= 20){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.bola.3";
				idConquista = IdConquistaBolasAndroid[2];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
		if(pontos >= 30){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.bola.4";
				idConquista = IdConquistaBolasAndroid[3];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
		if(pontos >= 40){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.bola.5";
				idConquista = IdConquistaBolasAndroid[4];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
		if(pontos >= 50){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.cenario.1";
				idConquista = IdConquistaCenariosAndroid[0];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
		if(pontos >= 60){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.bola.6";
				idConquista = IdConquistaBolasAndroid[5];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
		if(pontos >= 70){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.cenario.2";
				idConquista = IdConquistaCenariosAndroid[1];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
		if(pontos >= 80){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.tabela.1";
				idConquista = IdConquistaTabelasAndroid[0];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
		if(pontos >= 90){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.tabela.2";
				idConquista = IdConquistaTabelasAndroid[1];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}

		if(pontos >= 140){
			if(Social.localUser.authenticated){
				string idConquista = "conquista.cenario.3";
				idConquista = IdConquistaCenariosAndroid[2];
				Social.ReportProgress(idConquista, 100.0, (bool success) => {
				});
			}
		}
	}
	#endregion
}
