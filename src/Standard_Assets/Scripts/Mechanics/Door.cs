/*
 * Opens a door once when its Mechanics switch fires, either by sliding the door mesh sideways or
 * by playing its animation. The opening is recorded in SaveData.story so that OnEnable opens the
 * door again on load.
 */
using UnityEngine;

public class Door : Mechanics {
	bool isOpened;
	Vector3 pos0;
	Vector3 pos1;
	GameObject mesh;

	public bool useAnim;

	public bool IsOpened() {
		return isOpened;
	}

	public bool HasSwitch() {
		return switches.Count >0;
	}
	
	void Awake() {
        MeshRenderer mshR = GetComponentInChildren<MeshRenderer>();
        if (mshR != null)
        {
            mesh = mshR.gameObject;
            pos0 = mesh.transform.position;
            // pos1 starts equal to pos0, so Update leaves the mesh in place until Switch moves the
            // target.
            pos1 = pos0;
        }
	}

	void Update () {
		if(!useAnim && mesh != null && mesh.transform.position != pos1) {
			// Closes 5% of the remaining distance each frame, so the slide speed depends on the
			// frame rate.
			mesh.transform.position = Vector3.Lerp(mesh.transform.position, pos1, 0.05f);
		}
	}

	public override void Switch() {
		Debug.Log(Utils.GetFullName(gameObject)+" Switch");
		if(!isOpened) {
			if(!useAnim) {
				// The target lies along the door's right axis; with a collider extents.y of 2, the
				// mesh slides 3.5 units.
				pos1 = pos0 + transform.right * collider.bounds.extents.y * 1.75f;
				Debug.Log("going from "+pos0+" to "+pos1+" d="+Vector3.Distance(pos0, pos1)+" ext="+collider.bounds.extents);
			}
			else {
				GetComponentInChildren<Animation>().Play();
			}

			isOpened = true;
			SaveData.story[Utils.GetFullName(gameObject)] = "Open";
		}
	}

	void OnEnable() {
		if(SaveData.story.ContainsKey(Utils.GetFullName(gameObject)))
		{
			Switch();
		}
	}
}
