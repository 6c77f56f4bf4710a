/*
 * Data-only component holding a level name, an id and a directLoad flag.
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
	public string levelName;
	public string id;
	public bool directLoad;
}
