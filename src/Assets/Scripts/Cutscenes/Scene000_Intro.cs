/*
 * Runs the opening cut-scene: a cut-scene camera follows an animated boat carrying the player, a
 * title fades in and out, then control returns to the main camera at a spawn point. Start caches
 * the player, its original parent, the main camera and the GUI skin, and Update retries while no
 * player exists. Init creates the camera and re-parents the player onto the boat, so it has to run
 * before the other steps, which restore that parent.
 */
using UnityEngine;

public class Scene000_Intro : MonoBehaviour
{
    private Camera camera0;
    private GameObject boat;

    private Camera mainCamera;
    private GameObject player;
    private Transform playerParent;

    /// <summary>
    /// Title opacity, kept in 0..1 by OnGUI and moved toward 1 while show is set.
    /// </summary>
    private float alphaTitle = 0.0f;
    private bool show = false;

    private GUISkin skin;

    void Start(){
        this.player = GameObject.FindGameObjectWithTag("Player");
        if(this.player)
            this.playerParent = this.player.transform.parent;

        this.mainCamera = Camera.main;
        this.skin = (GUISkin) Resources.Load("GUISkins/basicTheme");
    }
	
	void Update () {
        if(!this.player)
            this.Start();        
	}

    private void Scene000Init(){

        if(!this.camera0){
            this.camera0 = Utils.Instantiate(Resources.Load ("Prefabs/Utils/cutSceneCamera")).camera; 
        }
        if(!boat)boat = GameObject.FindGameObjectWithTag("EarthShip");

        Debug.Log("Scene000_Init");
        GameManager.SetCutSceneInGameState();
        Utils.SetActiveCamera(this.camera0);
        this.camera0.animation.Play("scene000_cameraFollow");
        this.boat.animation.Play();

        DayManager.Get().normalizedTime = 0.4f;

        this.player.transform.parent = this.boat.transform;
        // The position is in boat-local units, so the player keeps the same spot on the boat as
        // the boat moves.
        this.player.transform.localPosition = new Vector3(-2.0f,1.0f,7.9f);
        this.player.transform.localRotation =  Quaternion.Euler(0.0f,0.0f,0.0f);
    }

    private void Scene000BoatArrives() {

        Debug.Log("boat arrives - seems to lag the video");
    }

    private void Scene000PlayerStartsRunning() {
        this.player.transform.parent = this.playerParent;
        this.player.animation.Play("scene000_heroRuns");
    }

    public void Scene000End(){
        this.show = false;
        this.alphaTitle = 0.0f;
        
        this.player.animation.Stop();
        this.player.transform.parent = this.playerParent;
        Utils.SetActiveCamera(this.mainCamera);
        this.player.GetComponent<MainCharacterControl>().SetPosition("playerSpawn_guildYard");

        MusicManager.Get().RemoveMusic("introTheme");
        MasterManager.GetDialogPlayer().Play("tuto000");
    }

    private void Scene000DisplayTitle(){
        this.show = true;
    }

    private void Scene000HideTitle(){
        this.show = false;
    }

    void OnGUI(){
        int resX = Screen.width;
        int resY = Screen.height;
        float fr = MasterManager.fontFactor*(float)resY;

        // Set title alpha
        GUI.skin = this.skin;
        // The skin is shared, so the label's font size and color are saved here and restored after
        // drawing.
        int savedFontSize = GUI.skin.label.fontSize;
        Color savedColor = GUI.skin.label.normal.textColor;
        GUI.skin.label.fontSize = (int)(fr*140);
        
        // The change is a quarter per second, so a full fade in or out takes four seconds.
        if(this.show)
            this.alphaTitle += Time.deltaTime/4.0f;
        else
            this.alphaTitle -= Time.deltaTime/4.0f;
        this.alphaTitle = Mathf.Clamp(this.alphaTitle,0.0f,1.0f);

        GUI.depth = 25;
        GUI.skin.label.normal.textColor = new Color(1.0f,1.0f,1.0f,this.alphaTitle);
        Utils.OutlinedLabel(new Rect(0.17f*resX,0.1f*resX,0.8f*resX,0.8f*resX),"World of Thieves");
        GUI.skin.label.normal.textColor = savedColor;
        GUI.skin.label.fontSize = savedFontSize;
    }

}
