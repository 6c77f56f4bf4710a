/*
 * Draws black letterbox bars at the top and bottom of the screen. They slide in while a fade runs,
 * outside normal gameplay, during cutscenes, dialogs or the link menu, or while player input is
 * disabled, and slide out otherwise.
 */
using UnityEngine;

public class StripesManager : MonoBehaviour
{
	[HideInInspector]
	public static float stripeLengthFactor = 0.08f;
	
	float blackStripesFactor = 0.0f;
	public Texture blackTex;


	// Use this for initialization
	void Start ()
	{
		lastTime = Time.realtimeSinceStartup;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	float lastTime;
	void OnGUI ()
	{ 
		
		int width = Screen.width;
		int height = Screen.height;
		
		float currentTime = Time.realtimeSinceStartup;
		float deltaTime = currentTime - lastTime;
		// Timing uses realtimeSinceStartup, so the bars keep animating when Time.timeScale is
		// zero.
		lastTime = Time.realtimeSinceStartup;
		
		
		float desiredFactor = 0.0f;
		if (FadeScreenManager.Get ().GetFactor () < 1.0f ||
			GameManager.GetGameState () != GameManager.GameState.Game)
			desiredFactor = 1.0f;
		else if (GameManager.GetInGameState () == GameManager.InGameState.Cutscene
				|| GameManager.GetInGameState () == GameManager.InGameState.Dialog
				|| GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
						desiredFactor = 1.0f;
		
		// disable ?
		if (MasterManager.playerControl != null && !MasterManager.playerControl.enableInput)
			desiredFactor = 1.0f;
		
		// Mathf.Lerp clamps t to 1, so the bars ease in exponentially; at 60 calls per second t is
		// about 0.13.
		blackStripesFactor = Mathf.Lerp (blackStripesFactor, desiredFactor, deltaTime * 8.0f);
		
		// Full bar height; with the 0.08 factor, a 1080-pixel screen gets 86.4-pixel bars.
		float h = StripesManager.stripeLengthFactor * height;
		
		GUI.depth = 20;
		GUI.DrawTexture (new Rect (0, 0, width, h * blackStripesFactor), blackTex);
		GUI.DrawTexture (new Rect (0, height - h * blackStripesFactor, width, h * blackStripesFactor), blackTex);
	}

}
