/*
 * Damages the hero when its collider enters this trigger, pushing it horizontally away from the
 * lava's origin with strength 5.
 */
using UnityEngine;

public class LavaFall : MonoBehaviour {

    void OnTriggerEnter(Collider c) {
        if(c.name=="heroCollider") {
            Vector3 direction = c.transform.position-transform.position;
            direction -= direction.y*Vector3.up; //purely lateral
            c.transform.parent.GetComponent<MainCharacterControl>().Damage(1.0f,direction.normalized * 5.0f, Time.renderedFrameCount,"lavaWave");
        }
    }
}
