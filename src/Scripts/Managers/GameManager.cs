/*
 * Holds the global game state and the in-game sub-state on one tagged manager, created from a
 * prefab when absent, behind static getters and setters. Changing either state resets playTime, so
 * timeSincePlay gives seconds since the last change. Update also eases the time scale toward the
 * goal set by SetTimeScaleGoal.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Several names share one value, so Game, Play and Running compare equal.
	/// </summary>
	public enum GameState { Loading = 0, Menu = 1, Running = 2, Game = Running, Play = Running, Scene = Running, GAMEPLAY = Running }
	public enum InGameState { Play = 0, Game = Play, Normal = Play, None = Play, IN_GAME = Play, Cutscene = 1, Dialog = 2, LinkMenu = 3, WeaponMenu = 4 }

	private GameState gameState = GameState.Loading;
	private InGameState inGameState = InGameState.Play;
	private float playTime = 0f;
	private float timeScaleGoal = 1f;
	private bool easingTimeScale = false;

	public static GameManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("GameManager");
		if (go == null) {
			go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/gameManager"));
		}
		return go.GetComponent<GameManager>();
	}

	public static float timeSincePlay
	{
		get { return Get().playTime; }
	}

	public static GameState GetGameState()
	{
		return Get().gameState;
	}

	public static InGameState GetInGameState()
	{
		return Get().inGameState;
	}

	private static void SetGameState(GameState s)
	{
		GameManager g = Get();
		// Setting the same state again keeps the timer running.
		if (g.gameState != s)
			g.playTime = 0f;
		g.gameState = s;
	}

	public static void SetLoadingGameState()
	{
		SetGameState(GameState.Loading);
	}

	public static void SetMenuGameState()
	{
		SetGameState(GameState.Menu);
	}

	public static void SetGameGameState()
	{
		SetGameState(GameState.Running);
	}

	private static void SetInGameState(InGameState s)
	{
		GameManager g = Get();
		if (g.inGameState != s)
			g.playTime = 0f;
		g.inGameState = s;
	}

	public static void SetPlayInGameState()
	{
		SetInGameState(InGameState.Play);
	}

	public static void SetCutSceneInGameState()
	{
		SetInGameState(InGameState.Cutscene);
	}

	public static void SetDialogInGameState()
	{
		SetInGameState(InGameState.Dialog);
	}

	public static void SetLinkMenuInGameState()
	{
		SetInGameState(InGameState.LinkMenu);
	}

	public static void SetWeaponMenuInGameState()
	{
		SetInGameState(InGameState.WeaponMenu);
	}

	public void SetTimeScaleGoal(float goal)
	{
		timeScaleGoal = goal;
		easingTimeScale = true;
	}

	void Update()
	{
		playTime += Time.deltaTime;
		if (easingTimeScale) {
			// Each frame covers 5% of the remaining gap and snaps once within 0.01; easing from 1
			// toward 0 gives 1, 0.95, 0.9025 and so on.
			float t = Mathf.Lerp(Time.timeScale, timeScaleGoal, 0.05f);
			if (Mathf.Abs(t - timeScaleGoal) < 0.01f) {
				t = timeScaleGoal;
				easingTimeScale = false;
			}
			Utils.TimeScale(t);
		}
	}
}
