/*
 * Runs the aqualums contest cutscene as a chain of Scene020 step methods: setting up the camera
 * and player, spawning contestants, speakers, pirates, explosions and sounds, switching camera
 * clips, and handing back gameplay. Scene020Init must run first, because it caches the player's
 * pose, the main camera, the pirate ship, the pontoon and the goal frame that later steps use.
 * Scene020End restores them. Timed sub-steps run as coroutines, Update sails the ship after the
 * pontoon blows up, and OnGUI fades the end title in and out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scene020_aqualumsContest : MonoBehaviour 
{
	private Camera camera0;
	/// <summary>
	/// Contestants are indexed 0 to 2 in spawn order; the bow and return steps need all three, so
	/// they must wait until GirlsSpawn has finished (3 s).
	/// </summary>
	private List<GameObject> girls = new List<GameObject>();
	/// <summary>
	/// Index 0 is the pirate from Scene020InstantiatePirate; 1 to 3 are the fleeing pirates, in
	/// spawn order.
	/// </summary>
	private List<GameObject> pirates = new List<GameObject>();
	
	private GameObject boat;
	
	private Camera mainCamera;
	
	private GameObject player;
	/// <summary>
	/// Saved in Init and written back in Scene020End.
	/// </summary>
	private Vector3 playerPos;
	private Quaternion playerRot;
	private Transform playerParent;
	
	private GameObject pirateShip;
	private GameObject piratePontoon;
	
	/// <summary>
	/// Set by Scene020ShipGoes; while true, Update moves the ship toward shipGoal.
	/// </summary>
	private bool moveShip;
	
	float speed;
	GameObject shipGoal;
	
	bool show;
	float alphaTitle;
	/// <summary>
	/// Frame in which OnGUI last stepped alphaTitle; OnGUI can run several times per frame, once
	/// for each GUI event.
	/// </summary>
	int alphaTitleFrame = -1;

	private GUISkin skin;
	
	private void Scene020Init() 
	{
		player = GameObject.FindGameObjectWithTag("Player");
		if (player) 
		{
			playerPos = player.transform.position;
			playerRot = player.transform.rotation;
			playerParent = player.transform.parent;
			// CutsceneAnim is 1 here, 0 when the hero runs or the scene ends, and 2 after the ship
			// leaves.
			player.GetComponentInChildren<Animator>().SetInteger("CutsceneAnim",1);
		}
		Utils.MoveAtFrame(player, "frameHeroSeat");
		
		mainCamera = Camera.main;
		
		skin = (GUISkin)Resources.Load("GUISkins/basicTheme");
		
		Debug.Log("Scene020_Init");
		// The camera is created only once, so repeating Init reuses it.
		if (!camera0) 
		{
			camera0 = Utils.Instantiate(Resources.Load("Prefabs/Utils/cutSceneCamera")).camera;
			camera0.transform.parent = GameObject.Find("aqualums").transform;
		}
		
		GameManager.SetCutSceneInGameState();	
		
		Utils.SetActiveCamera(camera0);
		camera0.animation.Play("scene020_cameraAqualumsContest");
		DayManager.Get().normalizedTime = 0.7f;
		
		// GameObject.Find skips inactive objects, so the ship and pontoon are cached before being
		// hidden; the kidnapping step reactivates them through these fields.
		pirateShip = GameObject.Find("aqualumsPirateShip_nostatic");
		pirateShip.SetActive(false);
		piratePontoon = GameObject.Find("aqualumsPiratePontoon");
		piratePontoon.SetActive(false);
		shipGoal = GameObject.Find("frameShipGoal");
	}

	private void Scene020Blabla() 
	{
		StartCoroutine(BlablaCoroutine());
	}
	
	/// <summary>
	/// Three invisible speakers say their lines one second apart.
	/// </summary>
	private IEnumerator BlablaCoroutine() 
	{
		GameObject blablaMale = Utils.Instantiate("Prefabs/Utils/invisibleSpeaker","frameGuyBlabla");
		Speaker s = blablaMale.GetComponent<Speaker>();
		s.AddSentence(MasterManager.Get().globalLocalization.GetLine("guyBlabla"), Color.yellow);
		
		Debug.Log("Bla bla");
		
		
		
		yield return new WaitForSeconds(1f);
		GameObject sandwichMale = Utils.Instantiate("Prefabs/Utils/invisibleSpeaker","frameGuySandwich");
		Speaker s2 = sandwichMale.GetComponent<Speaker>();
		s2.AddSentence(MasterManager.Get().globalLocalization.GetLine("guySandwich"), Color.yellow,2f);
		
		yield return new WaitForSeconds(1f);
		GameObject hahaMale = Utils.Instantiate("Prefabs/Utils/invisibleSpeaker","frameGirlHaha");
		Speaker s3 = hahaMale.GetComponent<Speaker>();
		s3.AddSentence(MasterManager.Get().globalLocalization.GetLine("guyHaha"), Color.yellow);
	}
	
	private void Scene020_GirlsSpawn() 
	{
		StartCoroutine(GirlsSpawn());
	}
	
	/// <summary>
	/// Three contestants spawn 1.5 s apart along a shared path that ends at each one's own final
	/// frame (F1, F2, F3).
	/// </summary>
	private IEnumerator GirlsSpawn() 
	{
		girls.Add(Utils.Instantiate("Prefabs/Characters/Lia/liaCosplay1Cutscene"));
		girls[girls.Count-1].transform.parent = GameObject.Find("aqualums").transform;	
		girls[girls.Count-1].GetComponent<CutsceneIA>().SetPath(new string[]{"frameGirl0","frameGirl1","frameGirl2","frameGirl4","frameGirlF1"});
		
		yield return new WaitForSeconds(1.5f);
		
		girls.Add(Utils.Instantiate("Prefabs/Characters/Lia/liaCosplay2Cutscene"));
		girls[girls.Count-1].transform.parent = GameObject.Find("aqualums").transform;
		girls[girls.Count-1].GetComponent<CutsceneIA>().SetPath(new string[]{"frameGirl0","frameGirl1","frameGirl2","frameGirl4","frameGirlF2"});
		
		yield return new WaitForSeconds(1.5f);
		
		girls.Add(Utils.Instantiate("Prefabs/Characters/Lia/liaCosplay3Cutscene"));
		girls[girls.Count-1].transform.parent = GameObject.Find("aqualums").transform;
		girls[girls.Count-1].GetComponent<CutsceneIA>().SetPath(new string[]{"frameGirl0","frameGirl1","frameGirl2","frameGirl4","frameGirlF3"});
	}
	
	/// <summary>
	/// Walks the contestants back along their spawn paths in reverse, after they stop bowing.
	/// </summary>
	private void Scene020_GirlsReturn() 
	{
		girls[0].GetComponent<CutsceneIA>().UnsetBool("IsBowing");
		girls[1].GetComponent<CutsceneIA>().UnsetBool("IsBowing");
		girls[2].GetComponent<CutsceneIA>().UnsetBool("IsBowing");
		
		girls[0].GetComponent<CutsceneIA>().SetPath(new string[]{"frameGirlF1","frameGirl4","frameGirl2","frameGirl1","frameGirl0"});
		girls[1].GetComponent<CutsceneIA>().SetPath(new string[]{"frameGirlF2","frameGirl4","frameGirl2","frameGirl1","frameGirl0"});
		girls[2].GetComponent<CutsceneIA>().SetPath(new string[]{"frameGirlF3","frameGirl4","frameGirl2","frameGirl1","frameGirl0"});
	}

	private void Scene020CameraChangeAnimStage() 
	{
		camera0.animation.Play("scene020_cameraAqualumsStageEntering");
		// Sample applies the new clip's pose at once, before IdentityRotation is refreshed.
		camera0.animation.Sample();
		camera0.GetComponentInChildren<IdentityRotation>().ForceUpdate();
		StartCoroutine(GirlsBow());
	}
	
	/// <summary>
	/// Bows are staggered: 0.5 s, then 0.2 s.
	/// </summary>
	private IEnumerator GirlsBow()
	{
		girls[0].GetComponent<CutsceneIA>().SetBool("IsBowing");
		yield return new WaitForSeconds(0.5f);
		girls[1].GetComponent<CutsceneIA>().SetBool("IsBowing");
		yield return new WaitForSeconds(0.2f);
		girls[2].GetComponent<CutsceneIA>().SetBool("IsBowing");
	}
	
	private void Scene020CameraChangeAnimStage0() 
	{
		camera0.animation.Play("scene020_cameraAqualumsStageEntering0");
		camera0.animation.Sample();
		camera0.GetComponentInChildren<IdentityRotation>().ForceUpdate();
	}

	/// <summary>
	/// Jumps the stage clip to the given time and ties the day cycle and music to it. With time 9,
	/// t = (9-5)/8 = 0.5, so normalizedTime is 0.8 and the volume is 0.5. Lerp clamps t, so times
	/// up to 5 give 0.75 at full volume, and times from 13 on give 0.85 in silence.
	/// </summary>
	private void Scene020JumpCut(float time) 
	{
		camera0.animation["scene020_cameraAqualumsStageEntering"].time = time;
		camera0.animation.Sample();
		camera0.GetComponentInChildren<IdentityRotation>().ForceUpdate();
	
		DayManager.Get().normalizedTime = Mathf.Lerp(0.75f,0.85f,(time-5f)/8f);
		DayManager.Get().ForceUpdate();
		
		MasterManager.Get().masterMusicVolume = Mathf.Lerp(1f,0f,(time-5f)/8f);
	}

	private void Scene020InstantiatePirate()
	{
		pirates.Add(Utils.Instantiate("Prefabs/Characters/Pirate/pirateCutscene","framePirateSpawn"));
	}

	private void Scene020CameraChangeAnimKidnapping() 
	{
		// Restores the volume that Scene020JumpCut faded out.
		MasterManager.Get().masterMusicVolume = 1f;
		camera0.animation.Play("scene020_cameraAqualumsKidnapping");
		camera0.animation.Sample();
		camera0.GetComponentInChildren<IdentityRotation>().ForceUpdate();
		pirateShip.SetActive(true);
		piratePontoon.SetActive(true);
		
		StartCoroutine(KidnappingCoroutine());
	}
	
	/// <summary>
	/// Timeline: music starts after 8 s, then four dust explosions with three fleeing pirates
	/// between them, then pirate and contestant lines and the hero running off.
	/// </summary>
	private IEnumerator KidnappingCoroutine() 
	{
		// Destroy leaves the entry in the list, so the fleeing pirates still take indices 1 to 3,
		// which the lines below rely on.
		Destroy(pirates[0]);
		
		yield return new WaitForSeconds(8f);
		MusicManager.Get().AddMusic(Resources.Load("Musics/aqualumsContestKidnapping") as AudioClip, 10);
		
		Scene020InstantiateDustExplosion("1");
		
		yield return new WaitForSeconds(2f);
		
		GameObject s = Utils.Instantiate("Prefabs/Utils/invisibleSpeaker","frameKidnap1");
		s.GetComponent<Speaker>().AddSentence(MasterManager.Get().globalLocalization.GetLine("girlKidnap1"), Color.magenta, 2f);
		
		yield return new WaitForSeconds(1.7f);
		SpawnFleeingPirate();

		yield return new WaitForSeconds(0.5f);
		
		Scene020InstantiateDustExplosion("2");
		
		yield return new WaitForSeconds(0.5f);
		SpawnFleeingPirate();
		
		yield return new WaitForSeconds(0.5f);
		
		Scene020InstantiateDustExplosion("3");
		
		yield return new WaitForSeconds(0.5f);
		SpawnFleeingPirate();
		
		yield return new WaitForSeconds(0.5f);
		Scene020InstantiateDustExplosion("4");
		
		yield return new WaitForSeconds(2.7f);
		pirates[1].GetComponent<Speaker>().AddSentence(MasterManager.Get().globalLocalization.GetLine("pirateHoyHoy"), Color.red);
		
		player.GetComponentInChildren<Animator>().SetInteger("CutsceneAnim",0);
		Scene020HeroRuns();
		yield return new WaitForSeconds(1f);
		pirates[3].GetComponent<Speaker>().AddSentence(MasterManager.Get().globalLocalization.GetLine("girlKidnap3"), Color.magenta);
		
		yield return new WaitForSeconds(1.5f);
		player.GetComponent<Speaker>().AddSentence(MasterManager.Get().globalLocalization.GetLine("heroLia"), Color.blue);
	}
	
	/// <summary>
	/// Spawns a pirate at framePirate1 and attaches a bag to the right-hand weapon bone, with zero
	/// local offset and a fixed 90/90 rotation. It then plays the flee clip with the
	/// running-with-bag animator flag.
	/// </summary>
	private void SpawnFleeingPirate() 
	{
		pirates.Add(Utils.Instantiate("Prefabs/Characters/Pirate/pirateCutscene","framePirate1"));
		GameObject bag = Utils.Instantiate("Prefabs/Items/pirateBag");
		pirates[pirates.Count-1].transform.parent = GameObject.Find("aqualums").transform;
		Transform hand = pirates[pirates.Count-1].transform.Find("pirate/Armature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r/handWeapon");
		
		bag.transform.parent = hand;
		bag.transform.localRotation = Quaternion.Euler(0,90,90);
		bag.transform.localPosition = Vector3.zero;
		
		pirates[pirates.Count-1].animation.Play("scene020_pirateFleeing");
		pirates[pirates.Count-1].GetComponentInChildren<Animator>().SetBool("IsRunningWithBag",true);
	}
	
	/// <summary>
	/// i is a frame suffix: "2" places the burst, echo and bomb sound at frameExplosion2.
	/// </summary>
	private void Scene020InstantiateDustExplosion(string i) 
	{
		Utils.Instantiate("Prefabs/Effects/Particles/Explosion/dustExplosionBurst","frameExplosion"+i);
		Utils.Instantiate("Prefabs/Utils/soundEcho","frameExplosion"+i);
		Utils.Instantiate("Prefabs/Sounds/bombSound","frameExplosion"+i);
	}

	private void Scene020HeroRuns() 
	{
		player.transform.parent = GameObject.Find("aqualums").transform;	
		player.animation.Play("scene020_heroRuns");
	}

	private void Scene020ShipGoes() 
	{
		// Destroys each pirate object but leaves the list entries in place.
		foreach (GameObject p in pirates) 
		{
			Destroy(p);
		}
		Utils.Instantiate("Prefabs/Effects/Particles/Explosion/explosionBurst",piratePontoon.transform.position, Quaternion.identity);
		// Drops the pontoon position to y = 0: a pontoon at (5, 2, 3) gives (5, 0, 3).
		Utils.Instantiate("Prefabs/Effects/Particles/Explosion/plankExplosion",piratePontoon.transform.position-piratePontoon.transform.position.y*Vector3.up, Quaternion.identity);
		Utils.Instantiate("Prefabs/Utils/soundEcho",piratePontoon.transform.position, Quaternion.identity);
		Utils.Instantiate("Prefabs/Sounds/bombSound",piratePontoon.transform.position, Quaternion.identity);
		Destroy(piratePontoon);
		moveShip = true;
		
		StartCoroutine(ShipGoesCoroutine());
	}
	
	private IEnumerator ShipGoesCoroutine() 
	{
		yield return new WaitForSeconds(0.5f);			
		player.GetComponent<Speaker>().AddSentence(MasterManager.Get().globalLocalization.GetLine("heroNooo"), Color.blue);
		yield return new WaitForSeconds(2f);			
		player.GetComponentInChildren<Animator>().SetInteger("CutsceneAnim",2);	
	}

	private void Scene020ShowEndTitle() 
	{
		show = true;
	}
	
	private void Scene020PlayerStartsRunning() 
	{
		// Returns the player to their original parent before the run clip plays.
		player.transform.parent = playerParent;	
		player.animation.Play("scene000_heroRuns");
	}
	
	private void Scene020_HoyHoy() 
	{
		Debug.Log("pirate 1");
	}

	private void Scene020FadeOut() 
	{
		FadeScreenManager.Get().FadeOut(10f);
	}
	
	private void Scene020LoadChapter2()
    {
		// Demo builds go to the demo credits; other builds load aqualums.
		if (MasterManager.demoRelease)
		{
			StoryManager.Get().LoadLevel("creditsDemo");		
	    } 
	    else 
	    {
			StoryManager.Get().LoadLevel("aqualums");	
	   	}
	}

	/// <summary>
	/// Undoes Init: restores the player's parent, position, rotation and animation, removes the
	/// kidnapping music, reactivates the main camera and returns to play state.
	/// </summary>
	public void Scene020End() 
	{
		player.transform.parent = playerParent;	
		player.transform.position = playerPos;
		player.transform.rotation = playerRot;
		player.GetComponentInChildren<Animator>().SetInteger("CutsceneAnim",0);
		
		MusicManager.Get().RemoveMusic("aqualumsContestKidnapping");
		Utils.SetActiveCamera(mainCamera);
		GameManager.SetPlayInGameState();
	}
	
	public void Update() 
	{
		if (moveShip) 
		{
			// Speed grows by 0.1 per second up to 4. The step is speed·60 units per second, so
			// after 10 s the ship moves 60 units per second. The step is capped at the remaining
			// distance, so the ship stops on the goal without overshooting.
			speed += Time.deltaTime * 0.1f;
			speed = Mathf.Clamp(speed,0f,4f);
			Vector3 toGoal = shipGoal.transform.position - pirateShip.transform.position;
			pirateShip.transform.position += toGoal.normalized * Mathf.Min(speed * 60f * Time.deltaTime, toGoal.magnitude);
		}
	}
	
	private void OnGUI()
	{
		int screenWidth = Screen.width;
		int screenHeight = Screen.height;
		
		// The font size scales with screen height, while the label rectangle uses screen width for
		// every dimension.
		float fontFactor = MasterManager.fontFactor * screenHeight;
		GUI.skin = skin;
		int oldFontSize = GUI.skin.label.fontSize;
		Color oldColor = GUI.skin.label.normal.textColor;
		
		GUI.skin.label.fontSize = (int)(fontFactor * 140); 
		
		// The step applies only on the first OnGUI call of a frame, so alpha changes by 1/8 per
		// second and takes 8 s to go from 0 to 1.
		float alphaStep = alphaTitleFrame != Time.frameCount ? Time.deltaTime / 8f : 0f;
		alphaTitleFrame = Time.frameCount;
		if (show)
		{
			alphaTitle += alphaStep;
		}
		else 
		{
			alphaTitle -= alphaStep;
		}
		
		alphaTitle = Mathf.Clamp(alphaTitle,0,1);
		
		GUI.depth = 7;
		GUI.skin.label.normal.textColor = new Color(1f, 1f, 1f,alphaTitle);
		Utils.OutlinedLabel(new Rect(0.17f * screenWidth, 0.10f * screenWidth, 0.8f * screenWidth, 0.8f * screenWidth), "End of Chapter 1");
	
		
		// The label font size and color are changed on the shared skin, so they are restored for
		// other GUI code that uses it.
		GUI.skin.label.normal.textColor = oldColor;
		GUI.skin.label.fontSize = oldFontSize;

	}
	
}
