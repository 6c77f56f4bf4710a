/*
 * Walks a character through a list of named scene objects during a cutscene. SetPath looks each
 * object up, places the character on the first one and asks the Seeker for a path to the second.
 * onPathComplete stores the result. Update then steers toward each path vector in turn. When the
 * last vector is reached, Update requests a path to the next named object, or after the final one
 * clears the path and stops the body. While there is no path, the character turns toward the
 * current target's forward direction and the walk flag is cleared.
 */
using UnityEngine;
using System;
using Pathfinding;

public class CutsceneIA : MonoBehaviour {

    public float moveSpeed = 3.0f;

    private Transform[] transforms;
    private int index;
    private int size;
    private Animator animator;
    private Seeker seeker;
    private Path currentPath;
    private int currentPathPoint;

    private Vector3 lastPos;

    /// <summary>
    /// Seeker callback. An errored path leaves currentPath null, so Update treats the character as
    /// idle. Either way, following restarts at vector 1, skipping the path's first vector.
    /// </summary>
    void onPathComplete(Path p){
        if(p.error){
            currentPath = null;
            Debug.Log ("Path Finding Error : " + p.errorLog);
        } else {
            currentPath = p;
        }
        currentPathPoint = 1;
    }


    void ComputePath(Vector3 start, Vector3 end){
        // A request made while the seeker is still busy is dropped, so no callback arrives for it.
        if(seeker.IsDone()){
            seeker.StartPath (start, end, onPathComplete );
        }
    }

    void InitPaths () {
        index = 0;
        seeker = GetComponent<Seeker>();

    }
	
	/// <summary>
	/// Only the horizontal part of dir is used, and the body's own vertical velocity is kept so
	/// gravity still acts.
	/// </summary>
	void Move (Vector3 dir, float speed) {
		// vitesse des déplacement sur le sol
		Vector3 normDir = new Vector3 (dir.x, 0, dir.z);
		normDir = normDir.normalized * speed;
		
		rigidbody.velocity = new Vector3(normDir.x, rigidbody.velocity.y, normDir.z);

        if (normDir.magnitude > 0) {
		    var targetRotation = Quaternion.LookRotation (normDir);
		    // Turns 5 * deltaTime of the way toward the heading each frame, for example 0.1 at 50
		    // frames per second.
		    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, 5 * Time.deltaTime);
        }
	}
	
	// Use this for initialization
	void Awake () {
        InitPaths();
        animator = GetComponentInChildren<Animator>();
	}

    public void SetPath (string[] points) {
        transforms = new Transform[points.Length];
        for (int i = 0; i < points.Length; i++) {
            transforms[i] = GameObject.Find(points[i]).transform;
        }
        size = transforms.Length;
        // Element 0 is where the character is placed, so walking starts toward element 1. With a
        // single name, index equals size, no path is requested, and Update only clears the walk
        // flag.
        index = 1;
        transform.position = transforms[0].position;
        if (index >= size)
            return;
        Debug.Log("to " + Utils.GetFullName(transforms[index].gameObject));
        ComputePath(transform.position, transforms[index].position);
    }

    bool IsNearXZ(Vector3 point) {
        var toPoint = transform.position - point;
        toPoint = new Vector3(toPoint.x, 0, toPoint.z);
        // Height is ignored, so a point counts as reached within 0.1 units horizontally.
        return toPoint.magnitude < 0.1f;
    }

    void SmoothOrient (Vector3 direction) {
        direction = new Vector3(direction.x, 0, direction.z);
        // Skips near-zero directions, since LookRotation has no defined heading for them. Each
        // call then covers half the remaining turn.
        if (direction.magnitude > 0.01f) {
            var targetRotation = Quaternion.LookRotation(direction);
            rigidbody.MoveRotation(Quaternion.Slerp (transform.rotation, targetRotation, 0.5f));
        }
    }
	// Update is called once per frame
	void Update () {
        if (currentPath == null) {
            if (index < size) {
        	    // Guarded because index reaches size when SetPath got only one name.
        	    SmoothOrient(transforms[index].forward);
            }
            animator.SetBool ("IsWalking", false);
        }
        else 
        if (currentPathPoint < currentPath.vectorPath.Count) {          
            Move(currentPath.vectorPath[currentPathPoint] - transform.position, moveSpeed);
            animator.SetBool ("IsWalking", true);
            if (IsNearXZ(currentPath.vectorPath[currentPathPoint])) {
                currentPathPoint++;
                // After advancing, currentPathPoint equals the count, so neither Update branch
                // runs until onPathComplete replaces the path and resets the point.
                if (currentPathPoint >= currentPath.vectorPath.Count) {
                    Debug.Log(name + " - Next WayPoint " + currentPathPoint);
                    if (index < size - 1) {
                        index++;
                        ComputePath(transform.position, transforms[index].position);
                    }
                    else {
                        currentPath = null;
                        rigidbody.velocity = Vector3.zero;
                    }
                }
            }

        }
	}
    
    public void SetBool (string boolName) {
        animator.SetBool(boolName,true);
    }
    public void UnsetBool (string boolName) {
        animator.SetBool(boolName,false);
    }
}
