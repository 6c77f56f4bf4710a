/*
 * Drives the dungeon door opening cut-scene in separate steps. Init only switches the game to
 * cut-scene state. Further steps replace the instructor with smoke, move a cut-scene camera to a
 * fixed frame in the guild and open the door. End restores the main camera and normal play state.
 */
using UnityEngine;

public class Scene015_DungeonBoOpening : MonoBehaviour 
{
    private Camera camera0;
    private Camera mainCamera;
    private GameObject master;

	void Start () 
    {
        this.mainCamera = Camera.main;
	}

    private void Scene015Init(){
        Debug.Log("Scene015_Init");
        GameManager.SetCutSceneInGameState();
    }

    private void Scene015JoshSmoke() {
        this.master = GameObject.FindGameObjectWithTag("Instructor");

        // Five smoke effects are stacked 0.36 apart, from the instructor's position up to 1.44
        // above it.
        for(int i=0;i<5;i++)
            Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/zenSmoke"),this.master.transform.position+0.36f*i*Vector3.up,Quaternion.identity);
        
        Destroy(this.master);

        GameObject.FindGameObjectWithTag("Player").GetComponent<MainCharacterControl>().ReInitAction();
    }

    private void Scene015MoveCam() {
        if(!this.camera0)
        {
            this.camera0 = Utils.Instantiate(Resources.Load("Prefabs/Utils/cutSceneCamera")).camera;
            this.camera0.transform.parent = GameObject.Find("/thiefGuild").transform;
        }
        Utils.SetActiveCamera(this.camera0);
        Utils.MoveCameraAtFrame(this.camera0,"/thiefGuild/camera_dungeonBo");
    }

    private void Scene015OpenDungeonBoDoor() {
        GameObject door = GameObject.Find("door_dungeonBo");
        door.GetComponent<Door>().Switch();
    }

    public void Scene015End(){
        Utils.SetActiveCamera(this.mainCamera);
        GameManager.SetPlayInGameState();
    }

}
