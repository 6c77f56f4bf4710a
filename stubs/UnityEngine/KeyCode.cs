// Stand-in for Unity's KeyCode (see README): the keys the game reads.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape,
		H,
		P,
		F1,
		F2,
		F3,
		F4,
		F5,
		F6,
		F7,
		F9,
		F10
	}
}
