/*
 * A switch turns on once, only while every EnergySource listing it is on, and records this in
 * story data. It then toggles each Mechanics that lists it. On load, a recorded switch toggles
 * them again if powered. UpdateCheckEnergy toggles them whenever power changes.
 */
using UnityEngine;

public class Switch : MonoBehaviour
{
	public enum SwitchType
	{
		Manual,
		Auto
	}

	public SwitchType type;
	public string key = "";

	bool activated;
	bool powered;

	public bool IsSwitchable()
	{
		return !activated;
	}

	public bool CheckEnergySource()
	{
		foreach (EnergySource es in FindObjectsOfType(typeof(EnergySource))) {
			// A switch that no source lists counts as powered.
			if (es.switches.Contains(gameObject) && !es.isOn) {
				return false;
			}
		}
		return true;
	}

	public void ActiveSwitch()
	{
		if (activated || !CheckEnergySource()) {
			return;
		}
		activated = true;
		SaveData.story[Utils.GetFullName(gameObject)] = "On";
		SwitchMechanics();
	}

	public void UpdateCheckEnergy()
	{
		bool p = CheckEnergySource();
		if (p != powered) {
			powered = p;
			if (activated) {
				SwitchMechanics();
			}
		}
	}

	void SwitchMechanics()
	{
		Debug.Log(Utils.GetFullName(gameObject) + " switches its mechanics");
		foreach (Mechanics m in FindObjectsOfType(typeof(Mechanics))) {
			if (m.switches.Contains(gameObject)) {
				m.Switch();
			}
		}
	}

	void Start()
	{
		powered = CheckEnergySource();
		if (SaveData.story.ContainsKey(Utils.GetFullName(gameObject))) {
			activated = true;
			if (powered) {
				SwitchMechanics();
			}
		}
	}
}
