/*
 * Data record for one cell element; it starts disabled, with type 0 and no asset model.
 */
using UnityEngine;

public class AtomicInfo
{
  public bool enable;
  public int geometricType;
  public string assetModel;

  public AtomicInfo()
  {
    enable = false;
    geometricType = 0;
    assetModel = string.Empty;

  }
}
