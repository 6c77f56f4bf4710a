using UnityEngine;

/* The orca is a "flying" object that can deal with a 3D path and animations.
 * It is drawn into streams, jumps from time to time and turn around randomly.
 * He's following the target position: the target position is load close from the
 * orcas, it varies randomly and thus will make the orcas turn around.
 * 
 * NOTE: Orca might seem simple but this object is a good exemple of very advanced scripting techniques
 * 
 */


public class Orca : MonoBehaviour {
	
	
	[System.Serializable]
	public class Jump {
		/// <summary>
		/// Acts as a cumulative threshold, not a share: the first jump whose probaJump is at or
		/// above the random pick wins. Entries need ascending values, and the last should be 1 so
		/// some jump is always found. With 0.3 and 1, the first jump gets 30% and the second 70%.
		/// </summary>
		public float probaJump; // the probability that the current computed jump is this one
		public bool turnInJump; // should the orca turn in the jump ? (different jumps have different effects)
		public bool splash; // should the orca create a spash form the gameObject splashGameObject ?
		public GameObject splashGameObject; // the gameObject to instentiate as a splash when the orca goes further than the surface 
		public string animName; // the name of the animation to play
		public float jumpHeightMin; // the duration of the jump depends on it's height: then we set a minimum height and a max height
		public float jumpHeightMax;
		public float speedMin; // the speed during the jump (forward)
		public float speedMax;
		public float rollSigma; // how much the orca will roll during the jump (on his x-axis)
		/// <summary>
		/// Added to the yaw in degrees per second, scaled by the turn direction of -1, 0 or 1.
		/// </summary>
		public float angleSpeed; // how fast the orca should turn (don't exceed 1f)
		public float animSpeedCorrecFactor; // used to adjust the animation speed, since the speed of the jump might not be the same as the forward speed
		public float xAngleCorrecFactor; // corrects the angle during the jump to make it feel more realistic
		public float timeWarpDistance; // the distance where time accelerates if the player is too close from the orca
		public float timeWarpPower; // the time acceleration.
	}
	/// <summary>
	/// Used per axis, so the area is a square of side 2*radius rather than a circle. Target offsets
	/// are picked in it, and a jump only starts while the orca is inside it around the target.
	/// </summary>
	public float radius = 50f;	// all the dolphin stay within a radius, this is a first restriction
	private float speed = 10f;
	private Vector3 angles = Vector3.zero; // the rotations the orca will face (if the orca is not on the surface, he has to go down so he won't face his forward vector
	/// <summary>
	/// Base depth of the jump curve. A jump peaks at y0+jumpHeight, so jumpHeight must exceed the
	/// surface height minus y0 for the orca to leave the water.
	/// </summary>
	public float y0 = -9f;	// the minimum height the dolphins can go to
	private float tEnd = 2f; // end time of the jump, is computed from the height
	public float scaleMin = 1.5f; // if you want to make the dolphins a bit different sizes
	public float scaleMax = 2f;
	
