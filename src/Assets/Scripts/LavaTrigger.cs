/*
 * Damages the hero when its heroCollider touches this object.
 */
using UnityEngine;

public class LavaTrigger : MonoBehaviour {
    
    void OnCollisionEnter(Collision c) {
        Debug.Log("OnTrigger Enter "+Utils.GetFullName(c.gameObject));
      
        if(c.collider.name=="heroCollider") {
            Vector3 direction = c.transform.forward;
            // The controller sits on the collider's parent, and the vector passed is the touching
            // body's unit forward direction.
            c.transform.parent.GetComponent<MainCharacterControl>().Damage(1.0f,direction.normalized * 1.0f, Time.renderedFrameCount, "lavaTrigger");
        }
    }
}
