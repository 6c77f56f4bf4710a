/*
 * Runs a conversation from a shared dialog table. Play selects a key, switches the game into
 * dialog state and shows the line. Update and OnGUI let the player pick an answer, and Choose
 * either advances or calls Finish. Finish restores the main camera and play state, runs the
 * answer's actions, calls the callback, and then starts the next queued key. The Dialog is loaded
 * once, lazily, and every step reads its current key.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogPlayer : MonoBehaviour
{
	public delegate void DialogCallback(Dialog dialog);

	private Dialog dialog;
	private DialogCallback callback;
	private bool playing;
	private int selected;
	/// <summary>
	/// Makes one push of the stick move the selection by exactly one; the stick must return near
	/// zero before the next move.
	/// </summary>
	private bool verticalReleased = true;
	/// <summary>
	/// Frame on which Play started; input on that frame is ignored, so the press that opened the
	/// dialog does not also pick an answer.
	/// </summary>
	private int startFrame = -1;
	private GameObject mainCamera;
	private bool cameraMoved;
	/// <summary>
	/// Keys waiting to play after the current dialog, kept in request order and without duplicates.
	/// </summary>
	private List<string> queue = new List<string>();

	public void SetCallback(DialogCallback c)
	{
		callback = c;
	}

	public bool IsPlaying()
	{
		return playing;
	}

	Dialog GetDialog()
	{
		if (dialog == null) {
			dialog = new Dialog();
			dialog.LoadFromString(((TextAsset)Resources.Load("Texts/dialogs")).text.Replace("\r", string.Empty));
		}
		return dialog;
	}

	public void Play(string key)
	{
		Play(key, false);
	}

	public void Play(string key, bool queueIfBusy)
	{
		if (playing) {
			// While busy, a key is queued only when queueIfBusy is set, it is not the one playing
			// and it is not already waiting; otherwise the request is dropped.
			if (queueIfBusy && key != dialog.GetCurrentKey() && !queue.Contains(key)) {
				queue.Add(key);
			}
			return;
		}
		Dialog d = GetDialog();
		if (key != null) {
			d.SetCurrentKey(key);
		}
		// If SetCurrentKey leaves a different key current, the key is treated as missing.
		if (key == null || d.GetCurrentKey() != key) {
			Debug.LogError("No dialog " + key);
			return;
		}
		Debug.Log("Play dialog " + key);
		playing = true;
		startFrame = Time.frameCount;
		GameManager.SetDialogInGameState();
		ShowLine();
	}

	void ShowLine()
	{
		selected = 0;
		SaveData.dialogs[dialog.GetCurrentKey()] = "Said";
		string frame = dialog.GetCameraKey().Trim();
		// Only the first camera move records the main camera, so after several moved lines Finish
		// still returns to the original camera.
		if (frame != string.Empty && GameObject.Find(frame)) {
			if (!cameraMoved) {
				mainCamera = Utils.GetMainCamera();
			}
			cameraMoved = true;
			Utils.SetCutsceneCameraAtFrame(frame);
		}
	}

	List<int> GetShownAnswers()
	{
		List<int> shown = new List<int>();
		foreach (int i in dialog.GetActivatedAnswerIndices()) {
			// Answers with blank text are hidden, but GetChosenAnswer can still pick one when
			// nothing is shown.
			if (dialog.GetAnswerKey(i).Trim() != string.Empty) {
				shown.Add(i);
			}
		}
		return shown;
	}

	void Choose(int answer)
	{
		string key = dialog.GetCurrentKey();
		string action = dialog.GetAnswerAction(answer);
		string next = dialog.GetAnswerNext(answer);
		// The dialog ends when the answer is marked last, leads nowhere or leads back to the
		// current key.
		if (dialog.IsLastDialog(answer) || next == string.Empty || next == key) {
			Finish(action);
			return;
		}
		dialog.Next(answer);
		// This catches a Next call that leaves the key unchanged.
		if (dialog.GetCurrentKey() == key) {
			Finish(action);
			return;
		}
		// The actions of an answer that continues run before the next line is shown.
		RunActions(action);
		ShowLine();
	}

	void Finish(string action)
	{
		playing = false;
		if (cameraMoved) {
			cameraMoved = false;
			if (mainCamera) {
				Utils.SetActiveCamera(mainCamera.camera);
			}
		}
		GameManager.SetPlayInGameState();
		// Actions and the callback run after playing is cleared, so they can start another dialog;
		// the queue is used only if none did.
		RunActions(action);
		if (callback != null) {
			Object target = callback.Target as Object;
			// A callback whose target Unity object has been destroyed is dropped instead of
			// called.
			if (callback.Target is Object && !target) {
				callback = null;
			} else {
				callback(dialog);
			}
		}
		if (!playing && queue.Count > 0) {
			string k = queue[0];
			queue.RemoveAt(0);
			Play(k);
		}
	}

	void RunActions(string action)
	{
		if (action == null) {
			return;
		}
		// Actions are space-separated words. For example, "Money 50 Story gate" adds 50 money and
		// then marks story key gate as Done. Unknown words are skipped, and a keyword without its
		// argument is ignored.
		string[] words = action.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < words.Length; i++) {
			if (words[i] == "Money" && i + 1 < words.Length) {
				int money;
				if (int.TryParse(words[i + 1], out money)) {
					SaveData.hero.money += money;
					NotificationManager.Get().AddNotif(MasterManager.Get().globalLocalization.GetLine("money") + " " + (money > 0 ? "+" : "") + money);
				}
				// The next word is consumed even when it is not a number.
				i++;
			} else if (words[i] == "Story" && i + 1 < words.Length) {
				SaveData.story[words[i + 1]] = "Done";
				i++;
			} else if (words[i] == "LoadLevel" && i + 1 < words.Length) {
				StoryManager.Get().LoadLevel(words[i + 1]);
				i++;
			} else if (words[i] == "Cutscene" && i + 1 < words.Length) {
				StoryManager.Get().LaunchCutscene(words[i + 1]);
				i++;
			} else if (words[i] == "LoadLevelFrom" && i + 2 < words.Length) {
				StoryManager.Get().LoadLevel(words[i + 1], words[i + 2]);
				i += 2;
			}
		}
	}

	void Update()
	{
		// Input is ignored on the start frame and while the menu is open.
		if (!playing || Time.frameCount == startFrame || GameManager.GetGameState() == GameManager.GameState.Menu) {
			return;
		}
		List<int> shown = GetShownAnswers();
		float v = Input.GetAxisRaw("Vertical");
		if (Mathf.Abs(v) > 0.5f) {
			if (verticalReleased && shown.Count > 1) {
				// Up (v > 0) moves up the list and wraps around: with 3 answers and selected 0, up
				// gives (0 - 1 + 3) % 3 = 2.
				selected = (selected + (v > 0f ? -1 : 1) + shown.Count) % shown.Count;
			}
			verticalReleased = false;
		} else {
			verticalReleased = true;
		}
		if (Input.GetButtonDown("Fire1")) {
			Choose(GetChosenAnswer(shown));
		}
	}

	int GetChosenAnswer(List<int> shown)
	{
		// Clamping keeps a stale selection inside the current list.
		if (shown.Count > 0) {
			return shown[Mathf.Clamp(selected, 0, shown.Count - 1)];
		}
		List<int> activated = dialog.GetActivatedAnswerIndices();
		// With no visible answer, Fire1 takes the first activated answer, or index 0 when none is
		// activated.
		return activated.Count > 0 ? activated[0] : 0;
	}

	void OnGUI()
	{
		if (!playing) {
			return;
		}
		int w = Screen.width;
		int h = Screen.height;
		if (MasterManager.Get().skin) {
			GUI.skin = MasterManager.Get().skin;
		}
		GUI.depth = 5;
		GUI.skin.label.fontSize = (int)(32f * MasterManager.fontFactor * h);
		GUI.skin.button.fontSize = GUI.skin.label.fontSize;
		Localization loc = MasterManager.Get().globalLocalization;
		// The dialog box starts 32% of the screen height above the bottom stripe.
		float top = h - StripesManager.stripeLengthFactor * h - 0.32f * h;
		GUI.Label(new Rect(0.1f * w, top, 0.8f * w, 0.05f * h), loc.GetLine(dialog.GetCharacter()));
		GUI.Label(new Rect(0.1f * w, top + 0.05f * h, 0.8f * w, 0.12f * h), loc.GetLine(dialog.GetLineKey()));
		List<int> shown = GetShownAnswers();
		for (int i = 0; i < shown.Count; i++) {
			Rect r = new Rect(0.15f * w, top + 0.17f * h + i * 0.055f * h, 0.7f * w, 0.05f * h);
			// A click on the start frame is ignored, as in Update, and the return stops the loop
			// because Choose may have ended the dialog or changed its answers.
			if (Utils.PadButton(r, loc.GetLine(dialog.GetAnswerKey(shown[i])), i, selected) && playing && Time.frameCount != startFrame) {
				selected = i;
				Choose(shown[i]);
				return;
			}
		}
	}
}
