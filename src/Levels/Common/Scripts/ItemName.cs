/// <summary>
/// Bow, Sling and Conch share values with Arrow, Stones and ConchShell.
/// </summary>
public enum ItemName
{
	None = 0,
	Bo = 1,
	Arrow = 2,
	Bow = Arrow,
	Stones = 3,
	Sling = Stones,
	Grapple = 4,
	Bomb = 5,
	RegenFruit = 6,
	Flute = 7,
	MagneticArrow = 8,
	Apple = 9,
	ConchShell = 10,
	Conch = ConchShell
}
