/*
 * Look plays the dialog stored under key.
 */
using UnityEngine;

public class Text : MonoBehaviour
{
	public string key;

	public void Look()
	{
		MasterManager.GetDialogPlayer().Play(key);
	}
}
