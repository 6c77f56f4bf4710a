// Stand-in for the Asset Store script MeleeWeaponTrail (see README): the weapon trail the game turns on while a blow lands; nothing is drawn.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
	public bool Emit;
}
