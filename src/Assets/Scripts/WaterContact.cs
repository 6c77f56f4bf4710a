/*
 * Detects when a sphere at the object's feet overlaps water colliders and drives water effects
 * from that: ripples and foam around the body, run splashes while walking, a one-off splash on
 * entry, and droplets that fade after leaving deep water. Awake swaps each assigned prefab for a
 * scene instance, gathers its particle systems and zeroes their emission. Each physics step,
 * UpdateCollisions sets the rates, then the instances move to the object's x and z at water
 * height. SetParams supplies the movement state these checks read.
 */
using UnityEngine;

public class WaterContact : MonoBehaviour {

    public float height = 1.6f; 
    public float radius = 0.3f;
    public float vOffset = 0.0f; //offset de collision sum vertical axis compared to height

    private Vector3 moveDirection = Vector3.zero;
    private Vector3 waterRef = Vector3.zero;

    /// <summary>
    /// Seconds since the object was last more than half its height underwater. Starting at 100,
    /// well past dropletDuration, keeps droplets off until it first goes under.
    /// </summary>
    private float timeSinceDry = 100.0f;
    private float dropletDuration = 20.0f;

    public bool enableTeleport = false;

    private bool  isWalking = false;
    private bool  isJumping = false;
    private float particleMagnitude;

    //water clones
    public GameObject ripples;
    public GameObject foam;
    public GameObject runSplashes;
    private ParticleSystem[] rippleParticleSystems;
    private ParticleSystem[] foamParticleSystems;
    private ParticleSystem[] dropletsParticleSystems;
    private ParticleSystem[] runSplashesParticleSystems;
    /// <summary>
    /// Whether the previous step touched water; used to detect the first step of contact.
    /// </summary>
    private bool lastWaterContact;

    public void SetParams(bool walk, bool jump, Vector3 direction, float magnitude) {
        this.isWalking = walk;
        this.isJumping = jump;
        this.moveDirection = direction;
        this.particleMagnitude = magnitude;
    }

    public void ReinitDryTime(){
        // Setting 100 rather than 0 stops droplets at once, since any value of 20 or more gives a
        // zero rate.
        this.timeSinceDry = 100.0f;
    }

    /// <summary>
    /// A factor of 0, the default, stops emission; ripples get 10·f and foam 100·f particles per
    /// second.
    /// </summary>
    private void SetWaterParticlesRate(float f=0.0f) {
        if(this.ripples!=null && this.rippleParticleSystems !=null) {
            foreach (ParticleSystem ps in this.rippleParticleSystems) 
               ps.emissionRate = 10.0f*f;
        }
        if(this.foam!=null && this.foamParticleSystems !=null) {
            foreach (ParticleSystem ps in this.foamParticleSystems) 
               ps.emissionRate = 100.0f*f;
        }            
    }

    private void SetDropletsRate(float f=0.0f){
        if(this.dropletsParticleSystems !=null) {
            foreach (ParticleSystem ps in this.dropletsParticleSystems) 
               ps.emissionRate = 20.0f*f;
        }        
    }

    private void SetRunSplashesRate(float f=0.0f) {
        if(this.runSplashes && this.runSplashesParticleSystems !=null) {
            foreach (ParticleSystem ps in this.runSplashesParticleSystems) 
               ps.emissionRate = 100.0f*f;
        }
    }

    void Awake() { 

        if(this.ripples!=null)
        {
            this.ripples = Utils.Instantiate(this.ripples);
            if(this.enableTeleport) TeleportUtils.AddToTeleportList(this.ripples);
            this.rippleParticleSystems = this.ripples.GetComponentsInChildren<ParticleSystem>();
        }
        if(this.foam!=null)
        {
            this.foam = Utils.Instantiate(this.foam);
            if(this.enableTeleport) TeleportUtils.AddToTeleportList(this.foam);
            this.foamParticleSystems = this.foam.GetComponentsInChildren<ParticleSystem>();
        }
        this.SetWaterParticlesRate();

        if(this.runSplashes!=null)
        {
            this.runSplashes = Utils.Instantiate(this.runSplashes, Vector3.zero, Quaternion.identity) ;
            if(this.enableTeleport) TeleportUtils.AddToTeleportList(this.runSplashes);
            this.runSplashesParticleSystems = this.runSplashes.GetComponentsInChildren<ParticleSystem>();
        }
        this.SetRunSplashesRate();

        if(transform.Find("droplets"))
            this.dropletsParticleSystems = transform.Find("droplets").GetComponentsInChildren<ParticleSystem>();
        this.SetDropletsRate();
    }

