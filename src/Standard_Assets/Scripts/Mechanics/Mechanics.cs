/*
 * Base for switch-driven objects; Switch is empty unless overridden.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mechanics : MonoBehaviour
{
	public List<GameObject> switches = new List<GameObject>();

	public virtual void Switch()
	{
	}
}
