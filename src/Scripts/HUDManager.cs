/*
 * Draws the game's heads-up display and in-game menus with Unity's immediate-mode GUI. The HUD
 * shows life pips, a climb-force bar, primary and secondary item slots, a rolling money counter
 * and a floating action prompt. The other screens are an eight-slot radial item wheel and a tabbed
 * menu with missions, inventory, collection strips and a map. Update reads button presses once per
 * frame, eases the shown money toward the saved value and moves padId, a cursor wrapped by
 * padIdMax. OnGUI reads those flags, sets padIdMax for the screen it draws and writes selections
 * back into SaveData; DisplayMap renders the map camera's texture with projected markers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class HUDManager : MonoBehaviour 
{
	/// <summary>
	/// Assigned to GUI.skin on every OnGUI pass; its label, button and named styles have their font
	/// sizes and alignments rewritten during drawing, so each block sets the size and alignment it
	/// needs before drawing.
	/// </summary>
	public GUISkin skin;
	
	//The player
	private MainCharacterControl playerScript = null;
	
	//Textures
	public Texture2D linkBackground;
	public Texture2D lifeTex;
	public Texture2D forceTex;
	public Texture2D backgroundTex;
	public Texture2D barBackgroundTex;
	public Texture2D selectedBackgroundTex;
	public Texture2D avatarCircle;
	public Texture2D moneyCircle;
	public Texture2D primaryCircle;
	public Texture2D secondaryCircle;
	public Texture2D avatarIcon;
	public Texture2D moneyIcon;
	public Texture2D swordIcon;
	public Texture2D stoneIcon;
	public Texture2D arrowIcon;
	public Texture2D boIcon;
	public Texture2D actionIcon;
	public Texture2D grapleIcon;
	public Texture2D bombIcon;
	public Texture2D regenFruitIcon;
	public Texture2D appleIcon;
	public Texture2D fluteIcon;
	public Texture2D magneticIcon;
	/// <summary>
	/// Check mark drawn beside missions whose done flag is set.
	/// </summary>
	public Texture2D validIcon;
	/// <summary>
	/// Drawn on the map rotated by the player's yaw.
	/// </summary>
	public Texture2D mapAvatarIcon;
	public Texture2D mapGuardIcon;
	public Texture2D mapNPCIcon;
	public Texture2D mapAnimalIcon;
	public Texture2D mapPointIcon;
	public Texture2D mapActionIcon;
	
	//Sounds
	public GameObject clickSound;

	//Help keys
	public Texture2D lmbIcon;
	public Texture2D rmbIcon;
	public Texture2D keysIcon;
	public Texture2D shiftIcon;
	public Texture2D spaceIcon;
	
	//Selection Menu
	public Texture2D wheelBackground;
	/// <summary>
	/// Index 0-7 into the wheel's parallel icon and item arrays, or -1 before anything has been
	/// pointed at; nothing in this class resets it, so the last choice stays highlighted the next
	/// time the wheel opens.
	/// </summary>
	private int weaponSelection = -1;
	
	//Menu variables
	private int padId = 0;
	/// <summary>
	/// Length of the list padId cycles through; Update wraps padId modulo this, and each menu
	/// screen reassigns it while drawing, so the wrap uses the size of the list drawn in the
	/// previous pass.
	/// </summary>
	private int padIdMax = 5;
	/// <summary>
	/// Previous frame's raw axis values, kept for edge detection so a held stick moves the cursor
	/// once per crossing of 0.5 rather than every frame.
	/// </summary>
	private float vertical = 0;
	private float horizontal = 0;
	
	//Mouse buttons
	private bool click = false;
	/// <summary>
	/// True only in the frame Fire2 went down; on the Main menu Update uses it to close the menu,
	/// and sub-menus use it in OnGUI to return to Main.
	/// </summary>
	private bool backClick = false;
	/// <summary>
	/// Set from the "Weapon Menu" button; the map screen consumes it to change floors and clears it
	/// so the extra OnGUI passes in the same frame do not repeat the change.
	/// </summary>
	private bool weaponMenu = false;
	
	//Offset for menu items
	private float offset = 0;
	//Frame whose map move is done (OnGUI runs several times a frame)
	private int mapMoveFrame = -1;
	
	//The player game object
	private GameObject player;
	
	/// <summary>
	/// Screen width and height, refreshed at the top of each OnGUI pass; most layout multiplies by
	/// w even for vertical positions, so proportions follow the screen width.
	/// </summary>
	private float w;
	private float h;
	
	//The displayed amount of money
	private float currentMoneyDisplay = 0f;
	
	/// <summary>
	/// Fetched in Start from MasterManager and used to turn keys into displayed text.
	/// </summary>
	private Localization globalLocalization;
	
	/// <summary>
	/// Pairs a localisation key with the sub-menu it opens; the Main menu also looks up the key
	/// plus "Help" for the text shown under the list.
	/// </summary>
	struct LinkMenuItem
	{
		public string localisationLine;
		public MenuSaveData.Menu menu;
		
		public LinkMenuItem(string line, MenuSaveData.Menu m)
		{
			localisationLine = line;
			menu = m;
		}
	}
	
	/// <summary>
	/// Selects mission m and puts the menu back on Main; when Messages is later entered, padId is
	/// derived from this index by counting enabled missions before it.
	/// </summary>
	public void SetCurrentMission(int m)
	{
		SaveData.menu.linkCurrentMission = m;
		SaveData.menu.linkCurrentMenu = MenuSaveData.Menu.Main;
	}
	
	/// <summary>
	/// Also called from OnGUI while no player is found, so it must stay safe to run repeatedly;
	/// each run snaps the money display to the saved value instead of rolling to it.
	/// </summary>
	private void Start()
	{
		playerScript = null;
		player = GameObject.FindGameObjectWithTag ("Player");
		if(player) {
			playerScript = player.GetComponent<MainCharacterControl>();
		}
		currentMoneyDisplay = SaveData.hero.money;
		globalLocalization = MasterManager.Get().globalLocalization;
	}
	
	
	///Get the singleton (create one if does not exists)
	public static HUDManager Get()
	{
		// Runs a tag search on every call and instantiates the prefab when no object carries the
		// tag, so the first call creates the manager.
		GameObject g = GameObject.FindGameObjectWithTag("HUDManager");
		if( g == null )
		{
			g = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/hudManager"));
		}
		
		return g.GetComponent<HUDManager>();
	}
	
	
	/// <summary>
	/// All four values are fractions of screen width, including y and height; at w = 1920, (0.01,
	/// 0.01, 0.2, 0.06) gives Rect(19.2, 19.2, 384, 115.2).
	/// </summary>
	private void DrawTexture(float x, float y, float w_, float h_, Texture2D tex)
	{
		GUI.DrawTexture( new Rect(x*w, y*w, w_*w, h_*w), tex ); 
	}
	
	
	/// <summary>
	/// Draws a square of half-size r centred on (x, y), all as fractions of screen width; at w =
	/// 1920, centre 0.04 and r 0.025 give Rect(28.8, 28.8, 96, 96).
	/// </summary>
	private void DrawTextureCenter(float x, float y, float r, Texture2D tex)
	{
		GUI.DrawTexture( new Rect((x-r)*w, (y-r)*w, r*2*w, r*2*w), tex ); 
	}
	
	
	/// <summary>
	/// Same centring but in pixels, used where a position is measured up from the bottom edge as h
	/// minus a width-based amount.
	/// </summary>
	private void DrawTextureCenterAbsolute(float x, float y, float r, Texture2D tex)
	{
		GUI.DrawTexture( new Rect((x-r), (y-r), r*2, r*2), tex ); 
	}
	
	
	/// <summary>
	/// Picks the icon by item and draws it centred at (icon.x, icon.y) with radius icon.z; only
	/// Arrow, Bomb, RegenFruit and MagneticArrow also draw an ammo label in text, and any other
	/// item not listed here draws nothing.
	/// </summary>
	private void DrawItem(ItemName item, Vector3 icon, Rect text)
	{
		if(item == ItemName.Bo) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, boIcon);
		} 
		if(item == ItemName.Arrow) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, arrowIcon);
			GUI.Label(text, ""+SaveData.hero.items[(int) ItemName.Arrow].ammo);
		} 
		if(item == ItemName.Stones) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, stoneIcon);
		} 
		if(item == ItemName.Grapple) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, grapleIcon);
		} 
		if(item == ItemName.Bomb) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, bombIcon);
			GUI.Label(text, ""+SaveData.hero.items[(int) ItemName.Bomb].ammo);
		} 
		if(item == ItemName.RegenFruit) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, regenFruitIcon);
			GUI.Label(text, ""+SaveData.hero.items[(int) ItemName.RegenFruit].ammo);
		} 
		if(item == ItemName.Flute) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, fluteIcon);
		} 
		if(item == ItemName.MagneticArrow) 
		{
			DrawTextureCenter(icon.x, icon.y, icon.z, magneticIcon);
			GUI.Label(text, ""+SaveData.hero.items[(int) ItemName.MagneticArrow].ammo);
		} 
	}
	
	
	// Main function
	private void Update()
	{
		// Moves the shown money half a unit per frame toward SaveData.hero.money, comparing the
		// truncated value; from 10.0 toward 13 it takes six frames and stops at exactly 13.0,
		// while from 13.0 down to 10 it stops at 10.5, which still displays as 10.
		if ((int)currentMoneyDisplay < SaveData.hero.money)
		{
			currentMoneyDisplay+=0.5f;
		}
		else if ((int)currentMoneyDisplay > SaveData.hero.money)
		{ 
			currentMoneyDisplay-=0.5f;
		}
		
		// Button states are captured before the game-state checks, so OnGUI sees this frame's
		// presses in every state, including the HUD and map handling.
		click = Input.GetButtonDown("Fire1");
		backClick = Input.GetButtonDown("Fire2");
		weaponMenu = Input.GetButtonDown("Weapon Menu");
		
		// Cursor movement and menu closing below only happen in Play state while the Link menu or
		// the weapon wheel is open.
		if(GameManager.GetGameState() != GameManager.GameState.Play)
			return;
			
		if(GameManager.GetInGameState() != GameManager.InGameState.LinkMenu &&
		   GameManager.GetInGameState() != GameManager.InGameState.WeaponMenu)
			return;
			
		// Fire2 on the Main screen closes the menu and resets the cursor; Fire2 inside a sub-menu
		// is left to OnGUI, which returns to Main instead.
		if(backClick && SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Main)
		{
			GameManager.SetPlayInGameState();
			padId = 0;
			return;
		}
			
		// Edge-triggered cursor moves: right or down advance padId, left or up move it back,
		// matching both the vertical Main list and the horizontal strips; an axis held at 0.8 over
		// two frames counts once.
		bool changePad = false;
		if(Input.GetAxisRaw("Horizontal") > 0.5f && horizontal <= 0.5f) {changePad = true; padId++;}
		if(Input.GetAxisRaw("Horizontal") < -0.5f && horizontal >= -0.5f) {changePad = true; padId--;}
		if(Input.GetAxisRaw("Vertical") > 0.5f && vertical <= 0.5f) {changePad = true; padId--;}
		if(Input.GetAxisRaw("Vertical") < -0.5f && vertical >= -0.5f) {changePad = true; padId++;}
		
		// In the Map screen the stick pans the camera, so only the click sound is suppressed here;
		// padId itself has already been changed above.
		if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu &&
			( click || backClick || changePad ) )
		{
			if (SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Map)
			{
				changePad = false;
			}
		}
		
		if( click || backClick || changePad )
		{
			// Spawns the click-sound prefab once per qualifying press.
			Utils.Instantiate(clickSound);
		}

		// Wraps the cursor: -1 becomes padIdMax-1 and padIdMax becomes 0. When padIdMax is 0 (an
		// empty strip) the modulo is skipped, so padId stays as is, or becomes -1 after moving
		// back.
		if(padId < 0) padId = padIdMax-1;
		if(padIdMax > 0) padId = padId % padIdMax;
		// Stored after processing so the next frame's edge test compares against this frame's
		// values.
		vertical = Input.GetAxisRaw("Vertical");
		horizontal = Input.GetAxisRaw("Horizontal");
	}
	
	/// <summary>
	/// Starts from the "use" line and lets later checks override it; the LoadLevel and
	/// ActivateEnergySource cases read components from playerActionObject, so that object must
	/// carry a LevelLoader or EnergySource for those actions.
	/// </summary>
	private string GetPlayerActionName(Action playerAction, GameObject playerActionObject)
	{
		string p = globalLocalization.GetLine("use");
		if(playerAction == Action.OpenChest ||
			playerAction == Action.OpenDoor)
		{
			p = globalLocalization.GetLine("open");
		}
		if(playerAction == Action.OpenSwitch)
		{
			p = globalLocalization.GetLine("activate");
		}
		if(playerAction == Action.Save)
		{
			p = globalLocalization.GetLine("save");
		}
		if(playerAction == Action.Speak)
		{
			p = globalLocalization.GetLine("speak");
		}
		if(playerAction == Action.Look)
		{
			p = globalLocalization.GetLine("look");
		}
		if(playerAction == Action.Turtle)
		{
			p = globalLocalization.GetLine("callTurtle");
		}
		if(playerAction == Action.Swim)
		{
			p = globalLocalization.GetLine("leaveTurtle");
		}
		if(playerAction == Action.LoadLevel)
		{
			// The level name from the LevelLoader is itself passed through localisation as a key.
			p = globalLocalization.GetLine("loadLevelTo") +" "+ globalLocalization.GetLine(playerActionObject.GetComponent<LevelLoader>().levelName);
		}
		if(playerAction == Action.ActivateEnergySource)
		{
			if( playerActionObject.GetComponent<EnergySource>().IsTakable() )
				p = globalLocalization.GetLine("take");
			else 
				p = globalLocalization.GetLine("activate");
		}
		
		return p;
	}
	
	// draw the HUD
	private void OnGUI()
	{
		// Retries the player lookup on every pass until an object tagged Player exists; until then
		// nothing is drawn.
		if( ! player )
			Start();
		
		if( ! player )
			return;
		
		if(GameManager.GetGameState() == GameManager.GameState.Menu)
			return ;
			
		if(GameManager.GetGameState() == GameManager.GameState.Loading)
			return ;
		
		// Refreshed every pass so a resolution change takes effect on the next draw.
		w = Screen.width;
		h = Screen.height;
		
		GUI.skin = skin;
		GUI.depth = 10;
		
		// Font sizes scale with screen height through MasterManager.fontFactor, while layout
		// scales with width.
		float font = MasterManager.fontFactor * Screen.height;
		skin.label.fontSize = (int)(32 * font);
		
		//HUD
		if(GameManager.GetInGameState() != GameManager.InGameState.LinkMenu &&
			!MasterManager.Get().hideGameHUD)
		{
			// Player values are read fresh on each pass, so the bars follow life and climb force
			// without caching.
			float life = playerScript.GetLife();
			float lifeMax = playerScript.GetLifeMax();
			Action playerAction = playerScript.action;
			GameObject playerActionObject = playerScript.actionObject;
			float force = playerScript.GetClimbForce();
			float forceMax = playerScript.GetClimbForceMax();
			
			// During a cutscene only the cutscene help is shown and OnGUI returns, which also
			// skips the wheel and menu branches below for that pass.
			if( GameManager.GetInGameState() == GameManager.InGameState.Cutscene ){
				NotificationManager.Get().DisplayCutSceneHelp();
				return;
			}
			
			DrawTexture(0.01f, 0.01f, 0.2f, 0.06f, backgroundTex);
			DrawTextureCenter(0.04f, 0.04f, 0.025f, avatarCircle);
			DrawTextureCenter(0.04f, 0.04f, 0.025f, avatarIcon);
			// At most five pips; pips at or beyond the truncated life are dimmed. With life 2.7
			// and lifeMax 4, pips 0 and 1 are white and pips 2 and 3 are half-transparent black.
			for(int i=0; i<(int)lifeMax && i<5; i++)
			{
				if( i >= (int)life )
					GUI.color = new Color(0, 0, 0, 0.5f);
				else
					GUI.color = Color.white;
				DrawTexture(0.07f+i*0.025f, 0.02f, 0.02f, 0.02f, lifeTex);
			}
			GUI.color = Color.white;
			DrawTexture(0.07f, 0.045f, 0.08f, 0.01f, barBackgroundTex);
			// The filled width is 0.08 of screen width scaled by force/forceMax, so half force
			// fills 0.04 of the width.
			DrawTexture(0.07f, 0.045f, 0.08f*force/forceMax, 0.01f, forceTex);
			
			DrawTexture(0.85f, 0.01f, 0.14f, 0.06f, backgroundTex);
			DrawTextureCenter(0.9f, 0.039f, 0.025f, primaryCircle);
			DrawTextureCenter(0.865f, 0.050f, 0.015f, lmbIcon);
			skin.label.alignment = TextAnchor.MiddleRight;
			skin.label.fontSize = (int)(28 * font);
			// The primary circle shows the action icon and label whenever an action is available;
			// otherwise it shows the primary item only while the player is running or slashing.
			if(playerAction != Action.None)
			{
				// The rect ends at 0.875w and the label is right-aligned, so the action text sits
				// just left of the primary circle.
				Utils.OutlinedLabel(new Rect(0,0.002f*w, 0.875f*w,0.05f*w), GetPlayerActionName(playerAction,playerActionObject));
				DrawTextureCenter(0.9f, 0.039f, 0.025f, actionIcon);
			}
			else if(playerScript.GetState() == MainCharacterControl.State.Run ||
					playerScript.GetState() == MainCharacterControl.State.Slash)
				DrawItem(SaveData.controls.primary, new Vector3(0.9f, 0.039f, 0.025f), new Rect(0.85f*w, 0.015f*w, 0.037f*w, 0.03f*w));
			
			DrawTextureCenter(0.937f, 0.046f, 0.025f, secondaryCircle);
				DrawTextureCenter(0.967f, 0.036f, 0.012f, rmbIcon);
			skin.label.alignment = TextAnchor.UpperLeft;
			skin.label.fontSize = (int)(24 * font);
			// The secondary item is always drawn, with its ammo label to the right of the circle.
			DrawItem(SaveData.controls.secondary, new Vector3(0.937f, 0.046f, 0.021877501f), new Rect(0.953f*w, 0.047f*w, 0.1f*w, 0.03f*w));
			
			// The money box is anchored to the bottom edge by subtracting width-based amounts from
			// h.
			GUI.DrawTexture(new Rect(0.01f*w, h-0.07f*w, 0.12f*w, 0.06f*w), backgroundTex);
			DrawTextureCenterAbsolute(0.04f*w, h-0.04f*w, 0.025f*w, moneyCircle);
			DrawTextureCenterAbsolute(0.04f*w, h-0.04f*w, 0.025f*w, moneyIcon);
			skin.label.alignment = TextAnchor.MiddleLeft;
			skin.label.fontSize = (int)(32 * font);
			GUI.Label( new Rect(0.06f*w, h-0.07f*w, 0.1f*w, 0.06f*w), ""+ (int)currentMoneyDisplay );
			skin.label.alignment = TextAnchor.UpperLeft;
			
			// Development builds also show the played time in a box stacked above the money box.
			if(Debug.isDebugBuild)
			{
				GUI.DrawTexture(new Rect(0.01f*w, h-0.140f*w, 0.12f*w, 0.06f*w), backgroundTex);
				skin.label.fontSize = (int)(32 * font);
				GUI.Label ( new Rect(0.02f*w, h-0.120f*w, 0.1f*w, 0.02f*w), Utils.FormatSeconds(SaveData.playedTime));
			}
			
			// The floating prompt over the target object appears only in normal play, not while
			// any menu is open.
			if(playerAction != Action.None &&
			GameManager.GetGameState() == GameManager.GameState.Play &&
			GameManager.GetInGameState() == GameManager.InGameState.Play)
			{
				skin.label.fontSize = (int)(24 * font);
				string actionText = GetPlayerActionName(playerAction, playerActionObject);
				// Width is estimated from the character count: 10 characters at h = 1080 give 432
				// pixels.
				float width = actionText.Length*0.04f * h;
				float height = 0.05f*h;
				// Defaults to the top centre; with a target object, its world position is
				// projected, raised one unit unless it is a Look action on an object tagged
				// "Text".
				Vector3 p = new Vector3(w/2, 0.01f*w+height);
				if(playerActionObject != null)
				{
					if(playerAction == Action.Look  && playerActionObject.CompareTag("Text"))
						p = Utils.GetMainCamera().camera.WorldToScreenPoint( playerActionObject.transform.position );
					else
						p = Utils.GetMainCamera().camera.WorldToScreenPoint( playerActionObject.transform.position + Vector3.up );
				}
					
				// WorldToScreenPoint measures y from the bottom while GUI measures from the top,
				// hence h - p.y.
				Utils.OutlinedButton( 
				new Rect( p.x-width*0.5f, h-p.y-height*0.5f, width, height), 
				actionText );
				
				// The mouse-button icon is drawn as a square over the left end of the prompt
				// button.
				GUI.DrawTexture(
				new Rect( p.x-width*0.5f, h-p.y-height*0.5f, height, height), 
				Get().lmbIcon );
			}
		}
		
		//Selection menu
		if(GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu)
		{
			// Parallel arrays: slot i shows icons[i] and acts on items[i]; the same order is used
			// by the Link menu's item grid.
			Texture2D[] icons = new Texture2D[]{stoneIcon, arrowIcon, grapleIcon, bombIcon, regenFruitIcon, fluteIcon, magneticIcon, appleIcon};
			ItemName[] items = new ItemName[]{ItemName.Stones,ItemName.Arrow,ItemName.Grapple,ItemName.Bomb,ItemName.RegenFruit,ItemName.Flute,ItemName.MagneticArrow,ItemName.Apple};
			float[] x = new float[8];
			float[] y = new float[8];
			float radius = w*0.15f;
			float radiusAmmo = w*0.2f;
			float bw = w*0.1f;
			float cx = w/2;
			float cy = h/2;
			
			skin.label.fontSize = (int)(32 * font);
			GUI.color = new Color(0.5f, 0.3529412f, 0, 0.5f);
			GUI.color = Color.white;
			NotificationManager.Get().DisplayWeaponSelectionHelp();
					
			// Mouse offset from the screen centre, with y pointing up as Input.mousePosition
			// reports it.
			Vector2 mouseV = Input.mousePosition-new Vector3(w/2, h/2);
			Vector2 leftV = Input.GetAxis("Horizontal")*Vector2.right + Input.GetAxis("Vertical")*Vector2.up;
			// A 25-pixel dead zone around the centre; the mouse takes priority over the stick when
			// both are active.
			if(mouseV.magnitude > 25f)
			{
				// Turns the angle into one measured clockwise from straight up, then rounds to
				// eighths: pointing right gives π/2, /π*4 = 2, slot 2; a point just left of up
				// gives nearly 2π, which rounds to 8 and wraps to slot 0.
				float angle = Mathf.Atan2(mouseV.y, mouseV.x);
				angle = -angle + Mathf.PI/2;
				if (angle<0){angle+=2*Mathf.PI;}
				int mouseSelect = Mathf.RoundToInt(angle/Mathf.PI*4)%8;
				// Selection only moves onto enabled items, with a click sound on each change.
				if( mouseSelect != weaponSelection &&
				   SaveData.hero.items[(int)items[mouseSelect]].enabled == true)
				{
					Utils.Instantiate(clickSound);
					weaponSelection = mouseSelect;
				}
			}
			else if(leftV.sqrMagnitude > 0.5f)
			{
				// Stick path uses the smoothed axes and a squared-magnitude threshold of 0.5,
				// about 0.71 of full deflection, with the same angle-to-slot mapping.
				float angle = Mathf.Atan2(Input.GetAxis("Vertical"), Input.GetAxis("Horizontal"));
				angle = -angle + Mathf.PI/2;
				if (angle<0){angle+=2*Mathf.PI;}
				int controllerSelect = Mathf.RoundToInt(angle/Mathf.PI*4)%8;
				if(controllerSelect != weaponSelection &&
				   SaveData.hero.items[(int)items[controllerSelect]].enabled == true)
				{
					Utils.Instantiate(clickSound);
					weaponSelection = controllerSelect;
				}
				
			}
			
			skin.label.fontSize = (int)(48 * font);
			skin.label.alignment = TextAnchor.MiddleCenter;
			// Slot i sits at angle i·45° clockwise from the top: x = sin and y = -cos, since GUI y
			// grows downward; icons sit at radius 0.15w and ammo labels further out at 0.2w.
			for(int i=0; i<8; i++)
			{
				x[i] = Mathf.Sin(i * 2 * Mathf.PI / 8);
				y[i] = -Mathf.Cos(i * 2 * Mathf.PI / 8);
					
				GUIStyle st = GUI.skin.GetStyle("PadFunkyButton");
				float size = 0.8f*bw;
				// The background button's result is ignored; selection comes only from pointing,
				// not clicking a slot.
				GUI.Button(new Rect(cx - bw*1f/2 + radius*x[i],cy - bw*1f/2 + radius*y[i],bw*1f,bw*1f), "", st);
				if(weaponSelection == i)
				{
					st = GUI.skin.GetStyle("PadFunkyHoverButton");
					size = 1f*bw;
					skin.label.fontSize = (int)(60 * font);
					GUI.color = Color.white;
				}
				else
					GUI.color = Color.grey;
				
				// Disabled items or missing icons get an empty button in the slot's current style.
				if(icons[i] != null && SaveData.hero.items[(int)items[i]].enabled == true)
				{
					GUI.Button( new Rect(cx-size/2 + radius*x[i], 
											cy-size/2 + radius*y[i],
											size, size), icons[i], st);
					// Any ammo value that is not negative is shown, including 0; negative values
					// hide the label.
					if(SaveData.hero.items[(int)items[i]].ammo >= 0)
					{
						Utils.OutlinedLabel( new Rect(cx-size/2 + radiusAmmo*x[i], 
														cy-size/2 + radiusAmmo*y[i],
														size, size), 
														""+SaveData.hero.items[(int)items[i]].ammo );
					}
				}
				else 
				{
					GUI.Button( new Rect(cx - size*1f/2 + radius*x[i],cy - size*1f/2 + radius*y[i],size*1f,size*1f), "", st);
				}
				
				GUI.color = Color.white;
				skin.label.fontSize = (int)(48 * font);
			}
			skin.label.alignment = TextAnchor.UpperLeft;
			
			// The range check covers the initial -1 and guarantees the chosen item is enabled
			// before confirming.
			if( weaponSelection >= 0 &&
				weaponSelection < 8 &&
				SaveData.hero.items[(int)items[weaponSelection]].enabled == true)
			{
				// Fire2 is read as held, not pressed, so holding it closes the wheel on the first
				// pass with a valid selection.
				if( Input.GetButton("Fire2") )
					GameManager.SetPlayInGameState();
				// Fire1 assigns the slot to the secondary control and Fire3 to the tertiary;
				// ActionNo is called with the item currently in that control before it is
				// replaced. Apple is never assigned, so the wheel stays open for eating.
				if( Input.GetButton("Fire1") )
				{
					if(player.GetComponent<MainCharacterControl>())
					{
						player.GetComponent<MainCharacterControl>().ActionNo(SaveData.controls.secondary);
					}
					if(items[weaponSelection] != ItemName.Apple)
					{
						SaveData.controls.secondary = items[weaponSelection];
						GameManager.SetPlayInGameState();
					}
				}
				else if( Input.GetButton("Fire3") )
				{
					if(player.GetComponent<MainCharacterControl>())
					{
						player.GetComponent<MainCharacterControl>().ActionNo(SaveData.controls.tertiary);
					}
					if(items[weaponSelection] != ItemName.Apple)
					{
						SaveData.controls.tertiary = items[weaponSelection];
						GameManager.SetPlayInGameState();
					}
				}
				// Eats one apple when there is ammo and life is below max, adding one life clamped
				// to lifeMax. Clearing click stops the later OnGUI passes of the same frame, which
				// would still see the press, from eating again.
				if(click && items[weaponSelection] == ItemName.Apple)
				{
					if(SaveData.hero.items[(int)items[weaponSelection]].ammo > 0 &&
						SaveData.hero.life < SaveData.hero.lifeMax )
					{
						Utils.Instantiate("Prefabs/Sounds/appleSound");
						SaveData.hero.life = Mathf.Clamp(SaveData.hero.life + 1f, 0f, SaveData.hero.lifeMax);
						SaveData.hero.items[(int)items[weaponSelection]].ammo -= 1;
					}
					click = false;
				}
			}
		}
		
		//Menu gauche
		if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
		{
			// Link styles are resized every pass so they follow the current screen height.
			skin.GetStyle("linkText").fontSize = (int)(32 * font);
			skin.GetStyle("linkUnselected").fontSize = (int)(32 * font);
			skin.GetStyle("linkSelected").fontSize = (int)(32 * font);
			skin.GetStyle("PadButton").fontSize = (int)(32 * font);
			skin.GetStyle("PadHoverButton").fontSize = (int)(36 * font);
			skin.button.fontSize = (int)(32 * font);
			GUI.skin.toggle = GUI.skin.button;
			
			// Captures the sub-menu at the start of the pass; Messages compares against it to
			// detect that it was just entered.
			MenuSaveData.Menu lastMenu = SaveData.menu.linkCurrentMenu;
			// Default list size before each screen sets its own.
			padIdMax = 3;
			Utils.PadButton( new Rect(0.01f*w, 0.01f*w, 0.2f*w, 0.05f*h), "Link", 0, 0);
			
			if(SaveData.menu.linkCurrentMenu != lastMenu)
			{
				offset = 0;
			}
			
			// Button width is a fraction of w while height and step are fractions of h.
			float buttonWidth = 0.2f;
			float buttonHeight = 0.05f;
			float stepHeight = 0.07f;
			//AVATAR
			if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Main)
			{
				// Status panel for the Main screen, pushed below the top stripe by
				// stripeLengthFactor*h.
				float life = playerScript.GetLife();
				float lifeMax = playerScript.GetLifeMax();
				float stamina = playerScript.GetClimbForce();
				float staminaMax = playerScript.GetClimbForceMax();
				
				GUI.DrawTexture(new Rect(0.01f*w, StripesManager.stripeLengthFactor*h+0.01f*w, 0.15f*w, 0.06f*w), backgroundTex);
				for(int i=0; i<(int)lifeMax && i<5; i++)
				{
					if( i >= (int)life )
						GUI.color = new Color(0, 0, 0, 0.5f);
					else
						GUI.color = Color.white;
					GUI.DrawTexture(new Rect(0.02f*w+i*0.025f*w, StripesManager.stripeLengthFactor*h+0.02f*w, 0.02f*w, 0.02f*w), lifeTex);
				}
				GUI.color = Color.white;
				GUI.DrawTexture(new Rect(0.02f*w, StripesManager.stripeLengthFactor*h+0.05f*w, 0.08f*w, 0.01f*w), barBackgroundTex);
				GUI.DrawTexture(new Rect(0.02f*w, StripesManager.stripeLengthFactor*h+0.05f*w, 0.08f*w*stamina/staminaMax, 0.01f*w), forceTex);
				
				GUI.DrawTexture(new Rect(0.01f*w, StripesManager.stripeLengthFactor*h+0.08f*w, 0.12f*w, 0.05f*w), backgroundTex);
				GUI.color = Color.white;
				
				GUI.DrawTexture(new Rect(0.01f*w, StripesManager.stripeLengthFactor*h+0.08f*w, 0.05f*w, 0.05f*w), moneyIcon);
				skin.label.alignment = TextAnchor.MiddleLeft;
				GUI.Label( new Rect(0.06f*w, StripesManager.stripeLengthFactor*h+0.08f*w, 0.1f*w, 0.05f*w), ""+(int)currentMoneyDisplay );
				skin.label.alignment = TextAnchor.UpperLeft;
				
				GUI.color = Color.white;
				
				// 4×2 grid at the top right with a pitch of 0.09w: slot 5 lands in column 1, row
				// 1, and baseX = w - 0.36w = 0.64w.
				Texture2D[] icons = new Texture2D[]{stoneIcon, arrowIcon, grapleIcon, bombIcon, regenFruitIcon, fluteIcon, magneticIcon, appleIcon};
				ItemName[] items = new ItemName[]{ItemName.Stones,ItemName.Arrow,ItemName.Grapple,ItemName.Bomb,ItemName.RegenFruit,ItemName.Flute,ItemName.MagneticArrow, ItemName.Apple};
				float[] x = new float[8];
				float[] y = new float[8];
				float widthItem = 0.08f*w;
				float baseX = w-4*(widthItem+0.01f*w);
				float baseY = StripesManager.stripeLengthFactor*h+0.01f*w;
				skin.label.alignment = TextAnchor.MiddleCenter;
				for(int i=0; i<8; i++)
				{
					x[i] = (i%4)*(widthItem+0.01f*w);
					y[i] = (i/4)*(widthItem+0.01f*w);
					
					GUI.color = Color.white;
					if(icons[i] != null && SaveData.hero.items[(int)items[i]].enabled == true)
					{
						GUI.Button( new Rect(baseX+x[i], 
												baseY+y[i],
												widthItem, widthItem), icons[i]);
						// Unlike the wheel, the grid only labels items with ammo above zero.
						if(SaveData.hero.items[(int)items[i]].ammo > 0)
						{
							Utils.OutlinedLabel( new Rect(baseX+x[i] + widthItem/3, 
															baseY+y[i] + widthItem/3,
															widthItem, widthItem), 
															""+SaveData.hero.items[(int)items[i]].ammo );
						}
					}
					else 
					{
						GUI.Button(  new Rect(
						baseX+x[i], 
						baseY+y[i],
						widthItem, widthItem), "");
					}
					
					GUI.color = Color.white;
				}
				skin.label.alignment = TextAnchor.UpperLeft;
				
				padIdMax = 6;
				float buttonX = 0.1f*w;
				float buttonY = 0.5f*h;
				// The order is fixed: Missions 0, Inventory 1, Maps 2, then the optional entries;
				// the back handlers below restore padId to these indices.
				List<LinkMenuItem> menuItems = new List<LinkMenuItem>();
				menuItems.Add( new LinkMenuItem("linkMissions", MenuSaveData.Menu.Messages) );
				menuItems.Add( new LinkMenuItem("linkInventory", MenuSaveData.Menu.Inventory) );
				menuItems.Add( new LinkMenuItem("linkMaps", MenuSaveData.Menu.Map) );
				if(SaveData.story.ContainsKey("animals"))
				{
					menuItems.Add( new LinkMenuItem("linkAnimals", MenuSaveData.Menu.Animals) );
				}
				if(SaveData.story.ContainsKey("flowers"))
				{
					menuItems.Add( new LinkMenuItem("linkFlowers", MenuSaveData.Menu.Flowers) );
				}
				if(SaveData.story.ContainsKey("paintings"))
				{
					menuItems.Add( new LinkMenuItem("linkPaintings", MenuSaveData.Menu.Paintings) );
				}
				// Between three and six entries, depending on which story keys are present.
				padIdMax = menuItems.Count;
				
				string helpText = string.Empty;
				for(int i=0; i<padIdMax; i++)
				{
					// When PadButton reports the entry activated, the sub-menu is switched;
					// Messages, Inventory and Map are tested by separate ifs below, so they draw
					// in this same pass.
					if( Utils.PadButton( new Rect(buttonX, buttonY+stepHeight*i*h, buttonWidth*w, buttonHeight*h), 
								globalLocalization.GetLine(menuItems[i].localisationLine), i, padId, click))
					{
						SaveData.menu.linkCurrentMenu = menuItems[i].menu;
					}
					if(padId == i)
					{
						// The help line for the highlighted entry is its key plus "Help".
						helpText = globalLocalization.GetLine(menuItems[i].localisationLine + "Help");
					}
				}
				
				GUI.Label(new Rect(0.5f*w, 0.7f*h, 0.49f*w, 0.2f*h), helpText);
			}
			//ANIMALS
			else if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Animals)
			{
				// padId doubles as the current animal index; the strip order is whatever order the
				// dictionary enumerates its keys.
				Utils.PadButton( new Rect(0.4f*w, 0.01f*w, 0.2f*w, 0.05f*h), globalLocalization.GetLine("linkAnimals"), 0, 0);
				List<string> sAnimals = new List<string>(SaveData.animals.Keys);
				padIdMax = sAnimals.Count;
				SaveData.menu.linkCurrentAnimal = padId;
				// Scrolls the strip by 0.01w per pass to keep the selected tile in view, with a
				// tile pitch of 0.12w. At w = 1000 and padId 8, the tile's right edge is 1090 +
				// offset, so offset steps down by 10 until it reaches -90.
				if(0.01f*w + padId*0.12f*w + 0.12f*w + offset > w)
				{
					offset -= 0.01f*w;

				}
				
				if(0.01f*w + padId*0.12f*w + offset < 0)
				{
					offset += 0.01f*w;
				}
				for(int i=0; i<sAnimals.Count; i++)
				{
					Rect rect = new Rect(0.01f*w + i*0.12f*w + offset, 0.85f*h-StripesManager.stripeLengthFactor*h-0.01f*w, 0.11f*w, 0.15f*h);
					// The image is loaded from Resources by the animal's key on each pass.
					Texture2D image = Resources.Load("Textures/Avatars/"+sAnimals[i]) as Texture2D;
					if(i == padId)
						GUI.Button(rect, image, GUI.skin.GetStyle("PadHoverButton"));
					else
						GUI.Button(rect, image, GUI.skin.GetStyle("PadButton"));
				}
				// An empty collection shows a message; padIdMax is then 0, so Update leaves padId
				// unwrapped.
				if(sAnimals.Count == 0)
				{
					Utils.PadButton( new Rect(0.3f*w, 0.8f*h-0.02f*w, 0.4f*w, 0.05f*h), globalLocalization.GetLine("noAnimals"), 0, 0);
				}
				// Guards the large preview against padId being -1 or beyond the list.
				if(SaveData.menu.linkCurrentAnimal >= 0 &&
					SaveData.menu.linkCurrentAnimal < sAnimals.Count)
				{
					Texture2D back = Resources.Load("Textures/Avatars/"+sAnimals[SaveData.menu.linkCurrentAnimal]) as Texture2D;
					if(back)
						GUI.DrawTexture( new Rect(0.2f*w, 0.01f*w, 0.6f*w, h*0.7f), back, ScaleMode.ScaleToFit);
					Utils.PadButton( new Rect(0.3f*w, 0.8f*h-StripesManager.stripeLengthFactor*h-0.02f*w, 0.4f*w, 0.05f*h), globalLocalization.GetLine(sAnimals[SaveData.menu.linkCurrentAnimal]), 0, 0);
				}
				if(backClick)
				{
					SaveData.menu.linkCurrentMenu = MenuSaveData.Menu.Main;
					// Back returns the cursor to the Animals entry, which is always index 3 when
					// present; padIdMax 6 holds only until Main recounts.
					padId = 3;
					padIdMax = 6;
				}
			}
			
			//FLOWERS
			else if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Flowers)
			{
				Utils.PadButton( new Rect(0.4f*w, 0.01f*w, 0.2f*w, 0.05f*h), globalLocalization.GetLine("linkFlowers"), 0, 0);
				List<string> sFlowers = new List<string>(SaveData.flowers.Keys);
				padIdMax = sFlowers.Count;
				// Same strip, scrolling and preview logic as Animals, over the flower keys.
				SaveData.menu.linkCurrentFlower = padId;
				if(0.01f*w + padId*0.12f*w + 0.12f*w + offset > w)
				{
					offset -= 0.01f*w;

				}
				
				if(0.01f*w + padId*0.12f*w + offset < 0)
				{
					offset += 0.01f*w;
				}
				for(int i=0; i<sFlowers.Count; i++)
				{
					Rect rect = new Rect(0.01f*w + i*0.12f*w + offset, 0.85f*h-StripesManager.stripeLengthFactor*h-0.01f*w, 0.11f*w, 0.15f*h);
					Texture2D image = Resources.Load("Textures/Avatars/"+sFlowers[i]) as Texture2D;
					if(i == padId)
						GUI.Button(rect, image, GUI.skin.GetStyle("PadHoverButton"));
					else
						GUI.Button(rect, image, GUI.skin.GetStyle("PadButton"));
				}
				if(sFlowers.Count == 0)
				{
					Utils.PadButton( new Rect(0.3f*w, 0.8f*h-0.02f*w, 0.4f*w, 0.05f*h), globalLocalization.GetLine("noFlowers"), 0, 0);
				}
				if(SaveData.menu.linkCurrentFlower >= 0 &&
					SaveData.menu.linkCurrentFlower < sFlowers.Count)
				{
					Texture2D back = Resources.Load("Textures/Avatars/"+sFlowers[SaveData.menu.linkCurrentFlower]) as Texture2D;
					if(back)
						GUI.DrawTexture( new Rect(0.2f*w, 0.01f*w, 0.6f*w, h*0.7f), back, ScaleMode.ScaleToFit);
					Utils.PadButton( new Rect(0.3f*w, 0.8f*h-StripesManager.stripeLengthFactor*h-0.02f*w, 0.4f*w, 0.05f*h), globalLocalization.GetLine(sFlowers[SaveData.menu.linkCurrentFlower]), 0, 0);
				}
				if(backClick)
				{
					SaveData.menu.linkCurrentMenu = MenuSaveData.Menu.Main;
					// Flowers is index 4 when the Animals entry precedes it, otherwise 3.
					padId = SaveData.story.ContainsKey("animals") ? 4 : 3;
					padIdMax = 6;
				}
			}
			
			//PAINTINGS
			else if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Paintings)
			{
				Utils.PadButton( new Rect(0.4f*w, 0.01f*w, 0.2f*w, 0.05f*h), globalLocalization.GetLine("linkPaintings"), 0, 0);
				List<string> sPaintings = new List<string>(SaveData.paintings.Keys);
				padIdMax = sPaintings.Count;
				// Same strip logic again, over the painting keys.
				SaveData.menu.linkCurrentPainting = padId;
				if(0.01f*w + padId*0.12f*w + 0.12f*w + offset > w)
				{
					offset -= 0.01f*w;

				}
				
				if(0.01f*w + padId*0.12f*w + offset < 0)
				{
					offset += 0.01f*w;
				}
				for(int i=0; i<sPaintings.Count; i++)
				{
					Rect rect = new Rect(0.01f*w + i*0.12f*w + offset, 0.85f*h-StripesManager.stripeLengthFactor*h-0.01f*w, 0.11f*w, 0.15f*h);
					Texture2D image = Resources.Load("Textures/Avatars/"+sPaintings[i]) as Texture2D;
					if(i == padId)
						GUI.Button(rect, image, GUI.skin.GetStyle("PadHoverButton"));
					else
						GUI.Button(rect, image, GUI.skin.GetStyle("PadButton"));
				}
				if(sPaintings.Count == 0)
				{
					Utils.PadButton( new Rect(0.3f*w, 0.8f*h-0.02f*w, 0.4f*w, 0.05f*h), globalLocalization.GetLine("noPaintings"), 0, 0);
				}
				if(SaveData.menu.linkCurrentPainting >= 0 &&
					SaveData.menu.linkCurrentPainting < sPaintings.Count)
				{
					Texture2D back = Resources.Load("Textures/Avatars/"+sPaintings[SaveData.menu.linkCurrentPainting]) as Texture2D;
					if(back)
						GUI.DrawTexture( new Rect(0.2f*w, 0.01f*w, 0.6f*w, h*0.7f), back, ScaleMode.ScaleToFit);
					Utils.PadButton( new Rect(0.3f*w, 0.8f*h-StripesManager.stripeLengthFactor*h-0.02f*w, 0.4f*w, 0.05f*h), globalLocalization.GetLine(sPaintings[SaveData.menu.linkCurrentPainting]), 0, 0);
				}
				if(backClick)
				{
					SaveData.menu.linkCurrentMenu = MenuSaveData.Menu.Main;
					// Paintings follows Animals and Flowers, so its index is 3 plus one for each
					// of those entries present.
					padId = 3 + (SaveData.story.ContainsKey("animals") ? 1 : 0) + (SaveData.story.ContainsKey("flowers") ? 1 : 0);
					padIdMax = 6;
				}
			}
			
			//MESSAGES
			if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Messages)
			{
				Utils.PadButton( new Rect(0.4f*w, 0.01f*w, 0.2f*w, 0.05f*h), globalLocalization.GetLine("linkMissions"), 0, 0);
				// Only enabled missions are listed: i walks the array, j counts visible rows, and
				// padId indexes visible rows.
				Mission[] missions = SaveData.hero.missions;
				GUI.DrawTexture(new Rect(0.36f*w, StripesManager.stripeLengthFactor*h+0.01f*w, 0.01f*w, h-2*StripesManager.stripeLengthFactor*h-0.02f*w), selectedBackgroundTex);
				padIdMax = missions.Length;
				int i=0,j=0;
				GUI.skin.button.alignment = TextAnchor.MiddleLeft;
				// On entry, padId is found by counting enabled missions before linkCurrentMission:
				// with [enabled, disabled, enabled] and current 2, padId becomes 1.
				if(lastMenu != SaveData.menu.linkCurrentMenu)
				{
					padId = 0;
					for(int k=0; k<SaveData.menu.linkCurrentMission; k++) if(missions[k].enabled) padId++;
				}
				foreach(Mission m in missions)
				{
					if(m.enabled)
					{
						Rect rMission = new Rect(0.01f*w, 0.01f*w + StripesManager.stripeLengthFactor*h+j*(h*0.05f+0.01f*w), w*0.35f, h*0.05f);
						// The highlighted row marks its mission as read and becomes the current
						// mission, so moving the cursor onto a row is enough to mark it read.
						if(j==padId)
						{
							missions[i].read = true;
							SaveData.menu.linkCurrentMission = i;
						}
						Utils.PadButton(rMission, globalLocalization.GetLine(missions[i].name), j, padId, click);
						if(missions[i].done)
						{
							GUI.DrawTexture(new Rect(0.35f*w-0.07f*h, 0.03f*w+0.05f*h+j*(h*0.05f+0.01f*w), 0.05f*h, 0.05f*h), validIcon);
						}
						j++;
					}
					i++;
				}
				// The cursor wraps over visible rows only.
				padIdMax = j;
				
				GUI.skin.button.alignment = TextAnchor.MiddleCenter;
				
				float xMessage = 0.38f*w;
				float yMessage = 0.03f*w+0.05f*h;
				float messageWidth = 0.61f*w;
				// With no enabled missions, linkCurrentMission keeps its earlier value, and the
				// details are built from the mission name plus "Who", "Where" and "What".
				if(SaveData.menu.linkCurrentMission >= 0)
				{
					string messageWho = globalLocalization.GetLine(missions[SaveData.menu.linkCurrentMission].name + "Who");
					string messageWhere = globalLocalization.GetLine(missions[SaveData.menu.linkCurrentMission].name + "Where");
					string messageWhat = globalLocalization.GetLine(missions[SaveData.menu.linkCurrentMission].name + "What");
					messageWho = globalLocalization.GetLine("from") + ": "+messageWho;
					messageWhere = globalLocalization.GetLine("where") + ": "+messageWhere;
					messageWhat = globalLocalization.GetLine("desc") + ":\n\n"+messageWhat;
					string messageReward = globalLocalization.GetLine("reward") + ": "+(missions[SaveData.menu.linkCurrentMission].money);
					GUI.Label( new Rect(xMessage, yMessage, messageWidth, 0.05f*h), 
							messageWho, skin.GetStyle("linkText"));

					GUI.Label( new Rect(xMessage, yMessage+0.1f*h, messageWidth, 0.05f*h), 
							messageWhere, skin.GetStyle("linkText"));

					GUI.Label( new Rect(xMessage, yMessage+0.2f*h, messageWidth, 0.5f*h),
							messageWhat, skin.GetStyle("linkText"));
					
					GUI.Label( new Rect(xMessage, yMessage+0.75f*h, messageWidth, 0.05f*h),
							messageReward, skin.GetStyle("linkText"));
				}
				
				if(backClick)
				{
					SaveData.menu.linkCurrentMenu = MenuSaveData.Menu.Main;
					// Back returns to the Missions entry, index 0.
					padId = 0;
				}
			}
			//Inventory
			else if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Inventory)
			{
				Utils.PadButton( new Rect(0.4f*w, 0.01f*w, 0.2f*w, 0.05f*h), globalLocalization.GetLine("linkInventory"), 0, 0);
				List<string> sInventory = new List<string>(SaveData.inventory.Keys);
				// Counts are matched to names by index, which relies on Keys and Values
				// enumerating in the same order.
				List<int> iInventory = new List<int>(SaveData.inventory.Values);
				padIdMax = sInventory.Count;
				SaveData.menu.linkCurrentInventory = padId;
				if(0.01f*w + padId*0.12f*w + 0.12f*w + offset > w)
				{
					offset -= 0.01f*w;

				}
				
				if(0.01f*w + padId*0.12f*w + offset < 0)
				{
					offset += 0.01f*w;
				}
				for(int i=0; i<sInventory.Count; i++)
				{
					Rect rect = new Rect(0.01f*w + i*0.12f*w + offset, 0.85f*h-StripesManager.stripeLengthFactor*h-0.01f*w, 0.11f*w, 0.15f*h);
					Texture2D image = Resources.Load("Textures/Avatars/"+sInventory[i]) as Texture2D;
					if(i == padId)
						GUI.Button(rect, image, GUI.skin.GetStyle("PadHoverButton"));
					else
						GUI.Button(rect, image, GUI.skin.GetStyle("PadButton"));
				}
				if(SaveData.menu.linkCurrentInventory >= 0 &&
					SaveData.menu.linkCurrentInventory < sInventory.Count)
				{
					string inventoryNameDesc = globalLocalization.GetLine(sInventory[SaveData.menu.linkCurrentInventory]+"InventoryName");
					// Counts above one are appended as "( x n )".
					if(iInventory[SaveData.menu.linkCurrentInventory] > 1)
						inventoryNameDesc = inventoryNameDesc + "   ( x " + iInventory[SaveData.menu.linkCurrentInventory] + " )";
					Utils.PadButton( new Rect(0.3f*w, 0.8f*h-StripesManager.stripeLengthFactor*h-0.02f*w, 0.4f*w, 0.05f*h), inventoryNameDesc);
					
					Texture2D back = Resources.Load("Textures/Avatars/"+sInventory[SaveData.menu.linkCurrentInventory]) as Texture2D;
					if(back)
						GUI.DrawTexture( new Rect(0.3f*w, 0.03f*w+0.15f*h, 0.4f*w, h*0.4f), back, ScaleMode.ScaleToFit);
					string text = "";
					text += MasterManager.Get().globalLocalization.GetLine(sInventory[SaveData.menu.linkCurrentInventory]+"InventoryDesc");
					
					// The shared linkText style is switched to UpperLeft for the description and
					// restored to MiddleLeft afterwards.
					GUI.skin.GetStyle("linkText").alignment = TextAnchor.UpperLeft;
					GUI.Label( new Rect(0.71f*w, 0.03f*w+0.15f*h, 0.28f*w, 0.3f*h), text, GUI.skin.GetStyle("linkText"));
					GUI.skin.GetStyle("linkText").alignment = TextAnchor.MiddleLeft;
				}
				if(backClick)
				{
					SaveData.menu.linkCurrentMenu = MenuSaveData.Menu.Main;
					// Back returns to the Inventory entry, index 1.
					padId = 1;
				}
			}
			//Map
			else if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Map)
			{
				// The map panel fills the area between the stripes; the camera's aspect is set to
				// the panel's ratio so projected markers line up with the drawn texture.
				Camera cam = GetComponent<MapCamera>().GetCamera();
				float height = h - StripesManager.stripeLengthFactor*h*2 - 0.02f*w;
				Rect pos = new Rect(0.01f*w, StripesManager.stripeLengthFactor*h+0.01f*w, 0.98f*w, height);
				cam.aspect = (pos.width/pos.height);
				
				//Input handling
				if(Input.GetButton("Fire1") && GetComponent<MapCamera>().localView && mapMoveFrame != Time.frameCount)
				{
					Vector3 movingVector_ = new Vector3(Input.GetAxis("Mouse X"), 0f, Input.GetAxis("Mouse Y"));
					movingVector_ = movingVector_ / pos.height * cam.orthographicSize * 2 * 10;
					cam.transform.position -= movingVector_;
				}
				if(weaponMenu)
				{
					GetComponent<MapCamera>().ChangeMapFloor();
					weaponMenu = false;
				}
				if(GetComponent<MapCamera>().localView)
				{
					Utils.PadButton( new Rect(0.4f*w, 0.01f*w, 0.2f*w, 0.05f*h), globalLocalization.GetLine(Utils.GetCurrentLevel()), 0, 0);
				
					// Stick panning uses the same scaling and is applied once per frame, recorded
					// in mapMoveFrame after the drag check.
					Vector3 movingVector = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
					movingVector = movingVector / pos.height * cam.orthographicSize * 2 * 10;
					if(mapMoveFrame != Time.frameCount)
						cam.transform.position += movingVector;
					mapMoveFrame = Time.frameCount;
				
					//Out of bound properties
					float xc = Mathf.Clamp(cam.transform.position.x, player.transform.position.x - 500, player.transform.position.x + 500);
					float zc = Mathf.Clamp(cam.transform.position.z, player.transform.position.z - 500, player.transform.position.z + 500);
					cam.transform.position = new Vector3(xc, cam.transform.position.y, zc);
				}
				else
				{
					Utils.PadButton( new Rect(0.4f*w, 0.01f*w, 0.2f*w, 0.05f*h), globalLocalization.GetLine("worldMap"), 0, 0);
				}
				
				DisplayMap(pos.x,pos.y,pos.width,pos.height);
				
				if(backClick)
				{
					SaveData.menu.linkCurrentMenu = MenuSaveData.Menu.Main;
					// Back returns to the Maps entry, index 2.
					padId = 2;
				}
			}
			NotificationManager.Get().DisplayLinkHelp();
		}
	}
	
	
	/// <summary>
	/// Within this method w and h are the panel size passed in and hide the screen-size fields, so
	/// fractions of w are fractions of the panel; Screen.height is used where screen size is
	/// needed.
	/// </summary>
	void DisplayMap(float x, float y, float w, float h)
	{
		// Marker size is 8% of the panel height.
		float iconDim = h * 0.08f;
		GUI.depth = 18;
		Camera cam = GetComponent<MapCamera>().GetCamera();
		
		//Map texture
		GUI.DrawTexture(new Rect(x, y, w, h), cam.targetTexture);
		Vector2 spritePos;
		string levelName = Utils.GetCurrentLevel();
		// Markers are shown when the level's "Map" story key exists or the level does not need a
		// map.
		bool isLevelDiscovered = SaveData.story.ContainsKey(levelName+"Map");
		bool levelNeedMap = Utils.CurrentLevelNeedsMap();
		MapCamera mapCamera = GetComponent<MapCamera>();
		if(mapCamera.localView)
		{
			//NPC
			if(isLevelDiscovered || !levelNeedMap)
			{
	
				foreach (GameObject npc in GameObject.FindGameObjectsWithTag("NPC"))
				{
					if(Utils.IsInLevel(npc, levelName) && mapCamera.IsInCurrentFloor(npc.transform.position))
					{
						Vector3 posTemp = cam.WorldToScreenPoint(npc.transform.position);
						// Converts camera pixels (y up) into panel coordinates (y down): with a
						// 512×512 camera and a 980×500 panel, (256, 128) maps to (490, 375).
						spritePos = new Vector2(posTemp.x * w / (float)cam.pixelWidth, h * (1f - posTemp.y / (float)cam.pixelHeight));
						// Markers are drawn only strictly inside the panel; edge positions are
						// dropped.
						if(spritePos.x > 0 && spritePos.x < w && spritePos.y > 0 && spritePos.y < h)
						{
							GUI.DrawTexture(new Rect(x+spritePos.x - iconDim/2, y+spritePos.y - iconDim/2, iconDim, iconDim), mapNPCIcon);
						}
					}
				}
				//Map points
				foreach (GameObject mapPoint in GameObject.FindGameObjectsWithTag("MapPoint"))
				{
					if(Utils.IsInLevel(mapPoint, levelName) && mapCamera.IsInCurrentFloor(mapPoint.transform.position))
					{
						string key = mapPoint.GetComponent<MapPoint>().mapName;
						// A map point appears only once its mapName plus "Map" is in the story.
						if(SaveData.story.ContainsKey(key+"Map"))
						{
							Vector3 posTemp = cam.WorldToScreenPoint(mapPoint.transform.position);
							spritePos = new Vector2(posTemp.x * w / (float)cam.pixelWidth, h * (1f - posTemp.y / (float)cam.pixelHeight));
							if(spritePos.x > 0 && spritePos.x < w && spritePos.y > 0 && spritePos.y < h)
							{
								GUI.DrawTexture(new Rect(x+spritePos.x - iconDim/2, y+spritePos.y - iconDim/2, iconDim, iconDim), mapPointIcon);
								
								string text = MasterManager.Get().globalLocalization.GetLine(mapPoint.GetComponent<MapPoint>().nameKey);
								skin.button.fontSize = (int)(24 * MasterManager.fontFactor * Screen.height);
								// The label width is estimated from the character count, and the
								// label sits above the icon.
								float textWidth = text.Length*0.015f * h;
								float textHeight = 0.03f * h;
								Utils.OutlinedButton( 
								new Rect( x+spritePos.x-textWidth*0.5f, y+spritePos.y-iconDim/2 - textHeight, textWidth, textHeight), 
								text );
							}
						}
					}
				}
				// Restores the button font size shrunk for the labels.
				skin.button.fontSize = (int)(32 * MasterManager.fontFactor * Screen.height);
				//Save points
				foreach (GameObject map in GameObject.FindGameObjectsWithTag("SavePoint"))
				{
					if(Utils.IsInLevel(map, levelName) && mapCamera.IsInCurrentFloor(map.transform.position))
					{
						Vector3 posTemp = cam.WorldToScreenPoint(map.transform.position);
						spritePos = new Vector2(posTemp.x * w / (float)cam.pixelWidth, h * (1f - posTemp.y / (float)cam.pixelHeight));
						if(spritePos.x > 0 && spritePos.x < w && spritePos.y > 0 && spritePos.y < h)
						{
							GUI.DrawTexture(new Rect(x+spritePos.x - iconDim/2, y+spritePos.y - iconDim/2, iconDim, iconDim), mapActionIcon);
						}
					}
				}
				
				// Floor name is shown only when the map has more than one floor.
				if(mapCamera.GetFloorsTotal() > 1)
				{
					Utils.OutlinedButton( 
					new Rect( x+0.01f*w, 0.02f*w+y+0.05f*Screen.height, 0.2f*w, 0.05f*Screen.height), 
					globalLocalization.GetLine("mapFloorLevel") + " " + globalLocalization.GetLine(GetComponent<MapCamera>().GetMapFloorName()));
				}
			}
			//No map
			else
			{
				float height = 0.05f*Screen.height;
				Utils.OutlinedButton( 
				new Rect( x+0.35f*w, 0.3f*h+y, 0.3f*w, height), 
				globalLocalization.GetLine("missingMap"));
			}
		}
		else
		{
			// World view: projects two corners of the square from -size to +size, clips the
			// rectangle to the panel and draws it as a backdrop.
			Rect cameraPos = new Rect(); 
			Vector3 pixelLeftDown = cam.WorldToScreenPoint(new Vector3(-TeleportUtils.size, 0, TeleportUtils.size));
			Vector3 pixelRightUp = cam.WorldToScreenPoint(new Vector3(TeleportUtils.size, 0, -TeleportUtils.size));
			cameraPos.x = pixelLeftDown.x * w / (float)cam.pixelWidth;
			cameraPos.y = h * (1f - pixelLeftDown.y / (float)cam.pixelHeight);
			float right = pixelRightUp.x * w / (float)cam.pixelWidth;
			float down = h * (1f - pixelRightUp.y / (float)cam.pixelHeight);
			if(cameraPos.x < 0)
				cameraPos.x = 0;
			if(cameraPos.y < 0)
				cameraPos.y = 0;
			if(right > w)
				right = w;
			if(down > h)
				down = h;
			cameraPos.width = right - cameraPos.x;
			cameraPos.height = down - cameraPos.y;
			cameraPos.x += x;
			cameraPos.y += y;
			GUI.DrawTexture(cameraPos, backgroundTex);
			
			foreach (GameObject map in GameObject.FindGameObjectsWithTag("LoadingZone"))
			{
				string l = map.GetComponent<LoadingZone>().levelName;
				// Loading zones appear only for levels visited or whose map is known.
				if(!(SaveData.story.ContainsKey(l+"Visited") ||
					SaveData.story.ContainsKey(l+"Map")))
				{
					continue;
				}
				//Text
				Vector3 posTemp = cam.WorldToScreenPoint(map.transform.position);
				spritePos = new Vector2(posTemp.x * w / (float)cam.pixelWidth, h * (1f - posTemp.y / (float)cam.pixelHeight));
				if(spritePos.x > 0 && spritePos.x < w && spritePos.y > 0 && spritePos.y < h)
				{
					GUI.DrawTexture(new Rect(x+spritePos.x - iconDim/2, y+spritePos.y - iconDim/2, iconDim, iconDim), mapPointIcon);
					
					string text = MasterManager.Get().globalLocalization.GetLine(l);
					skin.button.fontSize = (int)(24 * MasterManager.fontFactor * Screen.height);
					float textWidth = text.Length*0.015f * h;
					float textHeight = 0.03f * h;
					Utils.OutlinedButton( 
					new Rect( x+spritePos.x-textWidth*0.5f, y+spritePos.y-iconDim/2 - textHeight, textWidth, textHeight), 
					text );
				}
			}
			
			skin.button.fontSize = (int)(32 * MasterManager.fontFactor * Screen.height);
		}
		
		//Player
		Vector3 pPos = player.transform.position;
		if(pPos.x < -TeleportUtils.size)
		{
			pPos.x += 2*TeleportUtils.size;
		}
		if(pPos.x > TeleportUtils.size)
		{
			pPos.x -= 2*TeleportUtils.size;
		}
		if(pPos.z < -TeleportUtils.size)
		{
			pPos.z += 2*TeleportUtils.size;
		}
		if(pPos.z > TeleportUtils.size)
		{
			pPos.z -= 2*TeleportUtils.size;
		}
		Vector3 posTemp_ = cam.WorldToScreenPoint(pPos);
		spritePos = new Vector2(posTemp_.x * w / (float)cam.pixelWidth, h * (1f - posTemp_.y / (float)cam.pixelHeight));
		if(spritePos.x > 0 && spritePos.x < w && spritePos.y > 0 && spritePos.y < h && 
			mapCamera.IsInCurrentFloor(player.transform.position))
		{
			// Rotates the avatar by the player's yaw around its centre; GUI.matrix is then reset
			// to identity so later drawing is not rotated.
			GUIUtility.RotateAroundPivot(player.transform.rotation.eulerAngles.y, new Vector2(x+spritePos.x, y+spritePos.y));
			GUI.DrawTexture(new Rect(x+spritePos.x - iconDim/2, y+spritePos.y - iconDim/2, iconDim, iconDim), mapAvatarIcon);
			GUI.matrix = Matrix4x4.identity;
			GUI.color = Color.white;
		}
		
		//Zoom factor
		float currentWidth = 1000f / cam.camera.orthographicSize;
		Utils.OutlinedButton( 
			new Rect( x+0.01f*w, 0.01f*w+y, 0.2f*w, 0.05f*Screen.height), 
			globalLocalization.GetLine("zoom") + " " + currentWidth.ToString("f1") + " X");
	}
}
