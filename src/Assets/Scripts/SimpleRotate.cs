/*
 * Turns the object continuously about one of its local axes at speed degrees per second; any axis
 * other than X or Y is treated as Z.
 */
using UnityEngine;

public class SimpleRotate : MonoBehaviour {
    public enum Axis { X, Y, Z }

    public float speed = 0.2f;
    public Axis axis = Axis.Y;
    private float r;

    void Start () {
        if(this.axis == Axis.Y)
            transform.localRotation = transform.localRotation * Quaternion.Euler(0.0f, this.r, 0.0f);
        else if(this.axis == Axis.X)
            transform.localRotation = transform.localRotation * Quaternion.Euler(this.r, 0.0f, 0.0f);
        else 
            transform.localRotation = transform.localRotation * Quaternion.Euler(0.0f, 0.0f,this.r);
    }
	
    void FixedUpdate () {
        // In FixedUpdate deltaTime is the fixed step, so with speed 0.2 and a 0.02 s step each
        // call adds 0.004 degrees.
        this.r = this.speed*Time.deltaTime;

        if(this.axis == Axis.Y)
            transform.localRotation = transform.localRotation * Quaternion.Euler(0.0f, this.r, 0.0f);
        else if(this.axis == Axis.X)
            transform.localRotation = transform.localRotation * Quaternion.Euler(this.r, 0.0f, 0.0f);
        else
            transform.localRotation = transform.localRotation * Quaternion.Euler(0.0f, 0.0f, this.r);
    }
}
