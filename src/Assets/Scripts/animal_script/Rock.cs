/*
 * Removes itself once it falls below yRef, and on touching the player deals one damage with a
 * horizontal push away.
 */
using UnityEngine;

public class Rock : MonoBehaviour
{
	public float yRef;

	void Update()
	{
		if (transform.position.y < yRef && rigidbody.velocity.y <= 0f) {
			Destroy(gameObject);
		}
	}

	void OnCollisionEnter(Collision c)
	{
		GameObject player = Utils.GetPlayer(c.gameObject);
		if (player) {
			Vector3 dir = player.transform.position - transform.position;
			// Flattening keeps the knockback horizontal.
			dir = new Vector3(dir.x, 0f, dir.z).normalized;
			player.GetComponent<MainCharacterControl>().Damage(1f, dir * 5f, Time.renderedFrameCount, "lavaStone");
		}
	}
}
