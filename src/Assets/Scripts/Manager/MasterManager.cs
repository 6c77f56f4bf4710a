/*
 * Acts as the root manager for the game. Awake removes a second copy tagged MasterManager,
 * reparents the other managers under this one and loads the global localization table. For the
 * title or credits scene it also runs the level-load setup by hand. Each frame, Update measures
 * real frame time, clamps the volume settings and combines them with the fade factor. It then adds
 * to the played time while the game runs and handles debug keys, effect toggles, cutscene skipping
 * and the Start button. OnGUI draws the frame-time readout and a software cursor.
 */
using UnityEngine;
using System.Collections;

public class MasterManager : MonoBehaviour 
{
	public bool showDevNotif = true;
	public bool backgroundZoneLoad = true;

	public GUISkin skin;
	public Texture2D cursor; // useful if cursor is invisible -> gamepad is used
	[HideInInspector] public bool usingGamepad = false; // user uses xbox controller?

	[HideInInspector] public bool showMap = false;
	[HideInInspector] public bool pause = false;

	public static float fontFactor = 0.001015625f;
	public static bool demoRelease = true;

    /// <summary>
    /// Cached by Get and shared by every caller through the static accessor.
    /// </summary>
    private static MasterManager masterManager;
    
	/// <summary>
	/// Awake replaces the inspector values of these three volumes with 1, and Update clamps them to
	/// the 0 to 1 range each frame.
	/// </summary>
	public float masterVolume = 0.1f;
		
	public float masterSoundVolume;
	public float masterMusicVolume;
	[HideInInspector] public float currentMusicVolume;

	[HideInInspector] public bool hideGameHUD = false;

	/// <summary>
	/// Frame timing uses realtimeSinceStartup, so the readout ignores time scale. highestDeltaTime
	/// keeps the worst frame until F7 resets it.
	/// </summary>
	float lastDeltaTime;
	float lastUpdateTime;
	float highestDeltaTime;
    
	public Localization globalLocalization;

	System.Collections.IEnumerator DelayedMainMenu()
	{
		yield return new WaitForSeconds(0.05f);
		MenuManager.Get().RunMainMenu();
	}

	void Awake () 
	{
		Debug.Log("MasterManager Starts");
		
		Application.targetFrameRate = 60;

		GameObject[] masterManagers;
		masterManagers = GameObject.FindGameObjectsWithTag("MasterManager");

		// Destroy other masterManager if there is another one
		if(masterManagers.Length > 1)
		{
			// A second tagged object exists, so this newly awakened copy destroys itself at once
			// and returns, leaving the existing instance's setup untouched.
			DestroyImmediate(gameObject);
			return;
		}

		// Put every other manager under
		DayManager.Get().transform.parent = transform;
		HUDManager.Get().transform.parent = transform;
		ControlManager.Get().transform.parent = transform;
		StoryManager.Get().transform.parent = transform;
		GameManager.Get().transform.parent = transform;
		MenuManager.Get().transform.parent = transform;
		LevelManager.Get().transform.parent = transform;
		NotificationManager.Get().transform.parent = transform;
		PathFindingManager.Get().transform.parent = transform;
		FadeScreenManager.Get().transform.parent = transform;
		MusicManager.Get().transform.parent = transform;

		// GetLine calls elsewhere, such as LevelManager zone names, notifications and OnGUI,
		// depend on this table being loaded here in Awake.
		globalLocalization = new Localization();
		globalLocalization.LoadFromString(((TextAsset)Resources.Load("Texts/globalLocalization")).text);

		masterVolume = 1.0f;
		masterSoundVolume = 1.0f;
		masterMusicVolume = 1.0f;

		// Seeds the timer so the first Update measures time since Awake rather than since startup.
		lastUpdateTime = Time.realtimeSinceStartup;

		// First time play -> Set english language
		if(!PlayerPrefs.HasKey("Language"))
		{
			PlayerPrefs.SetInt("Language",1);
			PlayerPrefs.Save();
		}

		// A low priority makes background scene loading take less time per frame.
		Application.backgroundLoadingPriority = ThreadPriority.Low;

		// Ensures Camera.main exists before OnLevelWasLoaded repositions it.
		if(!Camera.main) Instantiate(Resources.Load("Prefabs/Utils/mainCamera"));

		// Unity does not call OnLevelWasLoaded for the first scene, so it is called here by hand.
		// Editor and debug builds also route a directly opened gameplay scene through
		// StoryManager; release builds only handle title and credits.
		if(Application.isEditor || Debug.isDebugBuild)
		{
			if(Application.loadedLevelName == "titleMenu" || Application.loadedLevelName == "credits")
			{
				OnLevelWasLoaded(0);
			} else {
				StoryManager.Get().LoadLevel(Application.loadedLevelName);
			}
		} else {
			if(Application.loadedLevelName == "titleMenu" || Application.loadedLevelName == "credits")
			{
				OnLevelWasLoaded(0);
			}
		}

		// player stays null if nothing tagged Player exists yet. UpdatePlayerLinks searches only
		// while player is null, so it can be called again later.
		UpdatePlayerLinks();
	}
	
