/*
 * Plays one cutscene prefab at a time. Play instantiates it and enters cutscene state, and the
 * next Update starts the animation clip named after the key. It finishes when that clip stops or
 * the object is gone. Escaping ends it early by stopping the animation and calling every public
 * parameterless method ending in End on its behaviours.
 */
using UnityEngine;
using System.Reflection;

public class CutSceneManager : MonoBehaviour
{
	private GameObject current;
	private string currentKey;
	private bool starting;
	private bool escapeAsked;
	private int startFrame;

	public static CutSceneManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("CutSceneManager");
		if (go == null) {
			go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/cutSceneManager"));
		}
		return go.GetComponent<CutSceneManager>();
	}

	public bool IsPlaying()
	{
		return currentKey != null;
	}

	public void Play(string key)
	{
		Play(key, false);
	}

	public void Play(string key, bool unskippable)
	{
		Object prefab = Resources.Load("Prefabs/Cutscenes/" + key);
		if (prefab == null) {
			Debug.LogError("No cutscene " + key);
			return;
		}
		// Starting a new cutscene ends the running one first, including its End methods.
		if (IsPlaying()) {
			EndCurrent();
		}
		Debug.Log("Play cutscene " + key);
		current = (GameObject)Instantiate(prefab);
		current.name = key;
		currentKey = key;
		starting = true;
		escapeAsked = false;
		NotificationManager.Get().isCurrentSceneEscapable = !unskippable;
		GameManager.SetCutSceneInGameState();
	}

	public void EscapeCurrentCutscene()
	{
		if (!IsPlaying() || !NotificationManager.Get().isCurrentSceneEscapable) {
			return;
		}
		// An escape before or on the frame the clip starts is remembered and applied by a later
		// Update.
		if (starting || Time.frameCount <= startFrame) {
			escapeAsked = true;
			return;
		}
		Debug.Log("Escape cutscene " + currentKey);
		EndCurrent();
	}

	void EndCurrent()
	{
		GameObject go = current;
		current = null;
		currentKey = null;
		if (go) {
			go.animation.Stop();
			foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) {
				foreach (MethodInfo m in b.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
					if (m.Name.EndsWith("End") && m.GetParameters().Length == 0) {
						m.Invoke(b, null);
					}
				}
			}
		}
		Finished();
	}

	void Finished()
	{
		current = null;
		currentKey = null;
		starting = false;
		escapeAsked = false;
		NotificationManager.Get().isCurrentSceneEscapable = true;
		// Play state is restored only if the game is still in cutscene state, so a dialog or menu
		// opened meanwhile is kept.
		if (GameManager.GetInGameState() == GameManager.InGameState.Cutscene) {
			GameManager.SetPlayInGameState();
		}
	}

	void Update()
	{
		if (!IsPlaying()) {
			return;
		}
		if (!current) {
			Finished();
			return;
		}
		if (starting) {
			starting = false;
			startFrame = Time.frameCount;
			current.animation.Play(currentKey);
			return;
		}
		if (escapeAsked) {
			EndCurrent();
			return;
		}
		if (!current.animation.IsPlaying(currentKey)) {
			Finished();
		}
	}
}
