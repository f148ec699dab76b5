/*
 * A ball the player drags and throws; it scores when it passes the hoop triggers in order. Input
 * and throws are ignored while the gameController on "main" has stopTime set, and a press only
 * starts once its initGame is true. On release, impulses proportional to the ball's position
 * launch it and count a shot. The ball asks for the next ball and destroys itself 15 seconds
 * later. Triggers and collisions update the score and the streak on that same controller and play
 * sounds.
 */
using UnityEngine;
using System.Collections;

public class ball : MonoBehaviour
{
	/// <summary>
	/// The ball is placed here in Start.
	/// </summary>
	private Vector3 initPosition= new Vector3(0,-0.2f,-6.5f);

	private float powerBall;
	private float timeToShot;

	public AudioClip[] Audio = new AudioClip[3];

	/// <summary>
	/// indica se a bola comecou a ser lancada
	/// </summary>
	private bool initShot;

	/// <summary>
	/// indica se a bola finalizou o lançamento
	/// </summary>
	private bool endShot;

	/// <summary>
	/// indica se a preparacao da bola be começou;
	/// </summary>
	private bool initNextBall;

	/// <summary>
	/// Set by the BeforePoint trigger. A ball that reaches Point without first passing BeforePoint
	/// does not score.
	/// </summary>
	private bool beforePointChecked;
	/// <summary>
	/// Keeps a ball from scoring twice if it re-enters Point.
	/// </summary>
	private bool pointChecked;

	/// <summary>
	/// pontos que vale uma cesta feita com esta bola
	/// </summary>
	public int NumberPoint = 1;

	/// <summary>
	/// Makes a miss reset the streak at most once per ball, however many times it bounces on Chao.
	/// </summary>
	private bool zerouSeguidos;

	void Start ()
	{
		transform.position = initPosition;
	}

	void Update ()
	{
		if (GameObject.Find("main").GetComponent<gameController>().stopTime)
			return;

		if (!initNextBall && initShot && !endShot)
		{
			// The depth of 3 only fixes the screen-to-world mapping. The ball follows the cursor
			// in x and y but keeps its own z.
			Vector3 mousePosAtual =  Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y, 3));
			transform.position = new Vector3(mousePosAtual.x,mousePosAtual.y,transform.position.z);
			timeToShot += Time.deltaTime;
		};
	}

	void OnMouseDown()
	{
		if (GameObject.Find("main").GetComponent<gameController>().stopTime)
			return;

		// initNextBall is never reset, so each ball can be thrown only once.
		if (!initNextBall && Input.GetButtonDown("Fire1"))
		{
			if (! GameObject.Find("main").GetComponent<gameController>().initGame)
				return;
			
			initShot = true;
		}
	}

	void OnMouseUp()
	{
		if (GameObject.Find("main").GetComponent<gameController>().stopTime)
			return;

		if (!initNextBall && Input.GetButtonUp("Fire1") && initShot)
		{
			initShot = false;
			endShot = true;
			GetComponent<Rigidbody>().isKinematic = false;
			// Each impulse scales with where the ball was released. An x of 0.5 gives 20 along
			// camera right; if z is still the starting -6.5, the forward push is 65.
			GetComponent<Rigidbody>().AddForce(Camera.main.transform.right*transform.position.x * 40, ForceMode.Impulse);
			GetComponent<Rigidbody>().AddForce(Camera.main.transform.up*transform.position.y * 40, ForceMode.Impulse);
			GetComponent<Rigidbody>().AddForce(Camera.main.transform.forward*transform.position.z *-10, ForceMode.Impulse);
			if (!initNextBall)
			{
				initNextBall = true;
				StartCoroutine (initAnotherBall ());
				// A shot is counted on every throw, whether or not it scores.
				GameObject.Find("main").GetComponent<gameController>().addPointAndShot(gameController.addTipo.shot, 1);
			}
			timeToShot = 0;
		}
	}
	IEnumerator initAnotherBall()
	{
		yield return new WaitForSeconds (0.2f);
		GameObject.Find ("main").GetComponent<gameController> ().initBall ();
		// The ball stays in the scene for 15 seconds after the next ball is requested.
		yield return new WaitForSeconds (15f);
		Destroy (gameObject);
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "BeforePoint")
		{
			beforePointChecked = true;
		}
		
		if(other.tag=="Point" && beforePointChecked && !pointChecked)
		{
			GameObject.Find("main").GetComponent<gameController>().addPointAndShot(gameController.addTipo.point, NumberPoint);
			// The streak is raised before the achievement check, so the check sees the new count.
			int newBallsInRow = GameObject.Find("main").GetComponent<gameController>().NumberBallInRow + 1;
			GameObject.Find("main").GetComponent<gameController>().NumberBallInRow = newBallsInRow;
			GameObject.Find("main").GetComponent<optionsController> ().CheckAchievement(newBallsInRow);
			pointChecked = true;
		}

		if (other.tag == "Rede") {
			AudioSource audio = GetComponent<AudioSource> ();
			audio.PlayOneShot (Audio [2]);
		}

		
	}

	void OnCollisionEnter(Collision collision)
	{
		AudioSource audio = GetComponent<AudioSource>();
		if (collision.collider.tag == "Aro") {
			// The rim's own AudioSource plays the sound instead of the ball's.
			audio = collision.collider.gameObject.GetComponent<AudioSource> ();
			audio.PlayOneShot (Audio [1]);
		}
		else if(collision.collider.tag == "Chao"){

			audio.volume = 0.2f;
			audio.PlayOneShot(Audio[0]);

			// Hitting Chao before scoring ends the streak at 0.
			if (!pointChecked && !zerouSeguidos) {

				GameObject.Find("main").GetComponent<gameController>().NumberBallInRow = 0;
				GameObject.Find("main").GetComponent<optionsController> ().CheckAchievement (0);

				zerouSeguidos = true;
			}
		}
		else{
			audio.PlayOneShot(Audio[0]);
		}

		
	}

}
