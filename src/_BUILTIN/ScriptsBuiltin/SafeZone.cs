/*
 * Starts the Utils.BackUp coroutine whenever the player enters this trigger, and keeps looking up
 * the player while the reference is missing.
 */
using UnityEngine;

public class SafeZone : MonoBehaviour
{
  GameObject player;

  void Start()
  {
    player = GameObject.FindGameObjectWithTag("Player");
  }

  void Update()
  {
    if (!player)
      player = GameObject.FindGameObjectWithTag("Player");
  }

  void OnTriggerEnter(Collider other)
  {
    if (Utils.GetPlayer(other.gameObject) != null)
    {
      StartCoroutine(Utils.BackUp());
    }
  }
}
