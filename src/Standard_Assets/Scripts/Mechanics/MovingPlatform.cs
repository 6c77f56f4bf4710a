/*
 * Moves the object at 3 units per second through world positions taken from the nearest object
 * tagged Path, using either its mesh vertices or its child transforms. OnEnable restores a
 * waypoint index saved in SaveData.story and starts a coroutine that retries the path lookup every
 * second. FixedUpdate writes that index back on each arrival when enableSave is set. Switch
 * toggles movement, or in Discrete mode moves the target on by one index, and the enum decides how
 * the index advances on arrival.
 */
using UnityEngine;
using System.Collections;

public class MovingPlatform : Mechanics {
	public enum PlatformType {
		Once,
		Loop,
		Reverse,
		Discrete
	}
	public PlatformType type;

	bool back;

	int nEnd;
	bool isOn = true;
	public bool enableSave = true;
	public bool rotationFromDirection;

	int n;
	GameObject path;
	Vector3[] positions;
	
	void InitTransforms() {
		GameObject[] paths = GameObject.FindGameObjectsWithTag("Path");
		GameObject go=null;
		
		int imin = 0;
		float dmin = 100000000;	

		MeshFilter mf = null;
		LineRenderer line = null;
		bool meshPath = false;
		foreach(GameObject g in paths) {
			mf = g.GetComponent<MeshFilter>();
			if(mf != null) {
				for(int i=0; i<mf.sharedMesh.vertices.Length; i++) {
					float d = (mf.transform.TransformPoint(mf.sharedMesh.vertices[i]) - transform.position).sqrMagnitude;
					// Distances are compared squared. Meshes are scanned vertex by vertex, while
					// plain objects count only by their own position.
					if (d < dmin){ meshPath=true; go = g; imin = i; dmin = d; }
				}
			}
			else {
				float d = (g.transform.position - transform.position).sqrMagnitude;
				if (d < dmin){ meshPath=false; go = g; imin = 0; dmin = d; }
			}
		}
		
		if(go != null) {
			if(meshPath==true) {
				MeshFilter m = go.GetComponent<MeshFilter>();
				Vector3[] vertices = m.sharedMesh.vertices;
				positions = new Vector3[vertices.Length];
				for(int i = 0; i<vertices.Length ; i++) {
					positions[i] = m.transform.TransformPoint(vertices[i]);
				}
				n = imin;
				nEnd = positions.Length - 1;
				
				int prev = imin -1;
				if(prev<0) prev += positions.Length;
				
				int next = (imin+1) % positions.Length;
				Vector3 dir = (positions[next] - positions[prev]).normalized;
				
				// The nearest vertex is projected onto the prev-to-next direction. If the platform
				// lies past that point on the next side, it has already passed the vertex and
				// targets next instead.
				Vector3 proj = Vector3.Dot(positions[n] - positions[prev], dir)* dir + positions[prev];
				if(Vector3.Dot(transform.position - proj, positions[next] - proj)>0f) {
					n = next;
				}
			}
			else {
				// GetComponentsInChildren also returns the path's own transform, so its position
				// becomes the first waypoint.
				Transform[] pos = go.GetComponentsInChildren<Transform>();
				positions = new Vector3[pos.Length];
				for(int i=0; i<pos.Length; i++)
					positions[i] = pos[i].position;
				
				n = 0;
				// With n at 0, this wraps to the last index, which is where Once mode stops.
				nEnd = n-1;
				if(nEnd<0) nEnd += positions.Length;
			}
			
		}
	}

	public override void Switch() {
		if(positions == null) {
			InitTransforms();	
		}
		if(type != PlatformType.Discrete) {
			isOn = !isOn;
		}
		else {
			n = (n+1) % positions.Length;
		}
	}
	
	void FixedUpdate() {
		if(positions == null) { return; }
		if(type!=PlatformType.Discrete && !isOn) { return; }

		float speed = 3f;
	
		Vector3 dir = positions[n] - transform.position;
		// The platform has arrived when the remaining distance fits in one step, for example 3 *
		// 0.02 s gives 0.06 units.
		if(dir.magnitude <= speed * Time.deltaTime) {
			if(type == PlatformType.Once) {
				if(n != nEnd){
					n=Mathf.Clamp(n+1, 0, positions.Length-1);
				}
			}
			else if(type == PlatformType.Loop) {
				n = (n+1)%positions.Length;
			}
			else if(type == PlatformType.Reverse) {
				if(!back) {
					n++;
					if(n == positions.Length) {
						back = true;
						// With 5 points, reaching past index 4 sets n to 3, so the platform
						// bounces back. Max and Min keep a one-point path at index 0.
						n = Mathf.Max(positions.Length - 2, 0);
					}
				}
				else {
					n--;
					if(n == -1) {
						back = false;
						n = Mathf.Min(1, positions.Length - 1);
					}
				}
			}


			if(enableSave) {
				SaveData.story[Utils.GetFullName(gameObject)] = n.ToString();
			}
		}
		// Once mode stops at nEnd, while the other modes keep stepping, already toward the new
		// target.
		if(type!=PlatformType.Once || n!=nEnd || dir.magnitude > speed * Time.deltaTime) {
			transform.position += dir.normalized * speed* Time.deltaTime;
			if(rotationFromDirection) {
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(dir, Vector3.up), 0.02f);
			}
		}
	}

	IEnumerator CoroutineInit(int nInit) {
		while(positions == null) {
			InitTransforms();
			if(positions == null) {
				yield return new WaitForSeconds(1f);
			}
		}
		if(nInit != -1) {
			// An index of -1 means nothing was saved, so the platform keeps its placed position.
			transform.position = positions[nInit];
		}

		yield return null;
	}
	
	void OnEnable() {
		if(switches.Count > 0)
		{
			// A platform with switches starts stopped until its first Switch call.
			isOn=false;
		}
		if(SaveData.story.ContainsKey(Utils.GetFullName(gameObject))) {
			n= int.Parse(SaveData.story[Utils.GetFullName(gameObject)]);
			StartCoroutine(CoroutineInit(n));
		}
		else {
			n = 0;
			StartCoroutine(CoroutineInit(-1));
		}


	}
}
