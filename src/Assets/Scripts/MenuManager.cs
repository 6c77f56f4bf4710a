/*
 * Drives the game's pad-, mouse- and keyboard-navigable menus: main, in-game, options, load and
 * save, all drawn with immediate-mode GUI. Update turns stick and wheel movement into a wrapped
 * row index (padId) and latches confirm and back presses, and OnGUI reads them and clears them
 * after one pass. Each menu sets padIdMax to its row count, and Update wraps against that value on
 * the next frame. The load and save menus read slot summaries through a coroutine that borrows the
 * global SaveData fields, restores them afterwards, and raises isSaving so the slot list is hidden
 * until the list is rebuilt.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * MenuManager
 * Manage the menus
 */
public class MenuManager : MonoBehaviour {

    /// <summary>
    /// Which screen OnGUI draws. Disable draws none of the menus, but OnGUI still draws the title
    /// while the game is in its menu state.
    /// </summary>
    public enum MenuState { Disable, Main, InGame, Options, Load, Save }
    public MenuState state = MenuState.Disable;

    public Texture2D splash = null;
    public Texture2D black = null;
    public GUISkin skin = null;

    public Texture2D france = null;
    public Texture2D us = null;
    public Texture2D uk = null;

    /// <summary>
    /// Summary of one save slot for the load and save lists. The default constructor builds the
    /// placeholder for an empty slot.
    /// </summary>
    private class SaveDisplayData
    {
        public bool empty;
        public string name;
        public float playedTime;
        public string place;
        public Vector3 position;
        public Texture2D screenshot;

        public SaveDisplayData()
        {
            this.empty = true;
            this.name = "-";
            this.playedTime = 0.0F;
            this.place = "-";
            this.position = Vector3.zero;
            this.screenshot = null;
        }

        public override string ToString()
        {
            // Gives the name, played time and position, one per line.
            return name + "\n" + playedTime + "\n" + position;
        }
    }

    /// <summary>
    /// Highlighted row of the current menu, kept between 0 and padIdMax - 1 by Update.
    /// </summary>
    private int padId = 0;
    /// <summary>
    /// Row count of the current menu. OnGUI sets it each pass, so a menu with fewer rows is only
    /// wrapped into range on the next Update.
    /// </summary>
    private int padIdMax = 5;
    /// <summary>
    /// Previous frame's axis values, so that holding the stick or wheel moves the highlight once
    /// rather than every frame.
    /// </summary>
    private float vertical = 0.0F;
    private float verticalWheel = 0.0F;
    private bool click = false;
    private bool backClick = false;
    private float w;
    private float h;

    /// <summary>
    /// Slot files are named "slot0.sav" to "slot4.sav", and each screenshot is read from the same
    /// name plus ".png".
    /// </summary>
    private int nbSlots = 5;
    private List<SaveDisplayData> saves = new List<SaveDisplayData>();
    private string saveExtension = ".sav";
    /// <summary>
    /// Screen that the Back rows of Options and Load return to, set when one of those menus is
    /// opened.
    /// </summary>
    private MenuState entryPoint;

    private Localization localization;
    /// <summary>
    /// True while ReadSavesCoroutine runs. The Load and Save menus then show a placeholder instead
    /// of indexing saves, which is cleared and refilled during that time.
    /// </summary>
    private bool isSaving = false;

    /// <summary>
    /// Finds the object tagged "MenuManager", or creates one from the Resources prefab, and returns
    /// its MenuManager component.
    /// </summary>
    public static MenuManager Get()
    {
        GameObject managerObject = GameObject.FindGameObjectWithTag("MenuManager");
        if (managerObject == null)
        {
            managerObject = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/menuManager"));
        }
        return managerObject.GetComponent<MenuManager>();
    }

    public MenuState GetState()
    {
        return state;
    }

    private string GetSaveName(SaveDisplayData d)
    {
        // An empty slot shows the localized "emptySlot" text. A filled one shows its localized
        // place name followed by its formatted played time.
        if (d.empty)
        {
            return localization.GetLine("emptySlot");
        }
        else
        {
            return localization.GetLine(d.place)+" "+ Utils.FormatSeconds(d.playedTime);
        }
    }

