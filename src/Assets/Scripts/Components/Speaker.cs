/*
 * Shows a queue of timed, coloured sentences in a bubble near the object, facing the camera and
 * growing with distance. AddSentence appends and ReplaceSentence clears the queue first. Start
 * builds a holder object with the bubble and a text mesh; Update displays the front sentence,
 * counts its time down and removes it when spent, and shrinks the holder to nothing once the queue
 * is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class Speaker : MonoBehaviour {

	public GUISkin skin;
	public Vector3 localOffset;

	private class Sentence {
		/// <summary>
		/// Default duration per character: "Hello" stays 1.5 seconds.
		/// </summary>
		public static float timePerLetter = 0.3f;
		
		public string words;
		public float time;
		public Color color;
		
		public Sentence(string w) {
			words = w;
			time = timePerLetter * w.Length;
			color = Color.white;
		}
		
		public Sentence(string w, Color c) {
			words = w;
			time = timePerLetter * w.Length;
			color = c;
		}
		
		public Sentence(string w, Color c, float t) {
			words = w;
			time = t;
			color = c;
		}
	}

	/// <summary>
	/// Only the front sentence is shown; the rest wait in order.
	/// </summary>
	List<Sentence> sentences = new List<Sentence>();

	// VFX
	public GameObject bubble;
	GameObject text;

	GameObject global;
	TextMesh textMesh;

	public bool limitSize = true;
	/// <summary>
	/// Upper bound on the distance scale, applied only when limitSize is set.
	/// </summary>
	public float maxSize = 1f;

	public void AddSentence(string s, Color c, float t) {
		sentences.Add(new Sentence(s, c, t));
	}

	public void AddSentence(string s, Color c) {
		sentences.Add(new Sentence(s, c));
	}

	public void AddSentence(string s) {
		sentences.Add(new Sentence(s));
	}

	public void ReplaceSentence(string s) {
		sentences.Clear();
		sentences.Add(new Sentence(s));
	}

	public void ReplaceSentence(string s, Color c) {
		sentences.Clear();
		sentences.Add(new Sentence(s, c));
	}

	// Use this for initialization
	void Start () {
		global = new GameObject("globalText");
		global.transform.parent = transform;
		// Starts at zero scale so nothing shows until a sentence is queued.
		global.transform.localScale = Vector3.zero;
		global.transform.localPosition = localOffset;

		// The inspector prefab is replaced by its instance, which Update then resizes.
		bubble = Utils.Instantiate(bubble);
		bubble.transform.parent = global.transform;
		bubble.transform.localScale = new Vector3(2f, 1f, 1f);
		bubble.transform.localPosition = Vector3.zero;

		text = Utils.Instantiate("Prefabs/Utils/dialogText");
		text.transform.parent = global.transform;
		text.transform.localPosition = new Vector3(0f, 0.65f, 0.05f);
		text.transform.localScale = new Vector3(0.04f, 0.04f, 0.04f);
		
		textMesh = text.GetComponentInChildren<TextMesh>();
	}
	
	// Update is called once per frame
	void Update () {
		global.transform.localPosition = localOffset;

		float scaleParam = 1f;
		GameObject camera = Utils.GetActiveCamera();
		if (camera != null) {
			// Targets the camera at the holder's own height so the bubble turns only around the
			// vertical axis.
			global.transform.LookAt(new Vector3(camera.transform.position.x, global.transform.position.y, camera.transform.position.z));
			
			float distToCamera = Vector3.Distance(camera.transform.position, global.transform.position);
			// At 6 units the scale is 1.5, clamped to 1 with the default maxSize.
			scaleParam = distToCamera / 4f;
			if (limitSize) {
				scaleParam = Mathf.Clamp(scaleParam, 0f, maxSize);
			}
		}

		if (sentences.Count > 0) {
			global.transform.localScale = Vector3.Lerp(global.transform.localScale, Vector3.one * scaleParam, 10f * Time.deltaTime);

			Sentence sentence = sentences[0];

			Color32 color = sentence.color;
			// Builds an RGBA hex code for the rich-text colour tag; opaque white gives ffffffff.
			string colorParam = color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2") + color.a.ToString("x2");
			textMesh.text = "<color=\"#" + colorParam + "\">" + sentence.words + "</color>";
			// Bubble width follows text length: 8 characters give a width of 2.
			bubble.transform.localScale = new Vector3(0.25f * sentence.words.Length, 1f, 1f);

			sentence.time -= Time.deltaTime;

			// The next sentence appears on the following frame.
			if (sentence.time < 0f) {
				sentences.RemoveAt(0);
			}
		} else {
			global.transform.localScale = Vector3.Lerp(global.transform.localScale, Vector3.zero, 10f * Time.deltaTime);
		}
	}
}
