/*
 * Grid cell data with an id, one floor and six wall slots.
 */
using UnityEngine;

public class Cell
{
  public int id;
  public AtomicInfo floor;
	public AtomicInfo[] walls;

  public Cell()
  {
    id = 0;
    floor = new AtomicInfo();
	// Every wall slot is filled with a new AtomicInfo, so none of them is null.
	walls = new AtomicInfo[6];
	for (int i = 0; i < 6; i++){
		walls[i] = new AtomicInfo();		
	}
  }
}
