/*
 * Runs the thief guild tutorial. Start finds the camera, player, instructor and guard, refills the
 * hero's life, and picks a stage from which story keys are missing. The stage is chosen only in
 * Start. While both game states are Game, Update runs that stage's check each frame, which limits
 * the hero's controls and plays a success or failure dialog. Dialog actions come back through
 * Callback, registered on the dialog player, to teleport the instructor or let the guard react.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
	enum TutorialState
	{
		SimpleTalk,
		See,
		Run, // will run and take magnite
		RunAndSee,
		Jump,
		Climb,
		Bo,
		Slingshot,
	}
	
	Transform target;
	GameObject mainCamera;
	GameObject player;
	GameObject master;
	GameObject bob;
	MainCharacterControl playerControl;
	/// <summary>
	/// SimpleTalk matches no branch in Update, so no check runs until Start picks another stage.
	/// </summary>
	TutorialState tutorialState = TutorialState.SimpleTalk;
	float seenTime;
	float timer;
	
	// Use this for initialization
	void Awake ()
	{
	}

	void Start ()
	{
		mainCamera = GameObject.FindGameObjectWithTag ("MainCamera");
		player = GameObject.FindGameObjectWithTag ("Player");
		// Every tutorial attempt begins with full life, which matters for the Bo stage's death
		// check.
		SaveData.hero.life = SaveData.hero.lifeMax;



		master = GameObject.FindGameObjectWithTag ("Instructor");
		// Turns off the instructor's trigger child.
		master.transform.Find ("trigger").gameObject.SetActive (false);
		bob = GameObject.FindGameObjectWithTag ("Guard");
		// The guard starts calm; the EnableBob dialog action releases him.
		if (bob)
			bob.GetComponent<Ia> ().keepCalm = true;
		target = master.transform;
		if (player)
			playerControl = player.GetComponent<MainCharacterControl> ();
		
		// The first missing key decides the stage. Example: with tutorial1 and tutorial2 present
		// but tutorial3 missing, the stage is RunAndSee.
		if (!SaveData.story.ContainsKey ("tutorial1")) {
			tutorialState = TutorialState.See;
		} else if (!SaveData.story.ContainsKey ("tutorial2")) {
			tutorialState = TutorialState.Run;
		} else if (!SaveData.story.ContainsKey ("tutorial3")) {
			tutorialState = TutorialState.RunAndSee;
		} else if (!SaveData.story.ContainsKey ("tutorial4")) {
			tutorialState = TutorialState.Climb;
		} else if (SaveData.story.ContainsKey ("tutorialBoToDo")
		           && !SaveData.story.ContainsKey ("tutorialBoDone")) {
			tutorialState = TutorialState.Bo;
		} else if (SaveData.story.ContainsKey ("tutorialSlingshotToDo")
		           && !SaveData.story.ContainsKey ("tutorialSlingshotDone")) {
			tutorialState = TutorialState.Slingshot;
		}

		// Callback is registered each time Start runs, including the retries from Update.
		MasterManager.GetDialogPlayer ().SetCallback (Callback);
	}

	void Callback (Dialog dialog)
	{
		Debug.Log ("Callback " + dialog.GetAction ());

		if (dialog.GetAction ().Contains ("Move")) {
			Debug.Log ("perform move " + Utils.GetFullName (master));
			
			// was not found, weird
			master = GameObject.FindGameObjectWithTag ("Instructor");
			Debug.Log ("perform move " + Utils.GetFullName (master));
			
			
			// Five smoke puffs are stacked 0.36 apart, from the instructor's feet up to 1.44 above
			// them.
			for (int i = 0; i < 5; ++i)
				Utils.Instantiate (Resources.Load ("Prefabs/Effects/Particles/Smoke/zenSmoke"), 
				               master.transform.position + i * 0.36f * Vector3.up, Quaternion.identity);
			Utils.MoveAtFrame (master, "thiefGuildTutorial001/frame_instructorTeleport");
			master.GetComponent<NPC> ().ReInitOrientation ();
		} else if (dialog.GetAction ().Contains ("EnableBob")) {
			bob.GetComponent<Ia> ().keepCalm = false;
		}	
	}

	void TutorialSee ()
	{
		if (GameManager.GetGameState () == GameManager.GameState.Game
		    && GameManager.GetInGameState () == GameManager.InGameState.Game) {
			playerControl.enableMove = false;
			playerControl.enableJump = false;
			playerControl.enableAct = false;
			// The instructor must stay in view for more than 2 seconds in a row; losing sight
			// resets the count.
			if (Utils.CameraSees (mainCamera, target, Utils.tutorialSeeMask)) {
				seenTime += Time.deltaTime;
				if (seenTime > 2.0f)
					MasterManager.GetDialogPlayer ().Play ("tuto01WellDone");
			} else
				seenTime = 0.0f;
		}
	}

	void TutorialRun ()
	{
		if (GameManager.GetGameState () == GameManager.GameState.Game
		    && GameManager.GetInGameState () == GameManager.InGameState.Game) {
			playerControl.enableJump = false;
			playerControl.enableAct = false;
			
			
			// Success means reaching within 1.5 units of the instructor.
			if (Vector3.Distance (player.transform.position, target.position) < 1.5f) {
				MasterManager.GetDialogPlayer ().Play ("tuto02WellDone");		
			}
		}
		
	}

	void TutorialRunAndSee ()
	{
		if (GameManager.GetGameState () == GameManager.GameState.Game
		    && GameManager.GetInGameState () == GameManager.InGameState.Game) {
			playerControl.enableJump = false;
			playerControl.enableAct = false;
			
			
			// failed, just reminder
			if (!Utils.CameraSees (mainCamera, target, Utils.tutorialSeeMask)) {
				MasterManager.GetDialogPlayer ().Play ("tuto03Failed");
			}
			
			// Do the quest, whatever the vision is
			if (Vector3.Distance (player.transform.position, target.position) < 1.5f
			    && GameManager.GetGameState () == GameManager.GameState.Game
			    ) {
				MasterManager.GetDialogPlayer ().Play ("tuto03WellDone");			
			}
		}
	}

	void TutorialClimb ()
	{
		if (GameManager.GetGameState () == GameManager.GameState.Game
		    && GameManager.GetInGameState () == GameManager.InGameState.Game) {
			playerControl.enableAct = false;
			
			// done
			if (Vector3.Distance (player.transform.position, target.position) < 1.5f) {
				MasterManager.GetDialogPlayer ().Play ("tuto04WellDone");		
				
			}		
		}
		
	}

	void TutorialSlingshot ()
	{
		if (GameManager.GetGameState () == GameManager.GameState.Game
		    && GameManager.GetInGameState () == GameManager.InGameState.Game) {
			
			// The guard tracking the hero counts as failure, and he is calmed again.
			if (bob.GetComponent<Ia> ().GetState () == Ia.State.Track) {
				// failed!
				MasterManager.GetDialogPlayer ().Play ("tutoSlingshotFailed");
				bob.GetComponent<Ia> ().keepCalm = true;
			}
			// done
			if (Vector3.Distance (player.transform.position, target.position) < 1.5f) {
				MasterManager.GetDialogPlayer ().Play ("tutoSlingshotWellDone");
				bob.GetComponent<Ia> ().keepCalm = true;
			}
			
		}		
		
	}

	void TutorialBo ()
	{
		if (GameManager.GetGameState () == GameManager.GameState.Game
		    && GameManager.GetInGameState () == GameManager.InGameState.Game) {
			
			
			// Bob fall asleep?
			if (bob.GetComponent<Ia> ().GetState () == Ia.State.Sleep) {
				// The guard must stay asleep for more than 2 seconds in a row; waking resets the
				// timer.
				timer += Time.deltaTime;
			} else
				timer = 0.0f;
			
			if (timer > 2.0f) {
				MasterManager.GetDialogPlayer ().Play ("tutoBoWellDone");
			}
			
			// The hero dying fails the stage and calms the guard.
			if (player.GetComponent<MainCharacterControl> ().GetLife () <= 0.0f) {
				MasterManager.GetDialogPlayer ().Play ("tutoBoFailed");
				bob.GetComponent<Ia> ().keepCalm = true;
			}
			
		}
		
	}
	
	// Update is called once per frame
	void Update ()
	{	
		// Retries Start while no Player-tagged object is found; until one exists, no stage check
		// runs.
		if (!player) {
			Start ();
		}
		if (!player) {
			return;
		}	
		if (tutorialState == TutorialState.See) {
			TutorialSee ();		
		} else if (tutorialState == TutorialState.Run) {
			TutorialRun ();
		} else if (tutorialState == TutorialState.RunAndSee) {
			TutorialRunAndSee ();
		} else if (tutorialState == TutorialState.Climb) {
			
			TutorialClimb ();
		} else if (tutorialState == TutorialState.Bo) {
			TutorialBo ();
		} else if (tutorialState == TutorialState.Slingshot) {
			TutorialSlingshot ();
		}
	}
}
