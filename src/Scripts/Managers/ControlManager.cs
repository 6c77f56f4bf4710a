/*
 * Finds the object tagged ControlManager, creating it from a prefab if absent. It passes axis
 * queries straight to Input, using smoothed GetAxis or unsmoothed GetAxisRaw.
 */
using UnityEngine;

public class ControlManager : MonoBehaviour
{
	public static ControlManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("ControlManager");
		if (go == null) {
			go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/controlManager"));
		}
		return go.GetComponent<ControlManager>();
	}

	public float GetVertical()
	{
		return Input.GetAxis("Vertical");
	}

	public float GetHorizontal()
	{
		return Input.GetAxis("Horizontal");
	}

	public float GetVerticalRaw()
	{
		return Input.GetAxisRaw("Vertical");
	}

	public float GetHorizontalRaw()
	{
		return Input.GetAxisRaw("Horizontal");
	}
}
