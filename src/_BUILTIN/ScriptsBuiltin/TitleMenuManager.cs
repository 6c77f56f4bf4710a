/*
 * Draws the title screen on each GUI pass: a splash image scaled to fit the screen, a title label,
 * and three centred buttons stacked 100 pixels apart.
 */
using UnityEngine;

public class TitleMenuManager : MonoBehaviour
{
    public Texture2D splash;
    public GUISkin skin;


  // Use this for initialization
  void Start ()
  {
  }

  // Update is called once per frame
  void Update ()
  {
  }

  void OnGUI()
  {
    GUI.skin = skin;
    GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), splash, ScaleMode.ScaleToFit);

    GUI.Label(new Rect(Screen.width / 8, Screen.height / 8, Screen.width/2, Screen.height/3), "World of Thieves", skin.customStyles[1] );

    if (GUI.Button(new Rect(Screen.width / 2 - 100, Screen.height / 2, 200, 50), "Play (EN)"))
    {
        // Both play buttons store the chosen language in PlayerPrefs and save it before loading
        // the next scene by build index, so the choice is already stored when that scene starts.
        PlayerPrefs.SetInt("Language", (int)Utils.Language.English);
        PlayerPrefs.Save();
        Application.LoadLevel(Application.loadedLevel+1);
    }
    if (GUI.Button(new Rect(Screen.width / 2 - 100, Screen.height / 2 + 100, 200, 50), "Jouer (FR)"))
    {
        PlayerPrefs.SetInt("Language", (int)Utils.Language.French);
        PlayerPrefs.Save();
        Application.LoadLevel(Application.loadedLevel+1);
    }
    if (GUI.Button(new Rect(Screen.width / 2 - 100, Screen.height / 2 + 200, 200, 50), "Quit"))
    {
        Application.Quit();
    }
  }
}