    void OnDestroy(){
        this.SetWaterParticlesRate();
        // Emission is stopped first and the instances are destroyed after 10 s, so particles
        // already emitted can finish.
        Destroy(this.foam,10f);
        Destroy(this.ripples,10.0f);
        this.SetRunSplashesRate();
        Destroy(this.runSplashes,10f);
    }

    void FixedUpdate() {
        UpdateCollisions();
        
        if(this.ripples)
        {
            this.ripples.transform.position = new Vector3(transform.position.x, this.waterRef.y+0.01f, transform.position.z);
        }
        if(this.foam)
        {
            this.foam.transform.position = new Vector3(transform.position.x, this.waterRef.y+0.01f, transform.position.z);
        }
        if(this.runSplashes)
        {
            this.runSplashes.transform.position = new Vector3(transform.position.x, this.waterRef.y+0.01f, transform.position.z);
        }

        // The droplet factor falls linearly from 1 to 0 over dropletDuration: 5 s after leaving
        // deep water it is 1 − 5/20 = 0.75, giving 15 droplets per second.
        this.SetDropletsRate(1.0f-Mathf.Clamp(this.timeSinceDry/this.dropletDuration,0.0f,1f));
        this.timeSinceDry += Time.deltaTime;
    }

    //collision management - take last collision
    private void UpdateCollisions() {

        Vector3 center = transform.position + Vector3.up*(this.radius + this.vOffset); //center of collider

        Collider coll = null;
        Collider[] colliders;
        bool contact = Physics.CheckSphere(center,radius,Utils.waterMask);
        if(contact) {
            colliders = Physics.OverlapSphere(center,radius,Utils.waterMask);
            // Only the last overlapping collider is kept, and its transform position serves as the
            // water surface height.
            foreach (Collider coll0 in colliders)
                coll = coll0;
            this.waterRef = coll.transform.position;

            // On the first step of contact the particle rates are left unchanged; they are set
            // from the next step on.
            if(this.lastWaterContact == false)//frist contact
            {
                // The splash needs a jump or a downward speed above 1; a vertical speed under 3
                // picks the small splash.
                if(this.isJumping || this.moveDirection.y<-1f) //if jump down the sea, add splashes
                {
                    Vector3 refPos = new Vector3(transform.position.x, coll.transform.position.y, transform.position.z);
                    if(Mathf.Abs(this.moveDirection.y)<3.0f)
                        Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Water/littleWaterSplashDroplets"), refPos, Quaternion.identity) ;
                    else
                        Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Water/waterSplashDroplets"), refPos, Quaternion.identity) ;
                    Utils.Instantiate(Resources.Load("Prefabs/Utils/waterSplashSound"), refPos, Quaternion.identity) ; 
                }
            } else {

                this.waterRef = coll.transform.position;
                // More than half the height below the surface counts as submerged and restarts the
                // droplet timer.
                if(transform.position.y<coll.transform.position.y-0.5f*this.height)
                    this.timeSinceDry = 0.0f;

                // With height 1.6 and the surface at 0, a jump above −0.32 stops ripples and foam.
                // Otherwise any position above −1.6 emits at 0.4 + 0.6·magnitude; magnitude 0.5
                // gives 7 ripples and 70 foam particles per second. Deeper positions emit none.
                if(this.isJumping && transform.position.y>coll.transform.position.y-0.2f*this.height)
                    this.SetWaterParticlesRate();
                else
                    if(transform.position.y>coll.transform.position.y-this.height) {
                        this.SetWaterParticlesRate(0.4f+0.6f*this.particleMagnitude);
                    }
                    else
                        this.SetWaterParticlesRate();

                if(this.isWalking)
                    this.SetRunSplashesRate(this.particleMagnitude);
                else
                    this.SetRunSplashesRate();
            }
            this.lastWaterContact = true;
        } else {
            this.SetWaterParticlesRate();
            this.SetRunSplashesRate();
            // Clearing the flag makes the next contact count as a first contact again.
            this.lastWaterContact = false;
        }
    }
}