    /// <summary>
    /// Copies whatever is currently in the static SaveData fields, so it is only meaningful right
    /// after LoadSaveDataOnly has filled them for a slot.
    /// </summary>
    private SaveDisplayData GetSaveDisplayData()
    {
        SaveDisplayData data = new SaveDisplayData();
        data.empty = false;
        data.name = "Rock";
        data.playedTime = SaveData.playedTime;
        data.place = SaveData.level;
        data.position = SaveData.playerPosition;
        return data;
    }

    private void ReadSaves()
    {
        StartCoroutine(ReadSavesCoroutine());
    }

    /// <summary>
    /// The current game state is written to a backup file first, because loading each slot's data
    /// overwrites the shared SaveData. The backup is reloaded after the loop, and saves ends with
    /// exactly nbSlots entries, one per slot.
    /// </summary>
    private IEnumerator ReadSavesCoroutine()
    {
        isSaving = true;
        // Destroys the previous screenshot textures before the list is dropped, so rereading does
        // not leave unused textures in memory.
        foreach (SaveDisplayData old in saves)
            if (old.screenshot) Destroy(old.screenshot);
        saves.Clear();
        Debug.Log("Read saves start");
        SaveLoadManager saveload = SaveLoadManager.Get();
        saveload.Save("backup" + saveExtension, false);
        for (int i = 0; i < nbSlots; i++)
        {
            if (saveload.LoadSaveDataOnly("slot" + i + saveExtension))
            {
                Debug.Log("slot" + i + " is OK");
                SaveDisplayData data = GetSaveDisplayData();
                WWW www = new WWW("file://slot" + i + saveExtension + ".png");

                // Waits for the screenshot file to load before taking its texture, so the list
                // fills over several frames.
                yield return www;
                data.screenshot = www.texture;
                www.Dispose();
                saves.Add(data);
            }
            else
            {
                Debug.Log("slot" + i + " is empty");
                saves.Add(new SaveDisplayData());
            }
        }
        saveload.LoadSaveDataOnly("backup" + saveExtension);
        Debug.Log("Read saves end");
        isSaving = false;
        yield return null;
    }

	void Start ()
    {
        // The state set in the scene becomes the first return target, and any state other than
        // Disable puts the game into its menu state at startup.
        entryPoint = state;
        localization = MasterManager.Get().globalLocalization;
        if (entryPoint != MenuState.Disable)
        {
            GameManager.SetMenuGameState();
        }
    }

    void Update()
    {
        // While the main menu is shown, the camera is pinned to a fixed pose every frame.
        if (Camera.main && state == MenuState.Main)
        {
            Camera.main.transform.position = new Vector3(14.6F, 29.6F, -13.8F);
            Camera.main.transform.rotation = Quaternion.identity;
        }
        // Edge detection: a step happens only on the frame the axis crosses ±0.5. Up lowers the
        // index and down raises it.
        if (Input.GetAxisRaw("Vertical") > 0.5F && vertical <= 0.5F)
        {
            padId--;
        }
        if (Input.GetAxisRaw("Vertical") < -0.5F && vertical >= -0.5F)
        {
            padId++;
        }
        if (Input.GetAxisRaw("Mouse ScrollWheel") > 0F && verticalWheel <= 0F)
        {
            padId--;
        }
        if (Input.GetAxisRaw("Mouse ScrollWheel") < 0F && verticalWheel >= 0F)
        {
            padId++;
        }
        // Wraps around both ends. With padIdMax 6, going up from 0 gives -1 and then 5, and going
        // down from 5 gives 6 % 6 = 0.
        if (padId < 0)
        {
            padId = padIdMax - 1;
        }
        padId = padId % padIdMax;
        vertical = Input.GetAxisRaw("Vertical");
        verticalWheel = Input.GetAxisRaw("Mouse ScrollWheel");
        
        // Confirm and back are latched here for OnGUI, which clears them after drawing.
        click = Input.GetButtonDown("Fire1") || Input.GetButtonDown("Jump");
        backClick = Input.GetButtonDown("Fire2") || Input.GetButtonDown("Block");        
	}

