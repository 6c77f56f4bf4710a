/*
 * Base for pausable behaviours: CheckPause calls Pause or Unpause only when the flag changes, and
 * returns the current flag.
 */
using UnityEngine;

public abstract class PausableMonoBehaviour : MonoBehaviour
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

	protected abstract void Pause();

	protected abstract void Unpause();
}
