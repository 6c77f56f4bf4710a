/*
 * Shows a picked-up item above the player for duration seconds. SetMesh clones a model, strips its
 * scripts, colliders and rigidbodies, and parents the copy here. Each frame the item rises and
 * spins while its localized name is drawn.
 */
using UnityEngine;

public class TakenItem : MonoBehaviour
{
	public float duration = 2f;
	public float height = 2.5f;

	private GameObject player;
	private GameObject mesh;
	private string itemName;
	private float age;

	public void SetSkinnedMesh(GameObject source, float scale, string nameItem)
	{
		SetMesh(source, scale, nameItem);
	}

	public void SetMesh(GameObject source, float scale, string nameItem)
	{
		itemName = nameItem;
		mesh = (GameObject)Instantiate(source);
		foreach (MonoBehaviour b in mesh.GetComponentsInChildren<MonoBehaviour>()) {
			// Components are removed immediately, so the copy only renders and never runs logic or
			// collides.
			DestroyImmediate(b);
		}
		foreach (Collider c in mesh.GetComponentsInChildren<Collider>()) {
			DestroyImmediate(c);
		}
		foreach (Rigidbody r in mesh.GetComponentsInChildren<Rigidbody>()) {
			DestroyImmediate(r);
		}
		mesh.name = "takenMesh";
		mesh.transform.parent = transform;
		mesh.transform.localPosition = Vector3.zero;
		mesh.transform.localRotation = Quaternion.identity;
		mesh.transform.localScale = Vector3.one * scale;
		Place();
	}

	void Place()
	{
		if (!player) {
			player = GameObject.FindGameObjectWithTag("Player");
		}
		if (player) {
			float t = Mathf.Clamp01(age / duration);
			// Height rises from half to full; with height 2.5, the item sits at 1.25 at pickup and
			// 2.5 at the end.
			transform.position = player.transform.position + Vector3.up * height * (0.5f + 0.5f * t);
		}
		// Spins half a turn per second.
		transform.rotation = Quaternion.Euler(0f, age * 180f, 0f);
	}

	void Update()
	{
		age += Time.deltaTime;
		Place();
		if (age > duration) {
			Destroy(gameObject);
		}
	}

	void OnGUI()
	{
		if (itemName == null || itemName == string.Empty) {
			return;
		}
		int w = Screen.width;
		int h = Screen.height;
		GUI.depth = 12;
		GUI.Label(new Rect(0.3f * w, 0.2f * h, 0.4f * w, 0.06f * h), MasterManager.Get().globalLocalization.GetLine(itemName));
	}
}
