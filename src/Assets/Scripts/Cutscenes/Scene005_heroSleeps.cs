/*
 * Plays the sleeping-hero cut-scene on the island. Init moves the player to a sleep frame, starts
 * the sleep pose and plays a zooming cut-scene camera. End places the player at a start frame,
 * restores the main camera and starts a dialog. The cut-scene camera is created once, parented
 * under the island object, and reused.
 */
using UnityEngine;

public class Scene005_heroSleeps : MonoBehaviour 
{
    private Camera camera0;

    private Camera mainCamera;
    private GameObject player;


    void Start(){
        this.player = GameObject.FindGameObjectWithTag("Player");
        this.mainCamera = Camera.main;
    }
    
    void Update () {
        // Start is repeated while no object is tagged Player, so the player reference is filled
        // once one appears.
        if(!this.player)
            this.Start();        
    }

    private void Scene005Init(){
        if(!this.camera0)
        {
            this.camera0 = Utils.Instantiate(Resources.Load ("Prefabs/Utils/cutSceneCamera")).camera; 
            this.camera0.transform.parent = GameObject.Find("zephyrIsland").transform;
        }
        Debug.Log("Scene005_Init");
        GameManager.SetCutSceneInGameState();
        Utils.SetActiveCamera(this.camera0);

        this.camera0.animation.Play("scene005_cameraZoomOut");
        DayManager.Get().normalizedTime = 0.4f;

        this.player.transform.position = GameObject.Find("zephyrIsland/frame_heroSleeps").transform.position; 
        this.player.transform.rotation = GameObject.Find("zephyrIsland/frame_heroSleeps").transform.rotation; 

        this.mainCamera.GetComponent<MouseCameraControl>().InitPosition();
        this.player.GetComponent<HeroCutsceneControl>().StartSleep();
    }

    private void Scene005LinkRings() {
        // Spawns the ring particle effect 0.1 above the object tagged Link.
        Object.Instantiate(Resources.Load ("Prefabs/Effects/Particles/dring"), GameObject.FindGameObjectWithTag("Link").transform.position+Vector3.up*0.1f, Quaternion.identity) ;
    }

    public void Scene005End(){
        // Setting normalizedTime to 1 puts the zoom animation at its last frame.
        this.camera0.animation["scene005_cameraZoomOut"].normalizedTime = 1.0f;
        this.player.GetComponent<HeroCutsceneControl>().EndSleep();

        this.player.transform.position = GameObject.Find("zephyrIsland/frame_heroStart").transform.position; 
        this.player.transform.rotation = GameObject.Find("zephyrIsland/frame_heroStart").transform.rotation; 
        Utils.SetActiveCamera(this.mainCamera);
        this.mainCamera.GetComponent<MouseCameraControl>().InitPosition();
        MasterManager.Get().GetComponent<DialogPlayer>().Play("talGetLink");
    }
}
