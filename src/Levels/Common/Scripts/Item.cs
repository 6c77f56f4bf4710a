/// <summary>
/// Serializable bundle of one item's settings and its prefab name.
/// </summary>
[System.Serializable]
public struct Item
{
	public bool enabled;
	public float range;
	public float power;
	public float charge;
	public int ammo;
	public float v0;
	public string prefab;
}
