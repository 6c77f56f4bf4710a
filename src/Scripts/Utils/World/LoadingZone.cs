/*
 * Loads levelName once the player comes within radius on the horizontal plane. This happens only
 * during normal play, and not when that level is already loaded.
 */
using UnityEngine;

public class LoadingZone : MonoBehaviour
{
	public string levelName;
	public float radius = 30f;

	private bool loading;

	public static bool IsInActivationZone(Vector3 pos, GameObject zone)
	{
		LoadingZone z = zone.GetComponent<LoadingZone>();
		if (z == null) {
			return false;
		}
		Vector3 d = pos - zone.transform.position;
		d.y = 0f;
		return d.magnitude < z.radius;
	}

	void Update()
	{
		if (loading || levelName == Application.loadedLevelName) {
			return;
		}
		if (GameManager.GetGameState() != GameManager.GameState.Game
			|| GameManager.GetInGameState() != GameManager.InGameState.Play) {
			return;
		}
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player && IsInActivationZone(player.transform.position, gameObject)) {
			// The flag stops the load from being requested again on later frames.
			loading = true;
			StoryManager.Get().LoadLevel(levelName);
		}
	}
}
