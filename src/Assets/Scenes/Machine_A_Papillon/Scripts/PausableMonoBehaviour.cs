using UnityEngine;

public class PausableMonoBehaviour : MonoBehaviour
{
	protected Vector3 beforePauseVelocity;
	private bool paused;

	protected bool CheckPause(bool pause)
	{
		if (pause != paused) {
			paused = pause;
			if (paused) {
				Pause();
			} else {
				Unpause();
			}
		}
		return paused;
	}

	protected virtual void Pause()
	{
		if (rigidbody) {
			beforePauseVelocity = rigidbody.velocity;
			rigidbody.isKinematic = true;
		}
	}

	protected virtual void Unpause()
	{
		if (rigidbody) {
			rigidbody.isKinematic = false;
			rigidbody.velocity = beforePauseVelocity;
		}
	}
}
