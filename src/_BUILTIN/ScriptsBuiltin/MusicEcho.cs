/*
 * Short-lived trigger volume, scaled to radius, that puts any guard in the Normal state to sleep
 * when its type is "sleep".
 */
using UnityEngine;

public class MusicEcho : MonoBehaviour
{
    public string type;
    Material material;

	void Start ()
    {
        // The uniform scale equals radius, so a radius set before Start decides the size of the
        // trigger.
        this.transform.localScale = radius * Vector3.one;
	}

    void Update ()
    {
        // time starts at 1 second, so the echo removes itself about one second after it is
        // created.
        time -= Time.deltaTime;
        if (time < 0)
            Destroy(gameObject);
	}

    void OnTriggerEnter(Collider c)
    {
        GameObject guard;
        if (guard = Utils.GetGuard( c.gameObject ))
        {
            Ia ia = guard.GetComponent<Ia>();
            if (ia.GetState() == Ia.State.Normal && type == "sleep")
            {
                ia.SetSleepState(Vector3.zero);
            }
        }
    }

    public float radius = 30;
    float time = 1.0f;
}
