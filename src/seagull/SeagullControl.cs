using UnityEngine;

/* The seagulls are flying objects, with animation and sound (just squeaking ^^)
* They fly forward and turn around randomly.
* Each one follows the target position with a random offset that changes from time to time,
* which makes the seagulls turn around.
*/

public class SeagullControl : MonoBehaviour {
	public Transform targetTransform; // target the seagull should go to (usually it's not the one it follows)
	public float radius = 10; // the max distance at which the seagulls can be from the target
	public float radiusY = 5; // the height distance
	private float speed = 7f; // the forward speed of the seagull
	private Vector3 angles = Vector3.zero; // initialize the rotation of the seagull
	private Animation anim; // the animation of the seagull
	private float lastAnimStart; // the last animation the seagull played
	private float animLength; // its length in seconds
	
	private Vector3 targetOffset; // target is chosen randomly so the seagulls are more cool
	// Use this for initialization
	void Start () {
		// gets the user specified animations
		anim =  GetComponentInChildren<Animation>();
		animLength = anim.clip.length;
		lastAnimStart = Time.time;
		// change the default animation speeds
		anim["seagull_001_fly_1_60"].speed = Random.Range(1f,2.5f);
		anim["seagull_002_glide_1_150"].speed = Random.Range(1f,3f);
		// pick a random forward speed
		speed = Random.Range(5f,6f);
		// makes the seagulls face different directions
		angles.y = Random.Range(0,360);
		transform.rotation = Quaternion.Euler(angles);
		// during start, pick a target, should'nt be a problem since each seagull is initialized at a different time
		// buttery smooth
		targetOffset = new Vector3(Random.Range(-radius,radius),Random.Range(-radiusY,radiusY),Random.Range(-radius,radius));
		// if no target, create a gameObject
		if(targetTransform==null){
			GameObject tmpTarget = new GameObject(name+"Target");
			tmpTarget.transform.position = transform.position;
			targetTransform = tmpTarget.transform;
			// this is only to make the game work
			tmpTarget.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		}

	}
	// animations are reseted at every update, and the seagulls choose an animation play
	void AnimationControl(){
		// this variable makes the bird chage behave randomly
		float r = Random.Range(0f,1f);
		// makes the seagull squeak sound
		float squeakPeriod = 10;
		// make the birds look around randomly from time to time
		float lookPeriod = 6;
		// makes the birds target change randomly
		float targetPeriod = 10;
		// the crossfade is used everytime an animation is "played", it provides transitions between animations
		// it can't be to long, or else the blend will be too long and the animations will have a weird look
		float crossFadeTime = 0.8f; // in seconds
		if(Time.time - lastAnimStart > animLength){
			if(r < 0.2f){
				anim.CrossFade("seagull_002_glide_1_150",crossFadeTime);
				animLength = anim["seagull_002_glide_1_150"].length;
			}
			else{
				anim.CrossFade("seagull_001_fly_1_60",crossFadeTime);
				animLength = anim["seagull_001_fly_1_60"].length;
			}
			lastAnimStart = Time.time;
		}
		// blends the "look around animation" to add random behaviour
		if(r < Time.deltaTime/lookPeriod){
			anim.Blend("seagull_004_lookAround_1_95");
		}
		// play sound randomly - only if the animation isn't played
		if((r < Time.deltaTime/squeakPeriod)&&(!anim.IsPlaying("seagull_003_squeak_1_31"))&&(!audio.isPlaying)){
			anim.Blend("seagull_003_squeak_1_31");
			// the script is automatically attached to the object. It changes the sound to make it look less synthetic
			GetComponent<SoundVariation>().ReInitVolumeAndPitch();
			audio.Play();

		}
		// makes the birds change target randomly: since the bird are following the target, this will make the difference
		if(r < Time.deltaTime/targetPeriod){
			targetOffset = new Vector3(Random.Range(-radius,radius),Random.Range(-radiusY,radiusY),Random.Range(-radius,radius));
		}
	}
	// move the bird around, this is the most complex function 
	void MoveControlOld(){
		// this is a bit dummy, but has worked the first time, so dont touch it :D
		
		// Directing towards a direction using cross product
		
		// gets the current director of the seagull 
		Vector3 direcCurrent = transform.forward;
		// puts the target position to the bird position
		Vector3 distanceTarg = targetTransform.position+targetOffset-transform.position;
		// normalizes this so it's not affected by distance
		distanceTarg.Normalize();
		// makes the *cross product* of those 2 vector to have another directory vector that shows where to turn
		Vector3 direcCross = Vector3.Cross(direcCurrent, distanceTarg);
		// the direcCross is the key vector: the dot product of it with the bird's up (because the bird is upside
		// down) give the type of rotation the bird should do in order to face the target position
		float vy = Vector3.Dot(direcCross, transform.up);
		// clamps the rotation to not make the bird rotate to much on the y axis
		if (vy > 0.7){ 
			vy = 0.7f;
		}
		if (vy < -0.7){
			vy = -0.7f;
		}

		Debug.Log(vy); // this is the debug for the dot product, makes you understand better what is going on
		// directs the bird toward the target position, with a quaternion which is independant from the current rotation 
		Quaternion direcToTarget = Quaternion.LookRotation(distanceTarg);
		// slerps the current rotation toward the bird rotation that has been computed
		transform.rotation = Quaternion.Slerp(transform.rotation, direcToTarget, Time.deltaTime*0.25f);
		// moves the bird forward
		transform.position += transform.forward * Time.deltaTime * speed;
	}
	// move the bird around, this is the most complex function 
	void MoveControl(){
		// setting up the controls for randomly generated animation
		// this is different from the one used by the orcas, because the seagulls move themselves and thus indirectly act on
		// the rest of the scene

		// the bigger this value is, the fastest the seagulls can rotate around 
		float rotFactor = 90f;
		// -1 or 1 if the bird has to go down/up a lot: start/stop the initial rotation toward it
		// in a very trigonometric way :D
		// this one is for the height (down/up)
		float angleDown;
		// which direction the bird goes: left or right, it's the direction where it rotates around the y axis
		// it turns if it doesnt face the right direction
		float angleSide;
		
		// sets target offset so the seagull can't be below 1
		// this avoids the seagulls to fly under the scenes
		Vector3 targetPos = targetTransform.position+targetOffset;
		if(targetPos.y<1) targetPos.y=1;
		// distance to the target, regardless of walls: means the seagulls can go through glass walls (doesn't look to stupid)
		Vector3 distanceTarg = targetPos - transform.position;
		distanceTarg.Normalize();
		// the margin is 0.4m, if the target's height is quite different from the current position,
		// the bird automatically goes down or up
		if(targetPos.y<transform.position.y-0.4f)
			angleDown = 1;
		else if(targetPos.y>transform.position.y+0.4f){
				angleDown = -1;
		}
		else{
			angleDown = 0;
			}
		// usual trick with declaring angleSide: is omnidirectionnal so the bird will go where it needs to go fast
		// doesnt go backward or smthg weird
		if(Vector3.Dot(transform.right,distanceTarg)<-0.05 || Vector3.Dot(transform.forward,distanceTarg)<-0.9){
			angleSide = -1;
		}
		else if(Vector3.Dot(transform.right,distanceTarg)>0.05){
			angleSide = 1;
		}
		else{
			angleSide = 0;
		}
		angleDown = Mathf.Clamp(angleDown, -1,1);
		angleSide = Mathf.Clamp(angleSide, -1,1);
		// makes the bird tilt toward the target position: up or down 
		if(angleDown != 0)
			angles.x+=angleDown*rotFactor*Time.deltaTime;
		else{
			angles.x*=0.92f;
			}
		// makes the bird roll toward target in the plane (x,y): the target is on the right or the left of the bird
		if(angleSide != 0){
			angles.z-=angleSide*rotFactor*Time.deltaTime;
		}
		else
			angles.z*=0.92f;
		angles.x = Mathf.Clamp(angles.x,-40,40);
		angles.z = Mathf.Clamp(angles.z,-30,30); 
		// makes the bird turn left or right: is always totally fine with the current pitch and roll
		angles.y+=angleSide*Time.deltaTime*rotFactor;
		// clamp everything to avoid a 360 turn 
		if (angles.y>360)
			angles.y-=360;
		if (angles.y<-360)
			angles.y+=360;
		// makes the bird fly forward 
	    transform.position+=transform.forward*Time.deltaTime*speed;
		// slerps the rotation of the current bird to the desired bird
	    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.2f);

	}
	// Update is called once per frame: normal update is fine here
	void Update () {
		AnimationControl();
		MoveControl();
	}

}
