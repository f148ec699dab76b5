/*
 * Runs one timed shooting round and the online ranking that follows it. Start seeds default
 * cosmetic ids in PlayerPrefs, signs in to Google Play Games, copies the player's server account
 * into PlayerPrefs when sign-in succeeds, and loads a banner ad. initializeGame sets initGame so
 * that Update drives countTime, spawns a ball, and starts updateTime, which only redraws the
 * minutes and seconds that countTime computes. When the countdown passes zero, showRanking either
 * asks for a nick or calls getRanking, which posts the best score and fills the ranking list. The
 * PlayerPrefs keys "nick", "id", "pontos" and "id_social" carry state between these steps.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography;

public class gameController : MonoBehaviour {

	public TextMeshProUGUI Points;
	public TextMeshProUGUI Shots;
	public TextMeshProUGUI Timeleft;
	public GameObject InitScreen;
	public GameObject Placar;
	public GameObject Ball;
	public GameObject Ranking;

	public GameObject Nick;
	public GameObject ContentRanking;
	public GameObject PosicaoRanking;
	public GameObject PosicaoRankingPlayer;
	public GameObject PauseButton;
	public Sprite[] ImagePauseButton = new Sprite[2];
	public Cloth Net;
	public Text NickPlayer;
	public InputField InputNick;
	public ScrollRect ScrollRanking;
	public Button SendNickButton;

	public int NumberBallInRow;
	public bool initGame;

	//metodos do web service
	public string urlWS = "http://www.gamestudio.example/clientes/basketballshot/";
	/// <summary>
	/// Each query is appended to urlWS and has its {n} placeholders filled by string.Format; the
	/// two ranking queries take the player id and the score.
	/// </summary>
	private string methodGetRanking = "?method=get_ranking_new&id={0}&pontos={1}";
	private string methodGetRankingSocial = "?method=get_ranking_new_social&id={0}&pontos={1}";
	private string methodRegisterNick = "?method=register_nick&nick={0}";
	private string methodGetAccount = "?method=get_account&id_social={0}";

	private bool PauseGame;

	//tempo
	public bool stopTime;
	/// <summary>
	/// Seconds remaining in the round, reset to 120 by Start and playAgain; minutes and seconds are
	/// recomputed from it every frame.
	/// </summary>
	float timeLeft;
	float minutes;
	float seconds;

	private bool EditNick;

	//classe que mapeia o retorno
	[System.Serializable]
	public class ranking{
		public int posicao;
		public int id;
		public int pontos;
		public string nick;
		public bool player;
	}
	[System.Serializable]
	public class cadastro{
		public int pontos;
		public int id;
		public string nick;
	}

	private GoogleMobileAds.Api.InterstitialAd interstitial;
	private GoogleMobileAds.Api.BannerView bannerView;

	// Use this for initialization
	void Start () {

		// Only the first launch lacks the key, so all three ids are zeroed together;
		// optionsController reads them only when this key exists.
		if(!PlayerPrefs.HasKey("IdBackboard")){

			PlayerPrefs.SetInt("IdBackboard",0);
			PlayerPrefs.SetInt("IdBackground",0);
			PlayerPrefs.SetInt("IdBall",0);
		}

		Points.text = "000";
		Shots.text = "000";
		Timeleft.text = "02:00";
		// Keeps countTime idle until startGame clears it.
		stopTime = true;
		timeLeft = 120.0f;
		GooglePlayGames.PlayGamesPlatform.Activate();
		Social.localUser.Authenticate((bool success) => {
			if(success){
				Debug.Log("Id Social: "+Social.localUser.userName);
				if(!Social.localUser.userName.Equals(string.Empty) && Social.localUser.userName != null){
				    PlayerPrefs.SetString("id_social", Social.localUser.userName);
				    StartCoroutine(updateDataFromSocial(Social.localUser.userName));
				}
				// Hands the achievement list to optionsController, whose ReturnIsCompleted uses it
				// to unlock cosmetics.
				Social.LoadAchievements(achievements => {
			        GetComponent<optionsController>().Achievement = achievements;
		        });
			}
	    });
		RequestBanner();
	}

	/// <summary>
	/// Looks up the account linked to the social id. An error, an "erro", empty or "false" body
	/// leaves PlayerPrefs untouched; otherwise the server's nick, id and pontos overwrite the local
	/// values.
	/// </summary>
	IEnumerator updateDataFromSocial(string id_social){
		string url = urlWS + methodGetAccount;
		url = string.Format(url, WWW.EscapeURL(id_social));
		UnityWebRequest www = UnityWebRequest.Get(url);
	    yield return www.Send();

	    if (www.isError || www.downloadHandler.text.Equals("erro"))
	    {
	        Debug.Log(www.error);
	    }
	    else 
	    {
	    	Debug.Log("Retorno: "+www.downloadHandler.text);
	    	//salva as informações no prefs
	    	if(www.downloadHandler.text != null && !www.downloadHandler.text.Equals(string.Empty) && !www.downloadHandler.text.Equals("false")){
				cadastro _user = JsonUtility.FromJson<cadastro>(www.downloadHandler.text);
				PlayerPrefs.SetString("nick",_user.nick);
				PlayerPrefs.SetInt("id",_user.id);
				PlayerPrefs.SetInt("pontos",_user.pontos);

				Debug.Log("DADOS: "+_user.nick);
	    	}
	    }
	}

	// Update is called once per frame
	void Update () {
		if(initGame){
			countTime();
		}
	}

	/// <summary>
	/// Entry point for starting a round: initGame lets Update call countTime, and startGame
	/// unfreezes the timer.
	/// </summary>
	public void initializeGame(){
		initGame = true;
		startGame();
	}

	private void startGame(){
		//começa a contar o tempo
		stopTime = false;
		InitScreen.SetActive(false);
		Placar.SetActive(true);
		//inicializa a bola
		initBall();
		//atualiza o tempo na tela
		StartCoroutine(updateTime());
		// Requested at round start so the ad can load during play and be shown by showRanking.
		RequestInterstitial();
	}

	public enum addTipo {
		point,
		shot
	}

	public void RateGame(){
    ZendaTra.RateBox.Instance.ForceShow();
  }

	public void initBall(){

		// Spawns at a fixed spot with a random rotation on every axis.
		Instantiate (Ball, new Vector3(0, -0.5f, -6.5f), Quaternion.Euler(UnityEngine.Random.Range(0,360),UnityEngine.Random.Range(0,360),
			UnityEngine.Random.Range(0,360)));
		updateSpheres();
	}

	/// <summary>
	/// Rebuilds the net's collider list from every object tagged Ball, so the cloth reacts to all
	/// balls in play, including one just instantiated; it must rerun whenever balls are added.
	/// </summary>
	private void updateSpheres(){
		GameObject[] balls = GameObject.FindGameObjectsWithTag("Ball");
		ClothSphereColliderPair[] _sphereColliders = new ClothSphereColliderPair[balls.Length];
		int i = 0;
		foreach(GameObject ball in balls){
			_sphereColliders[i] = new ClothSphereColliderPair(ball.GetComponent<SphereCollider>());
			i++;
		}
		Net.sphereColliders = _sphereColliders;
	}

	/// <summary>
	/// The labels are the only score store: the value is parsed back from text and rewritten padded
	/// to three digits, so "007" plus 2 gives "009". Shots ignore numberPoint and always add one.
	/// </summary>
	public void addPointAndShot(addTipo type,int numberPoint){
		if(type == addTipo.point){
			Points.text = (int.Parse(Points.text) + numberPoint).ToString("000");
			Points.gameObject.GetComponent<Animator>().Play("point_add");
			// Achievements are checked against the running total after each point.
			GetComponent<optionsController>().CheckAchievementPoint(int.Parse(Points.text));
		}else{
			Shots.text = (int.Parse(Shots.text) + 1).ToString("000");
		}
	}

	/// <summary>
	/// Destroys every tagged ball and resets the labels and timer. stopTime stays as countTime left
	/// it, so counting only resumes through startGame.
	/// </summary>
	public void playAgain(){
		GameObject[] balls = GameObject.FindGameObjectsWithTag("Ball");
		for (int i = 0; i < balls.Length; i++) Destroy(balls[i]); 
		InitScreen.SetActive(true);
		Placar.SetActive(false);
		Ranking.SetActive(false);
		Points.text = "000";
		Shots.text = "000";
		initGame = false;
		timeLeft = 120.0f;
	}

	/// <summary>
	/// Worked example: timeLeft 65.3 gives minutes 1 and seconds 5.3. The "00" display format
	/// rounds, so seconds of 59.7 would print as 60; the clamp keeps them at 59.
	/// </summary>
	private void countTime(){
		if(stopTime){
			return;
		}
		timeLeft -= Time.deltaTime;
		minutes = Mathf.Floor(timeLeft / 60);
        seconds = timeLeft % 60;
        if(seconds > 59){
        	seconds = 59;
        }
        // Floor gives -1 only once timeLeft goes negative. Setting stopTime here makes this block
        // run once, since later calls return early, and it also ends the updateTime loop.
        if(minutes < 0){
        	stopTime = true;
        	minutes = 0;
        	seconds = 0;
        	ZendaTra.RateBox.Instance.Show();
        	showRanking();
        }
	}

	/// <summary>
	/// Redraws every 0.2 seconds while the round runs and turns the text red in the last ten
	/// seconds. WaitForSeconds uses scaled time, so pausing freezes the redraw as well.
	/// </summary>
	IEnumerator updateTime(){
		while(!stopTime){
			if(minutes == 0 && seconds <= 10){
				Timeleft.text = string.Format("<#ff0000>{00:00}:{1:00}</color>", minutes, seconds);
			}else{
				Timeleft.text = string.Format("{00:00}:{1:00}", minutes, seconds);
			}
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Old rows are removed before getRanking adds new ones. Without a stored nick the Nick panel
	/// is shown instead, and sendNick continues the flow.
	/// </summary>
	private void showRanking(){
		//limpa os dados
		foreach(Transform child in ContentRanking.transform){
			GameObject.Destroy(child.gameObject);
		}
		if(interstitial.IsLoaded()) {
	      	interstitial.Show();
		}

		if(PlayerPrefs.HasKey("nick")){
			StartCoroutine(getRanking());
		}else{
			Nick.SetActive(true);
		}
		
	}

	/// <summary>
	/// Has two modes. After editNick, only the local nick and the player's ranking label change;
	/// otherwise the nick is registered on the server.
	/// </summary>
	public void sendNick(){
		if(!InputNick.text.Equals(string.Empty) && InputNick.text != null){
			if(!EditNick){
				StartCoroutine(sendNickToServer(InputNick.text));
			}else{
				PlayerPrefs.SetString("nick",InputNick.text);
				Nick.SetActive(false);
				if(NickPlayer != null)
				NickPlayer.text = InputNick.text;
				EditNick = false;
			}

			
		}
	}

	/// <summary>
	/// The server answers with the new numeric id as plain text, which is stored with the nick and
	/// the current score before the ranking is loaded. The button is disabled while the request
	/// runs and re-enabled on both paths.
	/// </summary>
	IEnumerator sendNickToServer(string nick){
		string url = urlWS + methodRegisterNick;
		url = string.Format(url, WWW.EscapeURL(nick));

		SendNickButton.interactable = false;
		UnityWebRequest www = UnityWebRequest.Get(url);
	    yield return www.Send();

	    if (www.isError || www.downloadHandler.text.Equals("erro"))
	    {
	        Debug.Log(www.error);
	        SendNickButton.interactable = true;
	        yield break;
	    }
	    else 
	    {
	    	Debug.Log(www.downloadHandler.text);
			PlayerPrefs.SetString("nick",nick);
			PlayerPrefs.SetInt("id",int.Parse(www.downloadHandler.text));
			PlayerPrefs.SetInt("pontos",int.Parse(Points.text));
	    }

	    Nick.SetActive(false);
	    StartCoroutine(getRanking());
	    SendNickButton.interactable = true;
	}

	IEnumerator getRanking(){
		// Sends the higher of this round's score and the stored best, and stores it as the new
		// best; with a stored 40 and a round of 25, 40 is sent.
		int pontos = int.Parse(Points.text) > PlayerPrefs.GetInt("pontos") ? int.Parse(Points.text) : PlayerPrefs.GetInt("pontos");
		PlayerPrefs.SetInt("pontos",pontos);
		string url = urlWS + methodGetRanking;
		url = string.Format(url, PlayerPrefs.GetInt("id"), pontos.ToString());

		WWWForm form = new WWWForm();
        form.AddField("nick", PlayerPrefs.GetString("nick"));
        //Verifica se o login é do google
        if(PlayerPrefs.HasKey("id_social")){
        	// Players signed in to Google use the social query and also send id_social in the
        	// form.
        	url = string.Format(urlWS+methodGetRankingSocial, PlayerPrefs.GetInt("id"), pontos.ToString());
        	form.AddField("id_social", PlayerPrefs.GetString("id_social"));
        }

		UnityWebRequest www = UnityWebRequest.Post(url, form);
		Transform me = null;
	    yield return www.Send();

	    if (www.isError || www.downloadHandler.text.Equals("erro"))
	    {
	        Debug.Log(www.error);
	    }
	    else 
	    {
	    	Debug.Log(www.downloadHandler.text);
		    // Decode the JSON response using our Wrapper.
		    ranking[] _rankings = JsonHelper.getJsonArray<ranking>(www.downloadHandler.text);

		    // Builds one row per entry; child objects are matched by the names "number", "nick",
		    // "points" and "edit_nick".
		    foreach(ranking posicaoRanking in _rankings){
		    	GameObject posicao;
	    		if(posicaoRanking.player == true){
	    			posicao = Instantiate(PosicaoRankingPlayer);
	    		}else{
	    			posicao = Instantiate(PosicaoRanking);
	    		}
		    	posicao.transform.SetParent(ContentRanking.transform);
		    	foreach(Transform child in posicao.transform){
		    		if(child.gameObject.name == "number"){
		    			child.gameObject.GetComponent<TextMeshProUGUI>().text = posicaoRanking.posicao.ToString();
		    		}
		    		if(child.gameObject.name == "nick"){
		    			child.gameObject.GetComponent<Text>().text = posicaoRanking.nick;
		    			if(posicaoRanking.player){
		    				// Kept so that sendNick in edit mode can update this label.
		    				NickPlayer = child.gameObject.GetComponent<Text>();
		    			}
		    		}
		    		if(child.gameObject.name == "points"){
		    			child.gameObject.GetComponent<TextMeshProUGUI>().text = posicaoRanking.pontos.ToString();
		    		}
		    		if(child.gameObject.name == "edit_nick"){
		    			child.gameObject.GetComponent<Button>().onClick.AddListener(() => { editNick(); });
		    		}
		    	}
	    		if(posicaoRanking.player){
	    			me = posicao.transform;
	    		}
		    }
	    }
	    Debug.Log(url);
	    Ranking.SetActive(true);
	    
	    // Scrolls to the player's row. A normalized position of 1 is the top, so sibling 3 of 10
	    // children gives 0.3 and a position of 0.7.
	    if(me != null)
	    {
	    	float index = (float)me.GetSiblingIndex() / (float)ScrollRanking.content.transform.childCount;
	    	ScrollRanking.verticalNormalizedPosition = 1 - index;
	    }
	    
	}

	/// <summary>
	/// Loads a bottom banner once, at start; the unit id and test device strings are used as they
	/// stand.
	/// </summary>
	private void RequestBanner()
    {
      	string adUnitId = "YOUR_BANNER_AD_UNIT_ID";

      // Create a 320x50 banner at the bottom of the screen.
      this.bannerView = new GoogleMobileAds.Api.BannerView(adUnitId, GoogleMobileAds.Api.AdSize.Banner, GoogleMobileAds.Api.AdPosition.Bottom);
      // Load a banner ad.
      GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder()
                .AddTestDevice("SIMULATOR")  // My test device.
                .AddTestDevice("YOUR_TEST_DEVICE_ID_1")  // An example device ID
                .AddTestDevice("YOUR_TEST_DEVICE_ID_2")
                .Build();
      this.bannerView.LoadAd(request);
      this.bannerView.Show();

    }


    /// <summary>
    /// Destroys the previous interstitial before creating a new one, so each round has a single ad
    /// object.
    /// </summary>
    private void RequestInterstitial()
    {

    	string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";

	    // Initialize an InterstitialAd.
	    if(this.interstitial != null)
			this.interstitial.Destroy();
	    this.interstitial = new GoogleMobileAds.Api.InterstitialAd(adUnitId);
	    GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder()
                .AddTestDevice("SIMULATOR")  // My test device.
                .AddTestDevice("YOUR_TEST_DEVICE_ID_1")  // An example device ID
                .AddTestDevice("YOUR_TEST_DEVICE_ID_2")
                .Build();
	    // Load the interstitial with the request.
	    this.interstitial.LoadAd(request);
	}

	/// <summary>
	/// Sets EditNick so that the next sendNick only stores the nick locally.
	/// </summary>
	public void editNick(){
		EditNick = true;
		InputNick.text = PlayerPrefs.GetString("nick");
		Nick.SetActive(true);
	}

	/// <summary>
	/// Ignored while stopTime is true, before a round and after it ends. Time.timeScale 0 halts
	/// physics and the countdown, because countTime uses Time.deltaTime; sprite 1 shows the paused
	/// state and sprite 0 the running state.
	/// </summary>
	public void ClickPauseGame(){
		if(stopTime){
			return;
		}

		if(!PauseGame){
			PauseGame = true;
			Time.timeScale=0;
			PauseButton.GetComponent<Image>().sprite = ImagePauseButton[1];
		}else{
			PauseGame = false;
			Time.timeScale=1;
			PauseButton.GetComponent<Image>().sprite = ImagePauseButton[0];
		}
	}

	#region Json Helper

	/// <summary>
	/// JsonUtility cannot parse a top-level array, so the reply "[{...}]" is wrapped as { "array":
	/// [{...}] } and read through Wrapper.
	/// </summary>
	public class JsonHelper
	{
	    public static T[] getJsonArray<T>(string json)
	    {
	        string newJson = "{ \"array\": " + json + "}";
	        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>> (newJson);
	        return wrapper.array;
	    }

	    [Serializable]
	    private class Wrapper<T>
	    {
	        public T[] array;
	    }
	}
	#endregion
}
