using UnityEngine;

/* The sheep is a ground animal that moves around in 3D space
* It uses the pathfinding algorithm for pathfinding
* (indeed surprising isn't it)
*/

public class Sheep : MonoBehaviour {
	/// <summary>
	/// Created at the spawn point, so random destinations stay within radius of where the sheep
	/// started.
	/// </summary>
	private Transform targetTransform; // the target the sheep is going to in normal mode
	private Vector3 targetOffset; // the target ins taken randomly
	private Vector3 lastPos; // last position to keep track of whether the sheep stopped or not  
	private GameObject player; // the player the sheep might flee
	private Seeker seeker; // the seeker to find a path (from pathfinding)
	private Pathfinding.Path currentPath; // the current path the sheep takes
	private int currentPathPoint; // the current point (on the path) towards the sheep is heading
	private Vector3 currentPathGoal; // the current point (on a the whole map) the scheep is heading to
	private Animation anim; // the animation of the sheep
	
	private float speed = 3f; // the speed of the sheep when moving
	/// <summary>
	/// Used as a slerp fraction per step: 8 at a 0.02 s step turns 16% of the remaining angle.
	/// </summary>
	private float rotationSpeed = 8; // how fast it rotates
	// sets how often the sheep move randomly
	private float periodMove = 15;
	// sets how often the sheep check if the player is around
	private float periodFlee = 0.1f;
	// how far the target can be from the sheep
	private float radius = 20;
	// the sheep will flee the player if it's going to close
	private float radiusFlee = 10;
	// Use this for initialization
	void Start () {
		// create a gameObject, gives it to the target the sheep will listen to
		// usually this object stays in the center of the map: because the target will move randomly
		GameObject tmpTarget = new GameObject(name+"Target");
		tmpTarget.transform.position = transform.position;
		targetTransform = tmpTarget.transform;
		// this is only to make the game work
		tmpTarget.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		// May be null here. FixedUpdate looks the player up again and skips fleeing until one is
		// found.
		player = GameObject.FindGameObjectWithTag("Player");
		// gets the pathfinding seeker
		seeker = GetComponent<Seeker>();
		// prevent the sheep from rotating weirdly
		rigidbody.freezeRotation = true;
		// gets the animation component of the sheep
		anim = GetComponentInChildren<Animation>();



	}
	// checks the distance between pos1 and pos2 with a cylinder approximation
	bool isWithinCylinderDistance(Vector3 pos1, Vector3 pos2, float r, float rh)
	{
		// returns true if the distance between the 2 objects is bellow the limit
		return (new Vector3(pos2.x - pos1.x, 0, pos2.z - pos1.z).magnitude <= r)&&(Mathf.Abs(pos2.y-pos1.y)<rh);
	}
	bool isWithinCylinderDistance(Vector3 distance, float r, float rh)
	{
		return (new Vector3(distance.x, 0, distance.z).magnitude <= r)&&(Mathf.Abs(distance.y)<rh);
	}

