/*
 * Expanding sphere that alerts guards: it grows 25 units per second from zero size, fades as it
 * grows, and is destroyed once it reaches radius.
 */
using UnityEngine;

public class SoundEcho : MonoBehaviour
{
  Material material;


  // Use this for initialization
  void Start()
  {
    this.transform.localScale = Vector3.zero;
    material = this.GetComponentInChildren<MeshRenderer>().material;

  }

  // Update is called once per frame
  void Update()
  {
    this.transform.localScale += Vector3.one * 25.0f * Time.deltaTime;

    // transparency falls from 100 at zero size to 0 at radius; with radius 10 it reaches 50 after
    // 0.2 s.
    material.SetFloat("transparency", 100 - (this.transform.localScale.x / radius) * 100.0f);
    if (this.transform.localScale.x >= radius)
    {
      Destroy(this.gameObject);
    }


  }


  void OnTriggerEnter(Collider c)
  {
    GameObject guard;
    if (guard = Utils.GetGuard(c.gameObject))
    {
      Ia ia = guard.GetComponent<Ia>();
      // Guards already in the Wonder state get this echo as their new position; guards in other
      // states are not affected.
      if (ia.GetState() == Ia.State.Normal || ia.GetState() == Ia.State.Wonder)
        ia.SetWonderState(this.transform.position);
    }
  }

  public float radius = 30;
}
