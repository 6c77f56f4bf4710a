/// <summary>
/// Saved menu position: the open page and the selected index per list, starting at Main and zero.
/// </summary>
[System.Serializable]
public class MenuSaveData
{
	public enum Menu { Main, Map, Messages, Inventory, Animals, Flowers, Paintings }

	public Menu linkCurrentMenu = Menu.Main;
	public int linkCurrentMission = 0;
	public int linkCurrentInventory = 0;
	public int linkCurrentAnimal = 0;
	public int linkCurrentFlower = 0;
	public int linkCurrentPainting = 0;
}