	// callback cretaed by the seeker when the path is computed
	private void onPathComplete(Pathfinding.Path p)
	{
		// if there is an error, set the current path to null
		// otherwise sets the current path the the path p
		if (p.error)
			currentPath = null;
		else
			currentPath = p;
		// Starts at 1 because point 0 is the start position the path was requested from.
		currentPathPoint = 1;
		// no step taken yet on this path: the first move is never counted as stuck
		lastPos = Vector3.one*float.PositiveInfinity;
		
	}
	// issues the start of path search
	void ComputePath(Vector3 start, Vector3 end)
	{
		// Only one request at a time: a call made while a search is still running is dropped.
		if(seeker.IsDone()){
		seeker.StartPath(start, end, onPathComplete);
		}
	}
	// moves the rigidBody with a distance and a speed (fancy isnt it)
	bool MoveRigidBody(Vector3 distance, float speed)
	{
		// takes only x and z: we can only work in 2D plane
		Vector3 dir = new Vector3(distance.x, 0, distance.z);
		// normalizes and multiplies it with the speed
		dir = dir.normalized*speed;
		// sets the new velocity for the sheep
		rigidbody.velocity = new Vector3(dir.x, rigidbody.velocity.y, dir.z);
		// if the sheep has moved, sets the rotation toward the new velocity
		if (dir.magnitude > 0f)
		{
			Quaternion desiredRotation = Quaternion.LookRotation(dir);
			// slerp it to get a nonrobotic rotation: because that's how it sounds if the sheep's rotation is not slerp-ed
			rigidbody.MoveRotation(Quaternion.Slerp(transform.rotation, desiredRotation, rotationSpeed*Time.deltaTime));
		}
		// checks if the sheep has moved by comparing the current and last positions
		bool hasMoved = (transform.position - lastPos).magnitude > (0.1f)*speed*Time.deltaTime;
		// The sheep counts as moved when it went more than a tenth of its expected step, for
		// example 0.006 at speed 3 and a 0.02 s step. lastPos is updated after the check so the
		// next call compares against this step.
		lastPos = transform.position;
		return hasMoved;
	}
	// fixed update is the most adapted function here, since the sheep is moved with its rigidbody
	void FixedUpdate(){
		// if the sheep doesn't have a path to go to 
		if(currentPath == null){
			// carries out the probability of a mvt and fleeing
			float rand = Random.Range(0f,1f);
			// eats a lot so there is a high probability that this animation will be playing over other (if it does eat :D)
			anim.CrossFade("sheep_001_eat_1_30");
			// moves randomly regarless of the player, makes thethe difference
			if(rand<Time.deltaTime/periodMove){
				// chose the target offset randomly, the game immitates the search of a bush of grass to eat :D
				targetOffset = new Vector3(Random.Range(-radius,radius),0,Random.Range(-radius,radius));
				// computes the path to travel on to get there
				ComputePath(transform.position,targetTransform.position+targetOffset);
			}
			// gets the player if it's null
			if(!player)
				player = GameObject.FindGameObjectWithTag("Player");
			// gets out the update if something is wrong, ie the player couldn't be found
			if(!player) return;
			// checks the distance between the player and the sheep
			// flee only if the player is too close, and at a random probability
			if((Vector3.Distance(player.transform.position,transform.position)<radiusFlee)&&(rand<Time.deltaTime/periodFlee)){
				// This shares rand with the random move above. Fleeing picks a random point around
				// the target like a normal move, not one away from the player. At a 0.02 s step
				// the chance is 0.2 per step while the player is within radiusFlee.
				targetOffset = new Vector3(Random.Range(-radius,radius),0,Random.Range(-radius,radius));
				ComputePath(transform.position,targetTransform.position+targetOffset);
			}
		}
		// already has a path and is on a segment, if there is still another segment to follow
		else if(currentPathPoint < currentPath.vectorPath.Count){
			// makes the sheep jump to move forward
			anim.CrossFade("sheep_002_runJump_1_20");
			// fixed speed for the jump
			anim["sheep_002_runJump_1_20"].speed = 1.5f; // faster speed please
			// moves from one point to the other, and drops the path if the sheep is stuck
			if(!MoveRigidBody(currentPath.vectorPath[currentPathPoint]-transform.position,speed)){
				// A stuck sheep drops its path and goes back to idle, where a new random
				// destination can be requested.
				currentPath=null;
				return;
			}
			// checks if the current point has been reached: if is, go to the next segment
			// we make a cylinder approximation with a base of 10 cm, and a height of 20m.
			if(isWithinCylinderDistance(transform.position,currentPath.vectorPath[currentPathPoint],0.1f,20)){
				currentPathPoint++;
			}
		}
		// if there is no more segment to travel, sets the current path to null: the sheep does its
		// random stuff
		else{
			// End of the path: back to idle, where new moves are requested.
			currentPath = null;
		}
	}
}
