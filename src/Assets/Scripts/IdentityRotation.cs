/*
 * Resets the object's world rotation to identity after every frame's updates.
 */
using UnityEngine;

public class IdentityRotation : MonoBehaviour
{
	public void ForceUpdate()
	{
		transform.rotation = Quaternion.identity;
	}

	void LateUpdate()
	{
		ForceUpdate();
	}
}
