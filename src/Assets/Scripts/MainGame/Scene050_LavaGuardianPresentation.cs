/*
 * Plays the lava guardian introduction cutscene. Scene050Init places the player, switches to a
 * cutscene camera parented under "mines" and starts its travelling animation.
 * Scene050BossAppearance runs a timed coroutine that spawns three lava waves, raises the guardian,
 * starts the boss music and finally hides the guardian. Scene050End restores the camera captured
 * in init and the play state, and sets the ended flag so the coroutine does not act on the
 * guardian afterwards. If the guardian is not hidden by then, the end step hides it itself on a
 * delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Scene050_LavaGuardianPresentation : MonoBehaviour
{
	/// <summary>
	/// Set only by Scene050End and never cleared; BossAppearance checks it before each guardian
	/// call so a still-running coroutine cannot override what the end step did.
	/// </summary>
	private bool ended;

	private Camera mainCamera;
	private Camera camera0;
	private GameObject player;

	private void Scene050Init()
	{
		player = GameObject.FindGameObjectWithTag("Player");
		player.GetComponent<MainCharacterControl>().SetPosition("frame_playerBoss");
		
		mainCamera = Camera.main;

		Debug.Log("Scene050_Init");
		
		// The camera is created only when none is held yet, so running init again reuses the same
		// camera.
		if (!camera0)
		{
			camera0 = Utils.Instantiate(Resources.Load("Prefabs/Utils/cutSceneCamera")).camera;
			camera0.transform.parent = GameObject.Find("mines").transform;
		}
	
		GameManager.SetCutSceneInGameState();
		
		Utils.SetActiveCamera(camera0);
		
		camera0.animation.Play("scene050_lavaGuardianTravelling");
	}

	private void Scene050BossAppearance()
	{
		StartCoroutine(BossAppearance());
	}

	private IEnumerator BossAppearance()
	{
		LavaGuardian g = GameObject.Find("minesGenerated/lavaGuardian").GetComponent<LavaGuardian>();
		Vector3 pos = GameObject.Find("mines/frame_wave1").transform.position;
		GameObject go = Utils.Instantiate("Prefabs/Items/lavaWave", pos, Quaternion.identity);
		LavaWave wave = go.GetComponent<LavaWave>();
        wave.damage = false;
		wave.maxHeight = 0.5f;
		wave.maxScale = 10f;
		Utils.Instantiate("Prefabs/Effects/Particles/Lava/lavaSplashDroplets", pos, Quaternion.identity);
		// Timeline from the coroutine's start: waves at 0, 2.5 and 4.5 s, the guardian trigger at
		// 6.5 s, music at 18.5 s and the hide at 28 s.
		yield return new WaitForSeconds(2.5f);
		
		pos = GameObject.Find("mines/frame_wave2").transform.position;
		go = Utils.Instantiate("Prefabs/Items/lavaWave", pos, Quaternion.identity);
		wave = go.GetComponent<LavaWave>();
        wave.damage = false;
		wave.maxHeight = 0.5f;
		wave.maxScale = 10f;
		Utils.Instantiate("Prefabs/Effects/Particles/Lava/lavaSplashDroplets", pos, Quaternion.identity);
		yield return new WaitForSeconds(2f);

		pos = GameObject.Find("mines/frame_wave3").transform.position;
		go = Utils.Instantiate("Prefabs/Items/lavaWave", pos, Quaternion.identity);
		wave = go.GetComponent<LavaWave>();
        wave.damage = false;
		wave.maxHeight = 0.5f;
		wave.maxScale = 10f;
		Utils.Instantiate("Prefabs/Effects/Particles/Lava/lavaSplashDroplets", pos, Quaternion.identity);
		yield return new WaitForSeconds(2f);
		
		if (!ended) g.GetAnimator().SetTrigger("RiseAndWatch");
		
		
		yield return new WaitForSeconds(12f);
		
		// Unlike the guardian calls, this step is not guarded by ended.
		MusicManager.Get().AddMusic("bossTheme",2);
		

		yield return new WaitForSeconds(9.5f);
		if (!ended) g.SetHideState();
	}

	private IEnumerator DelayedHideState(float f)
	{
		yield return new WaitForSeconds(f);
		// The guardian is looked up again after the wait instead of being passed in.
		LavaGuardian g = GameObject.Find("minesGenerated/lavaGuardian").GetComponent<LavaGuardian>();
		g.SetHideState();
	}

	public void Scene050End()
	{
		ended = true;
		Utils.SetActiveCamera(mainCamera);
		
		GameManager.SetPlayInGameState();
		MasterManager.playerControl.enableInput = true;

		LavaGuardian g = GameObject.Find("minesGenerated/lavaGuardian").GetComponent<LavaGuardian>();
		// Only a guardian not yet in Hide is forced into its wait-under animation, given the music
		// and hidden after the same 9.5 s as the coroutine's last wait.
		if (g.GetState() != LavaGuardian.State.Hide)
		{
			Debug.Log("Eeeeeeend");
			g.GetAnimator().Play("lavaGuardian_006_waitUnder");
			MusicManager.Get().AddMusic("bossTheme",2);
			StartCoroutine(DelayedHideState(9.5f));
		}
	}
}