	public Transform targetTransform; // the target the dolphin is following
	private float vSpeed; // vertical speed of the dolphin, is the same as the one for a free fall (because I now know how to do it :D)
	private float xAngleMax; // the max angle of the orca during the jump, corrected with the jump speeds
	private Vector3 targetOffset; // the target is choosen randomly, in an area of radius=radius
	private float ySurface; // the height of the surface (is set automatically)
	private float scale; // the scale of the current orca
	private Animation anim; // the animation object of the orca
	private float jumpRollSpeed; // computed per jump, is picked in the gaussian distribution of rollSigma
	private float jumpHeight; // the current jump height
	private int jumpStage; // is set to 0 when the orcas goes under the surface
						   // is set to 1 if the orca has jumped above the surface
						   // is set to 2 if the orca touches the surface when going back in tha water
						   // so all the cyles between those 3 stages are possible: could play an animation with a different sound... etc...
						   // mostly used for the splash FX
	private int jumpNb; // the chosen jump
	private GameObject player; // the player the dolphin should avoid
	
	
	
	
	/// <summary>
	/// Needs at least one entry: jumps[0] is the fallback when no jump is picked, and it drives the
	/// turn speed outside jumps.
	/// </summary>
	public Jump[] jumps; // array of jump, they can be very different, and the orcas will pick a random jump when not "drinking" water
	void Start(){
		// get the animation component of the orca
		anim = GetComponentInChildren<Animation>();
		// each orca has a different size
		angles.y = Random.Range(0,360); // initialises completly the orca rotation
		transform.rotation = Quaternion.Euler(angles);
		// sets the orca scale
		scale = Random.Range(scaleMin,scaleMax);
		transform.localScale = new Vector3(scale,scale,scale);
		// Read before the orca is moved down to y0, so the surface is the height the orca was
		// placed at.
		ySurface = transform.position.y; // gets the height of the surface
		// sets the orca minimum depth
		transform.position = new Vector3 (transform.position.x,y0, transform.position.z);
		
		// May be null. The time warp checks for that before using it.
		player = GameObject.FindGameObjectWithTag("Player");
		
		// Only kept until a jump is picked, which sets its own speed.
		speed = Random.Range(8f,12f);
		// if no target is set (which should'nt be the case), the orca makes a target of it's own 
		// to do something in the meantime.
		targetOffset = new Vector3(Random.Range(-radius,radius),0,Random.Range(-radius,radius));
		// Without a target, the orca follows a new object at its own start position, still offset
		// by targetOffset.
		if(targetTransform==null){
			GameObject tmpTarget = new GameObject(name+"Target");
			tmpTarget.transform.position = transform.position;
			targetTransform = tmpTarget.transform;
			// this is only to make the game work
			tmpTarget.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		}
	}

	void AnimationControl(){
		// here we jump, don't have any time for the dolphins to swim, so we jump all the time.
		// the orca is also turning around which gives the jump. 
		// this is thought to be done by AnimationControl, but is in fact done by MoveControl
		// because is continuous 
		
		// sets how often the orcas change their target, is in seconds
		float orcaPlaytime = 5;
		// this variable is the random value that'll change the animation of the dolphin: it is also used in 
		// another part
		float r = Random.Range(0f,1f);
		// if no animation is played
		if(!anim.isPlaying){
			
			jumpStage = 0; // reset the stage: will be used
			jumpNb = 0; // jumpNb holds how much has been picked randomly
			// this piece of code pick a random jump value based on the probabilities
			while(jumpNb < jumps.Length){
				// Picks the first jump whose threshold covers r. If none does, jumpNb ends at
				// jumps.Length and the else branch below resets it to 0.
				if(r <= jumps[jumpNb].probaJump){
					break;
				}
				jumpNb++;
			}
			// the jump is not effectued if the jumpNb is >= to the jump array len: you need at least a jump probability of 1
			// boolean for conditional: in case the orca is too far from the target
			bool jumpCond = (transform.position.x >= targetTransform.position.x - radius) && (transform.position.x <= targetTransform.position.x + radius) 
							&& (transform.position.z >= targetTransform.position.z - radius) && (transform.position.z <= targetTransform.position.z + radius);
			// if no jump was picked or the orca is too far from the target, it won't even jump
			if((jumpNb < jumps.Length)&&(jumpCond)){
				// sets the jump values from a random picked in the jump structure
				speed = Random.Range(jumps[jumpNb].speedMin,jumps[jumpNb].speedMax); // the speed is now variable
				jumpHeight = Random.Range(jumps[jumpNb].jumpHeightMin,jumps[jumpNb].jumpHeightMax);
				// Launch speed for a free fall from jumpHeight, v = sqrt(2gh). For example, h = 5
				// gives about 9.9.
				vSpeed = Mathf.Sqrt(jumpHeight*2*9.81f);
				jumpRollSpeed = (float)Utils.GaussianRandomRange(0,jumps[jumpNb].rollSigma);
				// Climb angle of the launch in degrees, then scaled. A vSpeed of 9.9 at a speed of
				// 10 gives about 44.7 degrees before the factor.
				xAngleMax = Mathf.Atan2(vSpeed,speed)/Mathf.PI*180*jumps[jumpNb].xAngleCorrecFactor;
				// Time up and down, 2v/g. A vSpeed of 9.9 gives about 2.02 s, and the animation
				// speed is set so the clip lasts that long: a 3 s clip plays at about 1.49.
				tEnd = 2*vSpeed/9.81f;
			}
			// sets the jump variables to 0 in the case no jump was picked
			else{
				// tEnd is left unchanged here, so the fallback animation keeps the last jump's
				// timing, or 2 s before any jump.
				jumpHeight = 0;
		    	jumpRollSpeed = 0;
		    	xAngleMax = 0;
				vSpeed = 0;
				// resets the jumpNb: if not, it might be > len jumps array, and not play anything, then it gets there 
				// with the jumpNb var incremented too much and will not find a good jump -> won't play anything
				jumpNb = 0;

			}
			// plays the animation of the chosen jump
			anim.Play(jumps[jumpNb].animName);
			// change the aniamtion speed to sync it with the jump
			// the jump tEnd is used
			// this is annoying because the animation time will always be a bit different from the jump time :D
			anim[jumps[jumpNb].animName].speed = anim[jumps[jumpNb].animName].length/tEnd*jumps[jumpNb].animSpeedCorrecFactor;
		}    
		
		// right here, There's a *second* random pick: make the dolphins change target randomly
		// the target  the orca following then changes from time to time
		if(r<Time.deltaTime/orcaPlaytime){
			// This draws on the same r as the jump pick. At a 0.02 s step the chance is 0.004 per
			// step, which is about one new offset every 5 s.
			targetOffset = new Vector3(Random.Range(-radius,radius),0,Random.Range(-radius,radius));
		}
	}
	
