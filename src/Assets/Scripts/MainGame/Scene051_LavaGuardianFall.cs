/*
 * Plays the lava guardian fall cutscene. Init places the player, switches to the shared cutscene
 * camera under "mines", plays its animation and removes the boss music.
 * Scene051_CreateNewPlatforms toggles the lava moving platform, and Scene051End restores the main
 * camera captured in init.
 */
using UnityEngine;

public class Scene051_LavaGuardianFall : MonoBehaviour
{
	private Camera mainCamera;
	private Camera camera0;
	private GameObject player;

	private void Scene051Init()
	{
		player = GameObject.FindGameObjectWithTag("Player");
		player.GetComponent<MainCharacterControl>().SetPosition("frame_playerBoss");
		
		mainCamera = Camera.main;

		camera0 = Utils.GetCutsceneCamera().camera;
		camera0.transform.parent = GameObject.Find("mines").transform;
		GameManager.SetCutSceneInGameState();
		Utils.SetActiveCamera(camera0);
		
		camera0.animation.Play("scene051_cameraTravelling");
		
		MusicManager.Get().RemoveMusic("bossTheme");
	}

	private void Scene051_CreateNewPlatforms()
	{
		GameObject.Find("minesColliders/movingPlatform_lava").GetComponent<MovingPlatform>().Switch();
	}

	public void Scene051End()
	{
		Utils.SetActiveCamera(mainCamera);
		
		GameManager.SetPlayInGameState();
		MasterManager.playerControl.enableInput = true;
		
		// The boss music is removed here again, as it was in init.
		MusicManager.Get().RemoveMusic("bossTheme");
	}
}