	/// <summary>
	/// Unity's overloaded equality treats a destroyed instance as null, so Get searches or
	/// instantiates again after the cached one is destroyed.
	/// </summary>
	public static MasterManager Get() 
	{
		if(masterManager == null)
		{
			GameObject x = GameObject.FindGameObjectWithTag("MasterManager");
			if(x == null)
				x = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
			
			masterManager = x.GetComponent<MasterManager>();
		}
		return masterManager;
	}

	public static DialogPlayer GetDialogPlayer()
	{
		// DialogPlayer sits on the same GameObject as this manager; the result is null when it is
		// not attached.
		return MasterManager.Get().GetComponent<DialogPlayer>();
	}
    
	public static GameObject player;
	public static MainCharacterControl playerControl;
		
	public void UpdatePlayerLinks()
	{
		if(player == null)
		{
			player = GameObject.FindGameObjectWithTag("Player");
			if(player != null)
			{
				playerControl = player.GetComponent<MainCharacterControl>();
			}
		}
	}

	AsyncOperation async;
	
	void Update () 
	{
		lastDeltaTime = Time.realtimeSinceStartup - lastUpdateTime;
		lastUpdateTime = Time.realtimeSinceStartup;

		if(lastDeltaTime > highestDeltaTime)
		{
			highestDeltaTime = lastDeltaTime;
		}


		masterVolume = Mathf.Clamp( masterVolume, 0.0f, 1.0f );
		masterSoundVolume = Mathf.Clamp( masterSoundVolume, 0.0f, 1.0f );
		masterMusicVolume = Mathf.Clamp( masterMusicVolume, 0.0f, 1.0f );
		
		// The fade factor scales both outputs: fade 0.5, sound 1 and master 0.8 give a listener
		// volume of 0.4. Music volume is only stored in currentMusicVolume for other code to read.
		AudioListener.volume = FadeScreenManager.Get().GetFactor() * masterSoundVolume * masterVolume;
		currentMusicVolume = FadeScreenManager.Get().GetFactor() * masterMusicVolume * masterVolume;
		
		if(GameManager.GetGameState() == GameManager.GameState.Running)
		{
			// Uses scaled Time.deltaTime, so paused or slowed time adds less.
			SaveData.playedTime += Time.deltaTime;
		}

		// screenshot incompatible with loading screen
		if(GameManager.GetGameState() == GameManager.GameState.Loading || FadeScreenManager.Get().GetFactor() < 1.0f)
		{
			// Everything below, including debug keys, effect toggles and menu input, is skipped
			// while loading or while the fade factor is below 1.
			return;
		}

		// cheats
		if(Input.GetKeyDown(KeyCode.F1) && Debug.isDebugBuild)
		{
			System.DateTime now = System.DateTime.Now;
			// The file name is the year followed by two-digit month, day, hour, minute and second.
			string path="D:\\tmp\\screenshots\\"+now.Year+now.Month.ToString("D2")+now.Day.ToString("D2")+"_"+now.Hour.ToString("D2")+now.Minute.ToString("D2")+now.Second.ToString("D2")+".png";
			Application.CaptureScreenshot (path);
		}
		
		if(Input.GetKeyDown(KeyCode.F2) && Debug.isDebugBuild)
		{
			System.DateTime now = System.DateTime.Now;
			string path="D:\\tmp\\screenshots\\"+now.Year+now.Month.ToString("D2")+now.Day.ToString("D2")+"_"+now.Hour.ToString("D2")+now.Minute.ToString("D2")+now.Second.ToString("D2")+".png";
			// The second argument is a size multiplier, so this capture is twice the screen
			// resolution.
			Application.CaptureScreenshot (path, 2);
		}
		
		// Unlike the cheats, this toggle works in release builds too.
		if(Input.GetKeyDown(KeyCode.F3))
		{
			DepthOfFieldScatter dof = Camera.main.GetComponent<DepthOfFieldScatter>();
			if(dof != null)
				dof.enabled = !dof.enabled;
			Bloom bloom = Camera.main.GetComponent<Bloom>();
			if(bloom != null)
				bloom.enabled = !bloom.enabled;
			// A depth texture is requested only while depth of field is on.
			if(dof == null || !dof.enabled)
				Camera.main.depthTextureMode = DepthTextureMode.None;
			else
				Camera.main.depthTextureMode = DepthTextureMode.Depth;
		}
		
		if(Input.GetKeyDown(KeyCode.P) && Debug.isDebugBuild)
		{
			Debug.Break();
		}

		if(Input.GetKeyDown(KeyCode.F4) && Debug.isDebugBuild)
		{
			SaveData.hero.money += 1000;
		}

		if(Input.GetKeyDown(KeyCode.F5) && Debug.isDebugBuild)
		{
			SaveData.hero.lifeMax = 100.0f;
			SaveData.hero.life = 100.0f;
            SaveData.hero.climbForceMax = 10000.0f;
            SaveData.hero.climbForce = 10000.0f;
			NotificationManager.Get().AddNotif(globalLocalization.GetLine("godMode"));

			SaveData.hero.EnableMission("thePirateWarehouse");
			SaveData.story["redMagnetiteFound"] = "";
			SaveData.hero.MissionComplete("thePirateWarehouse");

			SaveData.story["aqualumsMap"] = "Found";
		}

		if(Input.GetKeyDown(KeyCode.F6) && Debug.isDebugBuild)
		{
			// Add throws on an existing key, hence the ContainsKey guards.
			if(!SaveData.story.ContainsKey("linkFound")) SaveData.story.Add("linkFound", "");
			if(!SaveData.inventory.ContainsKey("link")) SaveData.inventory.Add("link",1);

			SaveData.hero.swimEnabled = true;

			SaveData.hero.EnableItem(ItemName.Bo);
			SaveData.hero.EnableItem(ItemName.Arrow);
			SaveData.hero.EnableItem(ItemName.Stones);
			SaveData.hero.EnableItem(ItemName.Grapple);
			SaveData.hero.EnableItem(ItemName.Bomb);
			SaveData.hero.EnableItem(ItemName.RegenFruit);
			SaveData.hero.EnableItem(ItemName.Flute);
			SaveData.hero.EnableItem(ItemName.MagneticArrow);
			SaveData.hero.EnableItem(ItemName.Apple);
			SaveData.hero.EnableItem(ItemName.ConchShell);

			// items is indexed by casting an ItemName value to int.
			SaveData.hero.items[(int)ItemName.Arrow].ammo = 100;
			SaveData.hero.items[(int)ItemName.MagneticArrow].ammo = 100;
			SaveData.hero.items[(int)ItemName.Bomb].ammo = 200;
			SaveData.hero.items[(int)ItemName.Grapple].range = 5000.0f;
			SaveData.hero.items[(int)ItemName.RegenFruit].ammo = 20;
			SaveData.hero.items[(int)ItemName.Apple].ammo = 10;

			SaveData.controls.primary = ItemName.Bo;

			SaveData.story["animals"] = "";
			SaveData.story["flowers"] = "";
			SaveData.story["paintings"] = "";

			NotificationManager.Get().AddNotif(globalLocalization.GetLine("godMode"));

			SaveData.animals["turtle"] = 4;
			SaveData.story["scene020_globalAqualumsContestSeen"] = "Seen";
			SaveData.story["minesMap"] = "Found";
			SaveData.story["greenIslandMap"] = "Found";
			SaveData.story["captainKeyFound"] = "Found";
			SaveData.story["robotKeyFound"] = "Found";
			SaveData.inventory["magnetiteCapsule"] = 1;
		}

		if(Input.GetKeyDown(KeyCode.F7))
		{
			highestDeltaTime = 0.0f;
		}


		if(Input.GetKeyDown(KeyCode.F9))
		{
			masterMusicVolume = 0.0f;
			NotificationManager.Get().AddNotif("No Music");
		}
		
		if(Input.GetKeyDown(KeyCode.F10))
		{
			masterSoundVolume = 0.0f;
			NotificationManager.Get().AddNotif("No Sound");
		}
		
		if(Input.GetKeyDown(KeyCode.H))
		{
			hideGameHUD = !hideGameHUD;
		}
		
		
		if(Input.GetButtonDown("Fire1"))
		{
			// Fire1 skips a cutscene only while its help notice is shown.
			if(NotificationManager.Get().IsCutSceneHelpVisible())
			{
				CutSceneManager.Get().EscapeCurrentCutscene();
			}
		}
		
		if(Input.GetButtonDown("Start"))
		{
			// Start opens the in-game menu during play unless the link menu is open. Inside a
			// menu, Start closes it unless it is the main menu.
			if(GameManager.GetGameState() == GameManager.GameState.Running && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
			{
				MenuManager.Get().RunInGameMenu();
			} else if(GameManager.GetGameState() == GameManager.GameState.Menu && MenuManager.Get().GetState() != MenuManager.MenuState.Main)
			{
				MenuManager.Get().QuitMenu();
			}
		}
	}
	
	void OnGUI()
	{
		int w = Screen.width;
		int h = Screen.height;
		
		GUI.skin = skin;
		
		if(hideGameHUD)
			return;
		
		GUI.depth = 2;
        // GUI.skin is shared, so alignment is set back to UpperLeft after the label is drawn.
        GUI.skin.label.alignment = TextAnchor.LowerRight;
		GUI.skin.label.fontSize = (int)(fontFactor*25*h);

		string str = string.Empty;
		// Shows the last and worst frame time with matching fps; 0.020 seconds shows as 50.0 fps.
		str += lastDeltaTime.ToString("f3") + " (" + (1.0f / lastDeltaTime).ToString("f1") + " fps) - ";
		str += highestDeltaTime.ToString("f3") + " (" + (1.0f / highestDeltaTime).ToString("f1") + " fps)";
		if(showDevNotif)
		{
			str += "\n" + globalLocalization.GetLine("gameUnderDev");
		}
		// With LowerRight alignment, this rect places the text near the bottom-right corner, inset
		// by 1% of the screen width.
		Utils.OutlinedLabel(new Rect(0,0,0.99f*w,h - 0.01f*w), str);

		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		
		if(!Screen.lockCursor)
		{
			GUI.depth = 6;
			
			// Mouse y is flipped because Input measures from the bottom-left while GUI draws from
			// the top-left.
			GUI.DrawTexture(new Rect(Input.mousePosition.x, h - Input.mousePosition.y, 50, 50), cursor);
		}
	}
	
	void OnLevelWasLoaded(int level) 
	{
		if (Application.loadedLevelName == "titleMenu") 
		{
			// The main menu opens 0.05 seconds later through DelayedMainMenu, and the camera is
			// placed at a fixed pose.
			StartCoroutine(DelayedMainMenu());
			Camera.main.transform.position = new Vector3(14.59f,29.6f,-13.83f);
			Camera.main.transform.rotation = Quaternion.identity;
		}
		
		if (Application.loadedLevelName == "credits") 
		{		
			Camera.main.transform.position = new Vector3(14.59f,29.6f,-13.83f);
			Camera.main.transform.rotation = Quaternion.identity;
		}
	}

	public void DisableClothes()
	{
		GameObject[] clothes = GameObject.FindGameObjectsWithTag("Cloth");
		
		foreach(GameObject go in clothes)
		{
			go.GetComponent<InteractiveCloth>().enabled = false;
		}
	}

	public void EnableClothes()
	{
		// Re-enabling waits one frame inside a coroutine.
		StartCoroutine(DelayedEnableClothes());
	}

	System.Collections.IEnumerator DelayedEnableClothes()
	{
		yield return null;

		if(Time.timeScale > 0.00001f)
		{ // if time scale is 0, cannot get value via getcomponent a cloth is enabled...
			GameObject[] clothes = GameObject.FindGameObjectsWithTag("Cloth");
			string level = Utils.GetCurrentLevel();
			
			foreach(GameObject go in clothes)
			{
				// Only cloth whose top parent is named after the current level, is named "dynamic"
				// or is tagged Player is re-enabled; cloth under other top-level objects stays
				// off.
				if(Utils.GetTopParent(go).name.Contains(level) || Utils.GetTopParent(go).name == "dynamic" || Utils.GetTopParent(go).tag == "Player" )
				{
					go.GetComponent<InteractiveCloth>().enabled = true;
				}
			}
		}
	}
}
