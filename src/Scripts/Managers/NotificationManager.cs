/*
 * Draws the in-game text overlay with Unity's immediate-mode GUI: fading location and map-point
 * banners, a stack of timed notifications, a hint button, and icon-plus-text help boxes for
 * tutorials, menus and cutscenes. Other code pushes content in through the setters and AddNotif,
 * and OnGUI reads that state on each GUI pass. OnGUI draws nothing beyond skin setup unless the
 * game is in play, the link menu is closed and the HUD is not hidden. The notification list is
 * static, so every instance shares it, and Start, ClearAll and each level load empty it. Update
 * runs a short countdown, restarted by Fire1, that gates the cutscene skip hint.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationManager : MonoBehaviour {

	/// <summary>
	/// One queued message with the Time.time at which it was added; OnGUI shows it until delay
	/// seconds have passed.
	/// </summary>
	private class Notif{
		public float time;
		public string notif;

        public Notif(string n, float t) {
			time = t;
			notif = n;
		}
	}

	/// <summary>
	/// Static, so shared by every NotificationManager; Start replaces it and ClearAll empties it.
	/// </summary>
	private static List<Notif> notifications = new List<Notif>();

	private string hint = string.Empty;
	private string location = string.Empty;
	/// <summary>
	/// Time.time when location last changed; it drives the 10-second banner fade in OnGUI and holds
	/// back the hint until that window ends.
	/// </summary>
	private float locationTime;
	private string mapPoint = string.Empty;
	private float mapPointTime;

	private string help = string.Empty;

	/// <summary>
	/// Seconds each notification stays in the on-screen list.
	/// </summary>
	private float delay = 10f;

	private string currentZone;
	private string lastCurrentZone;

	[HideInInspector]
	public bool isCurrentSceneEscapable = true;

	/// <summary>
	/// Seconds left to show the cutscene skip hint; Update sets it to 2 on Fire1 and counts it down
	/// to no lower than 0.
	/// </summary>
	private float timeBeforeCutSceneHelpDisappears = 0;


	public GUISkin skin;
	public Texture2D backgroundTex;
	public Texture2D lmbIcon;
    public Texture2D rmbIcon;
	public Texture2D mouseIcon;
	public Texture2D rmbHoldIcon;
	public Texture2D lmbHoldIcon;
	public Texture2D rmbHoldlmbIcon;
	public Texture2D keysIcon;
	public Texture2D shiftIcon;
	public Texture2D spaceIcon;
	public Texture2D tabIcon;
	public Texture2D wheelMenuIcon;

    Localization globalLocalization;

    /// <summary>
    /// Looks the manager up by its tag and, if none exists, instantiates the prefab from Resources,
    /// then returns the component on whichever object it has.
    /// </summary>
    public static NotificationManager Get() {
		GameObject go = GameObject.FindGameObjectWithTag("NotificationManager");
		if (go == null) {
			go = (GameObject)Instantiate(Resources.Load ("Prefabs/Utils/Managers/notificationManager"));
		}
		return go.GetComponent<NotificationManager>();
	}

    void Start() {
        notifications = new List<Notif>();
        // MasterManager must be reachable at Start; every help box reads its text through this
        // localization.
        globalLocalization = MasterManager.Get().globalLocalization;
        ClearAll();
    }

	void Update () {
		if(Input.GetButtonDown("Fire1")) {
			timeBeforeCutSceneHelpDisappears = 2.0f;
		} 

		// Counting down by frame time makes the skip hint vanish two seconds after the last click.
		timeBeforeCutSceneHelpDisappears -= Time.deltaTime;
		if (timeBeforeCutSceneHelpDisappears < 0) {
			timeBeforeCutSceneHelpDisappears = 0;
		}
	}

	public void ClearAll() {
		notifications.Clear();
		hint = string.Empty;
		location = string.Empty;
		mapPoint = string.Empty;
		help = string.Empty;
		locationTime = 0f;
		mapPointTime = 0f;
	}

	public void AddNotif(string notif) {
		notifications.Add(new Notif(notif, Time.time));
	}

	public void SetHint (string h) {
		hint = h;
	}

	public void ClearHint() {
		hint = string.Empty;
	}

	public void SetHelp (string h) {
		help = h;
	}

	public void ClearHelp() {
		help = string.Empty;
	}

	/// <summary>
	/// Only a changed text restarts the banner timer, so calling this every frame with the same
	/// location does not stop the banner from fading.
	/// </summary>
	public void SetLocation (string l) {
		if(location != l) {
			location= l;
			locationTime = Time.time;
		}
	}

	public void SetMapPoint (string l) {
		if(mapPoint != l) {
			mapPoint = l;
			mapPointTime = Time.time;
		}
	}
	/// <summary>
	/// Draws one background strip holding a square icon and a label, and returns the strip's width
	/// so callers can place the next box after it. Text width is estimated at 0.018 of screen
	/// height per character. Example at 1920x1080 with bh 54, scale 2 and a 10-character text: icon
	/// 108, text 194.4, margin r 19.2, width 108 + 194.4 + 3 * 19.2 = 360.
	/// </summary>
	private float DrawIconHelpBox(float x, float y, float bh, Texture2D img, float scale, string text) {
		int h = Screen.height;
		float l = text.Length * 0.018f * h;
		float iw = bh * scale;
		float r = (Screen.width) * 0.01f;

		float f = iw + l + 3 * r;

		GUI.DrawTexture(new Rect(x, y, f, bh), backgroundTex);
		GUI.DrawTexture(new Rect(x + r, y + (bh / 2f) - (iw / 2f), iw, iw), img);
		// This changes the shared skin's label alignment, which stays in effect for later labels
		// until someone resets it, as OnGUI does at its end.
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		Utils.OutlinedLabel(new Rect(x + iw + 2 * r, y, l, bh), text);

		return f;
	}

	/// <summary>
	/// Same layout as DrawIconHelpBox, but with two icons side by side, each sized by its own
	/// scale; the returned width counts both icons.
	/// </summary>
	private float DrawDoubleIconHelpBox(float x, float y, float bh, Texture2D img, Texture2D img2, float scale, float scale2, string text) {
		int h = Screen.height;
		float l = text.Length * 0.018f * h;
		float iw = bh * scale;
		float iw2 = bh * scale2;

		float r = (Screen.width) * 0.01f;

		float f = iw + iw2 + l + 3*r;

		GUI.DrawTexture(new Rect(x, y, f, bh), backgroundTex);
		GUI.DrawTexture(new Rect(x + r, y + (bh / 2f) - (iw / 2f), iw, iw), img);
		GUI.DrawTexture(new Rect(x + r + iw, y + (bh / 2f) - (iw2 / 2f), iw2, iw2), img2);
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		Utils.OutlinedLabel(new Rect(x + iw + iw2 + 2 * r, y, l, bh), text);

		return f;
	}

	/// <summary>
	/// Picks help boxes by tutorial key. Rows stack down from 0.08 of screen width, and each next
	/// row moves down by one box height (0.05 of height) plus a gap of 0.01 of width. With no
	/// matching key it falls back to the new-mission prompt, shown only while playing with no
	/// in-game sub-state and an unread mission.
	/// </summary>
	public void DisplayHelp(string help) {
		int h = Screen.height;
		int w = Screen.width;

		if(help == "tuto1") {
			DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, mouseIcon, 1f, globalLocalization.GetLine("helpLook"));
		}
		else if(help == "tuto2") {
			DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, keysIcon, 2f, globalLocalization.GetLine("helpMove"));
		}
		else if(help == "tuto3") {
			DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, keysIcon, 2f, globalLocalization.GetLine("helpMove"));
			DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, mouseIcon, 1f, globalLocalization.GetLine("helpLook"));
		}
		else if(help == "tuto4") {
			DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, keysIcon, 2f, globalLocalization.GetLine("helpMove"));
			DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, spaceIcon, 2f, globalLocalization.GetLine("helpJump"));
			DrawIconHelpBox(0.01f*w, 0.1f*w+h*0.1f, h*0.05f, shiftIcon, 2f, globalLocalization.GetLine("helpCrouch"));
		}
		else if(help == "tutoBo") {
			DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, lmbIcon, 1f, globalLocalization.GetLine("helpAttack"));
			DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, lmbHoldIcon, 1f, globalLocalization.GetLine("helpMegaAttack"));
			DrawIconHelpBox(0.01f*w, 0.1f*w+h*0.1f, h*0.05f, shiftIcon, 2f, globalLocalization.GetLine("helpBlock"));
		}
		else if(help == "tutoSlingshot") {
			DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, rmbHoldIcon, 1f, globalLocalization.GetLine("helpAim"));
			DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, rmbHoldlmbIcon, 2f, globalLocalization.GetLine("helpShoot"));
		}
		else if(SaveData.hero.HasUnreadMission() && GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.None) {
			DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, tabIcon, 1f, globalLocalization.GetLine("newMission"));
		}
	}

	public void DisplayMenuHelp() {
		int h = Screen.height;
		int w = Screen.width;

		// Starts the stack so that the third row's bottom sits 0.01 of width above the stripe
		// band: y + 0.02w + 0.1h + 0.05h = h - stripeLengthFactor*h - 0.01w.
		float y = h - StripesManager.stripeLengthFactor*h - 0.03f*w - 0.15f*h;

		DrawIconHelpBox(0.01f*w, y, h*0.05f, keysIcon, 2f, globalLocalization.GetLine("helpMenuMove"));
		DrawIconHelpBox(0.01f*w, y + 0.01f*w+h*0.05f, h*0.05f, lmbIcon, 1f, globalLocalization.GetLine("helpMenuSelect"));
		DrawIconHelpBox(0.01f*w, y + 0.02f*w+h*0.1f, h*0.05f, rmbIcon, 1f, globalLocalization.GetLine("helpMenuBack"));
	}

	/// <summary>
	/// Lays the link-menu help out in one row along the bottom edge. l accumulates the widths of
	/// the boxes drawn so far, and each next x adds a further 0.01 of width, leaving a gap of at
	/// least 1% of width between boxes. The map menu swaps the move and select boxes for one double
	/// box, then adds a zoom box and, on maps with more than one floor, a floor box.
	/// </summary>
	public void DisplayLinkHelp() {

		int h = Screen.height;
		int w = Screen.width;

		float y = h  - 0.01f*w - 0.05f*h;
		float l = 0;

		if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Map) {
			l = DrawDoubleIconHelpBox(0.01f*w, y, h*0.05f, keysIcon, lmbHoldIcon, 2f, 1f, globalLocalization.GetLine("helpMenuMove"));
		}
		else {
			l = DrawIconHelpBox(0.01f*w, y, h*0.05f, keysIcon, 2f, globalLocalization.GetLine("helpMenuMove"));
			l += DrawIconHelpBox(0.02f*w+l, y, h*0.05f, lmbIcon, 1f, globalLocalization.GetLine("helpMenuSelect"));
		}

		l += DrawIconHelpBox(0.03f*w+l, y, h*0.05f, rmbIcon, 1f, globalLocalization.GetLine("helpMenuBack"));

		if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Map) {
			l += DrawDoubleIconHelpBox(0.04f*w+l, y, h*0.05f, spaceIcon, shiftIcon, 2f, 2f, globalLocalization.GetLine("helpMenuZoom"));

			int f = HUDManager.Get().GetComponent<MapCamera>().GetFloorsTotal();
			if(f > 1) {
				l += DrawIconHelpBox(0.05f*w+l, y, h*0.05f, wheelMenuIcon, 1f, globalLocalization.GetLine("helpMenuFloor"));
			}
		}

		if(SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Inventory) {
			List<string> inventoryKeys = new List<string>(SaveData.inventory.Keys);
			// Leaves before indexing when the selected slot is outside the key list; the bottom
			// row is already drawn by then.
			if (SaveData.menu.linkCurrentInventory < 0 || SaveData.menu.linkCurrentInventory >= inventoryKeys.Count) {
				return;
			}

			// Help specific to the selected inventory item is stacked in the same upper-left rows
			// that DisplayHelp uses.
			if(inventoryKeys[SaveData.menu.linkCurrentInventory] == "bo") {
				DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, lmbIcon, 1f, globalLocalization.GetLine("helpAttack"));
				DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, lmbHoldIcon, 1f, globalLocalization.GetLine("helpMegaAttack"));
				DrawIconHelpBox(0.01f*w, 0.1f*w+h*0.1f, h*0.05f, shiftIcon, 2f, globalLocalization.GetLine("helpBlock"));
			}
			else if(inventoryKeys[SaveData.menu.linkCurrentInventory] == "slingshot" || inventoryKeys[SaveData.menu.linkCurrentInventory] == "bow" || inventoryKeys[SaveData.menu.linkCurrentInventory] == "magneticBow") {
				DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, wheelMenuIcon, 1f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
				DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, rmbHoldIcon, 1f, globalLocalization.GetLine("helpAim"));
				DrawIconHelpBox(0.01f*w, 0.1f*w+h*0.1f, h*0.05f, rmbHoldlmbIcon, 2f, globalLocalization.GetLine("helpShoot"));
			}
			else if(inventoryKeys[SaveData.menu.linkCurrentInventory] == "bomb" || inventoryKeys[SaveData.menu.linkCurrentInventory] == "regenFruit" || inventoryKeys[SaveData.menu.linkCurrentInventory] == "grapple") {
				DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, wheelMenuIcon, 1f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
				DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, rmbHoldIcon, 1f, globalLocalization.GetLine("helpAim"));
				DrawIconHelpBox(0.01f*w, 0.1f*w+h*0.1f, h*0.05f, rmbHoldlmbIcon, 2f, globalLocalization.GetLine("helpThrow"));
			}
			else if(inventoryKeys[SaveData.menu.linkCurrentInventory] == "flute") {
				DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, wheelMenuIcon, 1f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
				DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, rmbHoldIcon, 1f, globalLocalization.GetLine("helpPlay"));
				DrawIconHelpBox(0.01f*w, 0.1f*w+h*0.1f, h*0.05f, rmbHoldlmbIcon, 2f, globalLocalization.GetLine("helpSelectMelody"));
			}
			else if(inventoryKeys[SaveData.menu.linkCurrentInventory] == "apple") {
				DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, wheelMenuIcon, 1f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
			}
		}
	}

    public void DisplayWeaponSelectionHelp() {
		int h = Screen.height;
		int w = Screen.width;

        DrawIconHelpBox(0.01f*w, 0.08f*w, h*0.05f, lmbIcon, 1f, globalLocalization.GetLine("menuSelectSecondaryWeapon"));
		DrawIconHelpBox(0.01f*w, 0.09f*w+h*0.05f, h*0.05f, rmbIcon, 1f, globalLocalization.GetLine("helpMenuBack"));
    }

	/// <summary>
	/// Shows the skip hint only within two seconds of a Fire1 press, and only when the current
	/// scene is flagged escapable.
	/// </summary>
	public void DisplayCutSceneHelp() {
		if (timeBeforeCutSceneHelpDisappears <= 0) {
			return;
		}

		if (!isCurrentSceneEscapable) {
			return;
		}

		int h = Screen.height;
		int w = Screen.width;
		float y = h - 0.01f*w - 0.05f*h;
		DrawIconHelpBox(0.01f*w, y, h*0.05f, lmbIcon, 1f, globalLocalization.GetLine("helpSkipSequence"));
	}

	public bool IsCutSceneHelpVisible() {
		return timeBeforeCutSceneHelpDisappears > 0;
	}

	/// <summary>
	/// Font sizes scale with screen height through MasterManager.fontFactor and are set before the
	/// early returns, so the shared skin is updated even when nothing is drawn.
	/// </summary>
	void OnGUI() {
		int w = Screen.width;
		int h = Screen.height;

		GUI.skin = skin;
		GUI.depth = 15;

		float textFontFactor = MasterManager.fontFactor * h;

		skin.button.fontSize = (int)(32f*textFontFactor);
		skin.toggle.fontSize = (int)(32f*textFontFactor); 
		skin.label.fontSize = (int)(32f*textFontFactor);

		if(GameManager.GetGameState() != GameManager.GameState.Game) {
			return;
		}

		if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu) {
			return;
		}

		if(MasterManager.Get().hideGameHUD){
			return;
		}

		GUI.skin.label.alignment = TextAnchor.UpperCenter;
		if(Time.time < locationTime + 10) {
			Color lastCol = GUI.skin.label.normal.textColor;
			// Fade curve over the 10-second window: l is the elapsed seconds halved, so alpha
			// rises from 0 to 1 over 2 s, stays at 1 until 8 s, then falls as 5 - l; at 9 s l is
			// 4.5 and alpha is 0.5.
			float l = (Time.time - locationTime) / 2f;
			if(l < 1f) {
				GUI.skin.label.normal.textColor = new Color(1f,1f,1f,l);
			}
			else if(l > 4f) {
				GUI.skin.label.normal.textColor = new Color(1f,1f,1f,5-l);
			}
			else {
				GUI.skin.label.normal.textColor = new Color(1f,1f,1f,1f);
			}
			Utils.OutlinedLabel(new Rect(0,0.02f*w,w,h), location);
			// Restores the skin colour so the fade does not leak into later labels.
			GUI.skin.label.normal.textColor = lastCol;

		}

		// The map point uses the same fade, one row below the location banner.
		if(Time.time < mapPointTime + 10) {
			Color lastCol = GUI.skin.label.normal.textColor;
			float l = (Time.time - mapPointTime) / 2f;
			if(l < 1f) {
				GUI.skin.label.normal.textColor = new Color(1f,1f,1f,l);
			}
			else if(l > 4f) {
				GUI.skin.label.normal.textColor = new Color(1f,1f,1f,5-l);
			}
			else {
				GUI.skin.label.normal.textColor = new Color(1f,1f,1f,1f);
			}
			Utils.OutlinedLabel(new Rect(0,0.03f*w+0.05f*h,w,h), mapPoint);
			GUI.skin.label.normal.textColor = lastCol;
		}

		// Joins every notification younger than delay into one newline-separated string; expired
		// entries stay in the list but are skipped.
		string not = string.Empty;
		foreach(Notif n in notifications) {
			if(Time.time < n.time + delay){
				not += n.notif + "\n";
			}
		}

		// Lower-left alignment anchors the block's last line at the bottom of its rect, so the
		// newest message sits lowest and older ones are pushed upward.
		GUI.skin.label.alignment = TextAnchor.LowerLeft;

		Utils.OutlinedLabel(new Rect(0.01f*w,0,0.4f*w,h-0.15f*w), not);
		
		GUI.skin.label.alignment = TextAnchor.UpperLeft;

		skin.label.fontSize = (int)(32f*textFontFactor);

		// The hint waits until the location banner's 10 seconds are over, so the two never share
		// the top of the screen.
		if(hint != string.Empty && Time.time > locationTime + 10) {
			// Width is estimated at 0.03 of screen height per character, capped at 62% of screen
			// width, and the button is centred at 53% of width.
			float hintWidth = hint.Length*0.03f*h;
			hintWidth = Mathf.Clamp(hintWidth, 0f, 0.62f*w-0f*w);

			Utils.OutlinedButton(new Rect(0.53f*w - 0.5f*hintWidth,0.01f*w, hintWidth, 0.05f*h), hint);
		}


		skin.label.fontSize = (int)(32f*textFontFactor);

		// Help boxes are drawn last, over the banners and notifications.
		DisplayHelp(help);

		GUI.skin.label.alignment = TextAnchor.UpperLeft;

	}

    /// <summary>
    /// Each newly loaded level starts with no queued text, banner, hint or help.
    /// </summary>
    void OnLevelWasLoaded(int level) {
        ClearAll();
    }
}