	void MoveControl(){
		// this function is used to make the orcas move: in particulat, they are also jumping
		// all the jumping processing is involved here
		
		
		// the orca is following the target taht is changing randomly:
		// gets the position of the target with an offset: remember the the target changes randomly
	  
		Vector3 targetPos = targetTransform.position+targetOffset;
		// Keeps the direction horizontal, so the dot products below only measure the turn in the
		// xz plane.
		targetPos.y = transform.position.y; // somehow we ignore the differences in y, because y will be set afterwards
											// and doesn't depend on target
		Vector3 distanceTarg = targetPos - transform.position; // now the distance between target and 
		distanceTarg.Normalize();        // normalise that distance
        // this part: compute if the target is in the opposite or the same direction as right or forward to make the orca
        // turn toward it
		float angleCorrection;
		// The 0.05 dead zone stops the orca from flipping left and right when the target is nearly
		// ahead. A target almost straight behind has a right dot near 0, so it is sent left to
		// avoid never turning.
		if((Vector3.Dot(transform.right,distanceTarg)<-0.05)||Vector3.Dot(transform.forward,distanceTarg)<-0.9){
			angleCorrection = -1;
		}
		else if(Vector3.Dot(transform.right,distanceTarg)>0.05){
			angleCorrection = 1;
		}
		else{
			angleCorrection = 0;
		}
		angleCorrection = Mathf.Clamp(angleCorrection, -1,1); // clamp to be 1 or -1
		
		// y is the height of the orca: is set with cosine to make it jump (see cos(wt)<0 => make a jump (looks like))
		float y = y0;
        // the orca has to have a minimum jumpHeight and an animation is playing and the time of the animation goes from 0 to 1
        if((jumpHeight > 0.1f)&&(anim.IsPlaying(jumps[jumpNb].animName))&&(anim[jumps[jumpNb].animName].normalizedTime < 1)){
			// slows the time down if a player is close to the orca while it jumps
			// only ajust the time if the orca is on the top of the water
			if((player!=null)
			   &&(Vector3.Distance(player.transform.position,transform.position)<jumps[jumpNb].timeWarpDistance)
			   &&(anim[jumps[jumpNb].animName].normalizedTime<0.85)
			   &&(transform.position.y > ySurface)){
				// Only set while above the surface and before 85% of the clip. Every jumping step
				// sets a goal, so leaving these conditions restores 1 on the next step.
				GameManager.Get().SetTimeScaleGoal(jumps[jumpNb].timeWarpPower);
			}
			else{
				GameManager.Get().SetTimeScaleGoal(1);
			}
	        // gets the normalizedTime (0 to 1) of the current animation
	        float nTime = anim[jumps[jumpNb].animName].normalizedTime;
	        // computes the height of the orca (the jump): see "wave function" on wikipedia 
	        y = y0 - 0.5f*jumpHeight * Mathf.Cos(nTime*2*Mathf.PI) + 0.5f*jumpHeight; 
	        // correct by taking the center of the jump as y0 (center of rotation when jumping: the whole orca jumps)
	        // this way the center of rotation is 0
	        // compute the angle on the X Axis: this corrects how the orca is tilted during a jump
	        angles.x = -xAngleMax*Mathf.Sin(nTime*2*Mathf.PI);
	        // nice roll during the jump
	        angles.z = jumpRollSpeed*nTime;
	
	        // checks if the orca has jumped above the surface
	        // the jump stage should be 0
	        if((jumpStage==0)&&(y>ySurface)){
				// y follows y0 + jumpHeight*(1-cos)/2: it is y0 at nTime 0 and 1 and y0+jumpHeight
				// at 0.5, so the surface is crossed once going up and once coming down. The stage
				// makes each crossing splash only once, and it returns to 0 only when no jump is
				// playing.
				jumpStage = 1; // set the jump stage to 1: it's in the air but was 0 (in the water)
				// create a little splash when leaving the water
	            Vector3 pos = transform.position;
	            pos.y = ySurface;
	            GameObject splash = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"),pos,Quaternion.identity);
	            // get the particle system and change it proportionaly to the sizee of the orca
				ParticleSystem ps = splash.GetComponentInChildren<ParticleSystem>();
	            // Scales with the orca's size: a scale of 1.5 to 2 gives 9 to 12.
	            ps.startSize = scale*6;
	            ps.startLifetime = scale*6;
				// some orcas don't have splashs may very different ones
				if(jumps[jumpNb].splash){
					// creates the gameObject set in the jumps array
					splash = Utils.Instantiate(jumps[jumpNb].splashGameObject,pos,Quaternion.LookRotation(transform.forward));
				}
			}
			// creates a little splash when getting back into the water
			if((jumpStage==1)&&(y<ySurface)){
				jumpStage = 2;
				Vector3 pos = transform.position;
				pos.y = ySurface;
				GameObject splash = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"),pos,Quaternion.identity);
				ParticleSystem ps = splash.GetComponentInChildren<ParticleSystem>();
				ps.startSize = scale*6;
				ps.startLifetime = scale*6;
				if(jumps[jumpNb].splash){
					splash = Utils.Instantiate(jumps[jumpNb].splashGameObject,pos,Quaternion.LookRotation(transform.forward));
				}
			}
	        // make the orca really turn during the jump (one jumping animation doesn't turn the orca around)
			if(jumps[jumpNb].turnInJump){
	        	angles.y += angleCorrection*Time.deltaTime*jumps[jumpNb].angleSpeed;				
			}
		}
		else{ // reset the jump stage, since no jump is played at that moment
			jumpStage = 0;
	        // turn around on the y axis
	        angles.y += angleCorrection*Time.deltaTime*jumps[jumpNb].angleSpeed;
	        // jump out of the water is over and thus resets the roll and the tilt angles on x and z axis
	        angles.x=Mathf.Lerp(angles.x,0,0.05f);
	        angles.z=Mathf.Lerp(angles.z,0,0.051f);
		}
      
	    //make sure angles in the -360,360 range
	    if (angles.y>360)
	      angles.y-=360;
	    // One wrap per step is enough because a step changes the yaw only by angleSpeed*deltaTime.
	    if (angles.y<-360)
	      angles.y+=360;

		
		// moves the orca
		Vector3 desiredDirection = transform.forward;
		// the orca doesn't swim in the y axis, only in the x and z axis
		desiredDirection.y = 0;
		// sets the position of the orca
		transform.position+=desiredDirection*Time.deltaTime*speed;
		// makes the orca get closer to the average surface when it is below a certain level
		transform.position = new Vector3(transform.position.x,y,transform.position.z);
		// slerps the actual rotation of the orca toward the desired rotation
	    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.2f);
	}
	// calls the functions above within fixedUpdate : since the orca can jump high, the fixed update makes them
	// move the same way everywhere (lower framerate = less control)
	void FixedUpdate(){
		// AnimationControl must run first: it chooses jumpNb and starts the clip that MoveControl
		// reads in the same step.
		AnimationControl();
		MoveControl();
	}
	
}
