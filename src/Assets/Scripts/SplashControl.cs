/*
 * Animates a water splash over the flight time of a 4 m/s upward throw: it fades, spins about X,
 * drifts forward and swells tall then flattens, and is destroyed one second after that time.
 */
using UnityEngine;

public class SplashControl : MonoBehaviour {

    public float scale = 1.0f;
    private GameObject mesh;
    private float delay;

    private float rotationSpeed;
    private float angleX;
    private float maxHeight;
    private float speed;

    private float timeStart;

    void Start () {
        float vSpeed = 4f;
        // Peak height v²/2g, so 16/19.62 ≈ 0.82.
        this.maxHeight = (vSpeed*vSpeed)/(2*9.81f);
        // Time to rise and fall back is 2v/g ≈ 0.82 s, used as the animation length.
        this.delay = 2.0f*vSpeed/9.81f;
        Destroy(gameObject, this.delay + 1f);

        this.speed = Random.Range(0.0f, 1.0f);
        this.rotationSpeed = Random.Range(0.0f, 10.0f);
        this.angleX = Random.Range(0, 20);
        transform.rotation = transform.rotation * Quaternion.Euler(this.angleX, 0.0f, 0.0f);
        transform.localScale = Vector3.zero;
        this.mesh = transform.Find("waterSplash").gameObject;
        this.mesh.renderer.material.color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        this.timeStart = Time.time;
    }
  
    void Update () {
        // The value keeps rising past 1 during the extra second before destruction.
        float tRel = (Time.time - this.timeStart)/this.delay; // [0,1]

        Color c = this.mesh.renderer.material.color;
        // Alpha reaches zero at tRel ≈ 0.83.
        c.a = 1f-tRel*1.2f;
        this.mesh.renderer.material.color = c;

        // rotation
        transform.rotation = transform.rotation * Quaternion.Euler(this.rotationSpeed*Time.deltaTime, 0.0f, 0.0f);

        // scale
        float scaleY = -tRel*(tRel-1f) / 0.25f * this.maxHeight;
        float scaleX = tRel*0.75f * this.maxHeight + 0.1f; //cap for the low jump
        // Y is 4t(1-t)·maxHeight, so it peaks at maxHeight when tRel is 0.5 and goes negative
        // after 1.
        transform.localScale = new Vector3(scaleX, scaleY, 1.0f);

        // position forward
        transform.position = transform.position + this.speed*Time.deltaTime*transform.forward;
    }

    void OnDestroy(){
        // Reading renderer.material made a per-object copy, which is destroyed here with the
        // splash.
        if(this.mesh!=null) Destroy(this.mesh.renderer.material);
    }
}