    void FixedUpdate()
    {
        
    }

    public void RunMainMenu()
    {
        // Resets the highlight and drops any press still latched this frame, so the input that
        // opened the menu cannot also trigger a row on its first draw.
        padId = 0;
        click = false;
        backClick = false;
        state = MenuState.Main;
        GameManager.SetMenuGameState();
    }

    public void RunInGameMenu()
    {
        padId = 0;
        click = false;
        backClick = false;
        state = MenuState.InGame;
        GameManager.SetMenuGameState();
    }

    public void RunSaveMenu()
    {
        padId = 0;
        click = false;
        backClick = false;
        state = MenuState.Save;
        // Starts reading the slots, so the placeholder shows until the list is ready.
        ReadSaves();
        GameManager.SetMenuGameState();
    }

    public void QuitMenu()
    {
        GameManager.SetGameGameState();
        state = MenuState.Disable;
    }

    private bool Button(float x, float y, float w_, float h_, string label)
    {
        // Scales fractional coordinates by the cached screen width w, which OnGUI sets.
        return GUI.Button(new Rect(x * w, y * w, w_ * w, h_ * w), label);
    }

    void OnGUI()
    {
        // Nothing is drawn unless the game is in its menu state.
        if (GameManager.GetGameState() != GameManager.GameState.Menu)
        {
            return;
        }

        w = Screen.width;
        h = Screen.height;

        GUI.skin = skin;
        GUI.depth = 7;

        // Fonts scale with screen height. For example, if sr came to 1.5, buttons would get size
        // 48 and the hovered pad button size 54.
        float sr = MasterManager.fontFactor * Screen.height;
        skin.button.fontSize = (int)(32 * sr);
        skin.toggle.fontSize = (int)(32 * sr);
        skin.label.fontSize = (int)(32 * sr);

        skin.GetStyle("PadButton").fontSize = (int)(32 * sr);
        skin.GetStyle("PadHoverButton").fontSize = (int)(36 * sr);

        skin.label.fontSize = (int)(120 * sr);
        skin.label.alignment = TextAnchor.UpperCenter;
        Utils.OutlinedLabel(new Rect(0.0F, h*0.15F, w, h/3.0F), "World of Thieves");
        
        skin.label.alignment = TextAnchor.UpperLeft;
        skin.label.fontSize = (int)(32 * sr);

        if (localization == null)
        {
            localization = MasterManager.Get().globalLocalization;
        }
        if (localization == null)
        {
            return;
        }

        // The column is 40% of the width, centred, with its left edge at 0.30w. Rows are 5% of the
        // height tall and start every 7%, leaving a gap of pad = 0.02h. On 1920×1080 that gives x
        // = 576, width 768, and rows at y = 540, 615.6 and so on, with a 21.6 px gap.
        float hWidth = 0.40F;
        float vHeight = 0.05F;
        float vStep = 0.07F;
        float pad = (vStep - vHeight) * h;
        NotificationManager.Get().DisplayMenuHelp();
        if (state == MenuState.Main)
        {
            padIdMax = 6;
            if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F) * h, hWidth * w, vHeight * h), localization.GetLine("play"), 0, padId, click))
            {
                // Starting a new game clears SaveData before the first level is loaded.
                QuitMenu();
                SaveData.Clear();
                StoryManager.Get().LoadLevel("thiefGuild");
            }
            if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep) * h, hWidth * w, vHeight * h), localization.GetLine("load"), 1, padId, click))
            {
                ReadSaves();
                state = MenuState.Load;
                // Records the menu to return to, so Back in Load or Options returns to the main
                // menu.
                entryPoint = MenuState.Main;
            }
            if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep * 2) * h, hWidth * w, vHeight * h), localization.GetLine("options"), 2, padId, click))
            {
                state = MenuState.Options;
                entryPoint = MenuState.Main;
            }
            if (Utils.PadButton(new Rect((0.50f - hWidth / 2) * w, (0.50F + vStep * 3) * h, hWidth * w, vHeight * h), localization.GetLine("credits"), 3, padId, click))
            {
                QuitMenu();
                StoryManager.Get().LoadLevel("credits");
            }
            if (Utils.PadButton(new Rect((0.50F - hWidth / 2) * w, (0.50F + vStep * 4) * h, hWidth * w, vHeight * h), localization.GetLine("giveFeedback"), 4, padId, click))
            {
                Application.OpenURL("http://home.gamestudio.example/p/loading.html");
            }
            if (Utils.PadButton(new Rect((0.5F - hWidth / 2) * w, (0.5F + vStep * 5) * h, hWidth * w, vHeight * h), localization.GetLine("quit"), 5, padId, click))
            {
                Application.Quit();
            }
        }
        else if (state == MenuState.InGame)
        {
            padIdMax = 4;
            // The back input closes the in-game menu even when no row is highlighted.
            if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F) * h, hWidth * w, vHeight * h), localization.GetLine("backToGame"), 0, padId, click) || backClick)
            {
                QuitMenu();
            }
            if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep) * h, hWidth * w, vHeight * h), localization.GetLine("load"), 1, padId, click))
            {
                ReadSaves();
                state = MenuState.Load;
                entryPoint = MenuState.InGame;
            }
            if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep * 2) * h, hWidth * w, vHeight * h), localization.GetLine("options"), 2, padId, click))
            {
                state = MenuState.Options;
                entryPoint = MenuState.InGame;
            }
            if (Utils.PadButton(new Rect((0.5F - hWidth / 2) * w, (0.5F + vStep * 3) * h, hWidth * w, vHeight * h), localization.GetLine("quit"), 3, padId, click))
            {
                Application.Quit();
            }
        }
        else if (state == MenuState.Options)
        {
            padIdMax = 3;
            // Each toggle is shown checked when the stored "Language" value matches its own (1 for
            // English, 0 for French), and clicking it stores that value and saves the preferences.
            if (Utils.PadToggle(new Rect((0.50F- hWidth / 2) * w, (0.50F) * h, hWidth * w, vHeight * h), PlayerPrefs.GetInt("Language") == 1, localization.GetLine("english"), 0, padId, click))
            {
                PlayerPrefs.SetInt("Language", 1);
                PlayerPrefs.Save();
            }
            if (Utils.PadToggle(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep) * h, hWidth * w, vHeight * h), PlayerPrefs.GetInt("Language") == 0, localization.GetLine("french"), 1, padId, click))
            {
                PlayerPrefs.SetInt("Language", 0);
                PlayerPrefs.Save();
            }
            // Flag images sit inside the toggle rows and are 1.5 times as wide as the row is tall:
            // one at each end of the English row and one at the left of the French row.
            GUI.DrawTexture(new Rect((0.50F - hWidth / 2) * w, (0.50F) * h, vHeight * h * (1.5F), vHeight * h), us);
            GUI.DrawTexture(new Rect((0.50F + hWidth / 2) * w - vHeight * h * (1.5F), (0.50F) * h, vHeight * h * (1.5F), vHeight * h), uk);
            GUI.DrawTexture(new Rect((0.50F - hWidth / 2) * w, (0.50F + vStep) * h, vHeight * h * (1.5F), vHeight * h), france);
            if (Utils.PadButton(new Rect((0.50f - hWidth/2) * w, (0.50F + vStep * 2) * h, hWidth * w, vHeight * h), localization.GetLine("back"), 2, padId, click) || backClick)
            {
                state = entryPoint;
            }
        }
        else if (state == MenuState.Load)
        {
            // Rows 0 to nbSlots - 1 are the slots and row nbSlots is Back.
            padIdMax = nbSlots + 1;
            if (isSaving)
            {
                // The placeholder uses index 0 with padId 1 and no click, so it is never
                // highlighted and never fires.
                Utils.PadButton(new Rect((0.50F - hWidth / 2) * w, (0.50F) * h, hWidth * w, vHeight * h), "Checking Saves", 0, 1, false);
            }
            else
            {   
                for (int i = 0; i < nbSlots && !isSaving; i++)
                {
                    // The highlighted slot's screenshot is shown to the right of the column. The
                    // panel runs from 0.70w + pad to w - pad, and its height, 0.07·4h + 0.05h =
                    // 0.33h, spans from the top of the first slot row to the bottom of the last.
                    if (i == padId && saves[i].screenshot != null)
                    {
                        Debug.Log("Show "+i+" "+saves[i].screenshot.width);

                        float hvWidth = (0.50F - hWidth / 2) * w - 2 * pad;
                        float hvHeight = vStep * (nbSlots-1) * h + vHeight * h;

                        GUI.DrawTexture(new Rect((0.50F + hWidth / 2) * w + pad, (0.50F) * h, hvWidth, hvHeight), black);
                        GUI.DrawTexture(new Rect((0.50F + hWidth / 2) * w + 2*pad, (0.50F) * h + pad, hvWidth - 2 * pad, hvHeight-2*pad), saves[i].screenshot, ScaleMode.ScaleToFit);
                    }

                    // A click on an empty slot does nothing. Otherwise the menu is closed before
                    // the slot file is loaded.
                    if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep * i) * h, hWidth * w, vHeight * h), GetSaveName(saves[i]), i, padId, click) && !saves[i].empty)
                    {
                        Debug.Log("Load "+i);
                        QuitMenu();
                        SaveLoadManager.Get().Load("slot" + i + saveExtension);
                    }
                }
                // Back is drawn at row nbSlots + 1, one row below the last slot.
                if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep * (nbSlots + 1)) * h, hWidth * w, vHeight * h), localization.GetLine("back"), nbSlots, padId, click) || backClick)
                {
                    state = entryPoint;
                }
            }
        }
        else if (state == MenuState.Save)
        {
            padIdMax = nbSlots + 1;
            if (isSaving)
            {
                Utils.PadButton(new Rect((0.50F - hWidth / 2) * w, (0.50F) * h, hWidth * w, vHeight * h), "Checking Saves", 0, 1, false);
            }
            else
            {
                for (int i = 0; i < nbSlots && !isSaving; i++)
                {
                    if (i == padId && saves[i].screenshot != null)
                    {
                        Debug.Log("Show " + i+" "+saves[i].screenshot.width);

                        float hvWidth = (0.50F - hWidth / 2) * w - 2 * pad;
                        float hvHeight = vStep * (nbSlots-1) * h + vHeight * h;

                        GUI.DrawTexture(new Rect((0.50F + hWidth / 2) * w + pad, (0.50F) * h, hvWidth, hvHeight), black);
                        GUI.DrawTexture(new Rect((0.50F + hWidth / 2) * w + 2*pad, (0.50F) * h + pad, hvWidth - 2*pad, hvHeight-2*pad), saves[i].screenshot, ScaleMode.ScaleToFit);
                    }
                
                    if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep * i) * h, hWidth * w, vHeight * h), GetSaveName(saves[i]), i, padId, click))
                    {
                        Debug.Log("Save "+i);
                        // Writes the current game to the chosen slot (overwriting any save already
                        // there), then rereads all slots so the list and preview reflect it.
                        SaveLoadManager.Get().Save("slot"+i+saveExtension, true);
                        ReadSaves();
                    }
                }
                // Back in the save menu closes the menu entirely rather than returning to
                // entryPoint.
                if (Utils.PadButton(new Rect((0.50F- hWidth / 2) * w, (0.50F + vStep * (nbSlots + 1)) * h, hWidth * w, vHeight * h), localization.GetLine("back"), nbSlots, padId, click) || backClick)
                {
                    QuitMenu();
                }
            }
        }

        // Cleared after the first OnGUI pass of a frame, so a single press triggers at most one
        // pass's buttons even though OnGUI can run several times per frame.
        click = false;
        backClick = false;
    }
}
