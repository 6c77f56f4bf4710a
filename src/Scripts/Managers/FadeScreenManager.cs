/*
 * Drives a screen fade. Each Update moves factor toward goal at speed per second, and OnGUI draws
 * a black overlay with alpha 1 - factor above other GUI. When factor is 1 the screen is fully
 * visible and nothing is drawn.
 */
using UnityEngine;

public class FadeScreenManager : MonoBehaviour
{
	public float fadeLength = 1f;
	public Texture2D fadeTexture = null;

	private float factor = 1f;
	private float goal = 1f;
	private float speed = 1f;

	public static FadeScreenManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("FadeScreenManager");
		if (go == null) {
			go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/fadeScreenManager"));
		}
		return go.GetComponent<FadeScreenManager>();
	}

	public float GetFactor()
	{
		return factor;
	}

	public void FadeOut()
	{
		FadeOut(fadeLength);
	}

	public void FadeOut(float length)
	{
		goal = 0f;
		// Length is floored at 0.0001 s so speed stays finite; for example, 0.5 s gives 2 units
		// per second, a full fade in half a second.
		speed = 1f / Mathf.Max(length, 0.0001f);
	}

	public void FadeIn()
	{
		goal = 1f;
		speed = 1f / Mathf.Max(fadeLength, 0.0001f);
	}

	void Update()
	{
		if (factor < goal)
			factor = Mathf.Min(factor + speed * Time.deltaTime, goal);
		else if (factor > goal)
			factor = Mathf.Max(factor - speed * Time.deltaTime, goal);
	}

	void OnGUI()
	{
		if (factor >= 1f)
			return;
		GUI.depth = -100;
		Color previous = GUI.color;
		GUI.color = new Color(0f, 0f, 0f, 1f - factor);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeTexture);
		GUI.color = previous;
	}
}
