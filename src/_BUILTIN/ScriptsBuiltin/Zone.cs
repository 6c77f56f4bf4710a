/*
 * Component that carries a single needsMap flag and has no behavior of its own.
 */
using UnityEngine;

public class Zone : MonoBehaviour
{
  public bool   needsMap;
}
