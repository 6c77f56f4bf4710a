/// <summary>
/// Mission identifiers with explicit values from zero to four.
/// </summary>
public enum MissionName
{
	theEgg = 0,
	thePirateWarehouse = 1,
	catsEyes = 2,
	theCaptainsHat = 3,
	thePlan = 4
}
