/*
 * Plays the eagle island panorama. Init creates a cut-scene camera once under the island object,
 * switches to it, plays its pan animation and sets the time of day to 0.4. End returns to the main
 * camera and starts a dialog.
 */
using UnityEngine;

public class Scene010_EagleIslands : MonoBehaviour 
{
    private Camera camera0;

    private Camera mainCamera;

    void Start(){
        this.mainCamera = Camera.main;
    }

    private void Scene010Init(){
        if(!this.camera0)
        {
            this.camera0 = Utils.Instantiate(Resources.Load ("Prefabs/Utils/cutSceneCamera")).camera;
            this.camera0.transform.parent = GameObject.Find("eagleIsland").transform;
        }

        Debug.Log("Scene010_Init");
        GameManager.SetCutSceneInGameState();
        Utils.SetActiveCamera(this.camera0);
        this.camera0.animation.Play("scene010_eaglePano");
        DayManager.Get().normalizedTime = 0.4f;
    }

    public void Scene010End(){
        Utils.SetActiveCamera(this.mainCamera);
        MasterManager.GetDialogPlayer().Play("renoEagleIslandStart");
    }
}
