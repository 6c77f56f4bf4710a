/// <summary>
/// Enumerates character actions; None is the zero default value.
/// </summary>
public enum Action
{
	None,
	Save,
	Speak,
	Look,
	OpenDoor,
	OpenSwitch,
	ActivateEnergySource,
	OpenChest,
	Swim,
	Turtle,
	LoadLevel
}
