/*
 * A static toolbox for the game's scripts. It holds shared layer masks, physics probes that find
 * free spots or test blocked paths, line-of-sight checks, and prefab spawning that parents new
 * objects under a "dynamic" container. It also covers camera switching for cutscenes, hierarchy
 * walks that find tagged ancestors or levels, and IMGUI widgets with outlines and gamepad
 * selection. Smaller helpers handle time scaling, HSV colour conversion, Gaussian random numbers
 * and random item drops. Many lookups go by scene object name or tag, so renaming objects in a
 * scene can break them silently.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

using Object = UnityEngine.Object;

public class Utils
{
	public enum Language { French = 0, English = 1 }

    /// <summary>
    /// Level names used by other scripts; the array is public and can be changed at run time.
    /// </summary>
    public static string[] possibleLevels = new string[] { "thiefGuild", "zephyrIsland", "eagleIsland", "pirateWarehouse" };
	
	/// <summary>
	/// Bits 2 (Ignore Raycast), 18 (cast trigger) and 20, which most query masks below must skip;
	/// those masks are built as ~(baseMask | extras), meaning "all layers except these".
	/// </summary>
	private static LayerMask baseMask = 1 << 2 |
										1 << 18 |
										1 << 20;
	
	/// <summary>
	/// Single-layer masks (bit set) and plain layer indices (int) are kept side by side; a layer
	/// index must not be passed where a mask is expected, since 18 as a mask would mean layers 1
	/// and 4.
	/// </summary>
	public static LayerMask castTriggerLayer 	= 1 << 18;
	public static LayerMask waterMask			= 1 << 4;
	
	public static int overlayLayerNumber 		= 19;
	public static int ignoreRaycastLayerNumber 	= 2;
	public static int castTriggerLayerNumber 	= 18;
	
	/// <summary>
	/// Layers the camera ignores when testing what lies between it and its target.
	/// </summary>
	public static LayerMask cameraMask	= ~( 1 << 2 	/* IgnoreRaycast */ 	| 
											 1 << 8 	/* Player */			|
											 1 << 9 							|
											 1 << 10 							|
											 1 << 11 	/* Guard */				|
											 1 << 12 							|
											 1 << 13 							|
											 1 << 20);
											
	public static LayerMask utilsSafePlaceMask 				= ~baseMask;
	public static LayerMask tutorialSeeMask 				= ~(baseMask | 1 << 8);
	public static LayerMask iaShootMask						= ~(baseMask | 1 << 4 | 1 << 12 | 1 << 13 | 1 << 14);
	public static LayerMask iaPlayerVisibilityMask			= ~(baseMask | 1 << 4 | 1 << 11 | 1 << 12 | 1 << 13);
	public static LayerMask iaCheckSurroundingsDetectMask	= 1 << 11;
	public static LayerMask iaCheckSurroundingsVisibilityMask	= ~(baseMask | 1 << 4);
	public static LayerMask iaContactAwareMoveMask				= ~(baseMask | 1 << 11);
	
	public static LayerMask projectileMask 					= ~(baseMask | 1 << 12 | 1 << 14);
	public static LayerMask projectileFromGuardMask 		= ~(baseMask | 1 << 12 | 1 << 13 | 1 << 14);
	public static LayerMask guardMask						= 1 << 11;


	public static int playerLayerNumber						= 8;
	public static LayerMask playerMask						= 1 << 8;
	/// <summary>
	/// Base mask plus the player's own layer, so player casts never hit the player's own colliders.
	/// </summary>
	public static LayerMask playerBaseMask					= baseMask | 1 << 8;
	public static LayerMask playerContactMoveMask 			= ~(playerBaseMask | 1 << 4);
	public static LayerMask playerContactCrouchMask			= ~(playerBaseMask | 1 << 4 | 1 << 11 | 1 << 21 | 1 << 10);
	public static LayerMask playerCollisionFrameMask		= ~playerBaseMask;
	public static LayerMask playerAimMask					= ~playerBaseMask;
	public static LayerMask playerClimbMask					= ~playerBaseMask;
	public static LayerMask playerGrapleCastMask			= ~playerBaseMask;
	public static LayerMask playerClimbWaterTest			= 1 << 4;
	
	public static LayerMask turtleMoveMask					= ~(baseMask | 1 << 8 | 1 << 4);
	
	/// <summary>
	/// Positive mask: only layers 11, 15, 16 and 17 are included.
	/// </summary>
	public static LayerMask mapCullMask						= 1 << 11 | 1 << 15 | 1 << 16 | 1 << 17;

	public static LayerMask navGraphMask					= ~(baseMask | 1 << 4 | 1 << 8 | 1 << 10 | 1 << 11);
	
	public static int bossLayerNumber						= 21;
	
	public static int lavaLayerNumber						= 22;
	
	/// <summary>
	/// Paired offsets: index i gives pixel (outlineX[i], outlineY[i]), covering the four side and
	/// four corner neighbours used to draw text outlines.
	/// </summary>
	private static int[] outlineX = new int[] {0, 1, 0, -1, -1, 1, -1, 1};
	private static int[] outlineY = new int[] {-1, 0, 1, 0, -1, 1, 1, -1};

	/// <summary>
	/// Linear falloff: 1 at the camera, 0 at dMax or farther. Example: dMax 10, distance 4 gives
	/// (10-4)/10 = 0.6. With no main camera the distance is zero, so the result is 1.
	/// </summary>
	public static float PowerFromDistanceToCam(float dMax, Vector3 pos)
	{
		Vector3 camPos = pos;
		if(Camera.main != null) camPos = Camera.main.transform.position;
		Vector3 v = pos - camPos;
		return (dMax - Mathf.Clamp(v.magnitude, 0, dMax)) / dMax;
	}

	/// <summary>
	/// Moves a standing capsule step by step along direction until it no longer overlaps mask,
	/// making at most stepMax+1 checks. 'from' is the capsule's feet; the sphere centres sit radius
	/// above the feet and radius below the head, so the capsule spans exactly height. Returns true
	/// when a free spot was found; safePos is then its feet position, otherwise the feet of the
	/// last capsule tested.
	/// </summary>
	public static bool CapsuleBackCast(Vector3 from, Vector3 direction, float radius, float height, float step, int stepMax, out Vector3 safePos, LayerMask mask)
	{		
		safePos = Vector3.zero;
		direction.Normalize();
		Vector3 bottom = from + radius * Vector3.up;
		Vector3 top = bottom + (height - 2 * radius) * Vector3.up;
		bool found = true;
		while(found && stepMax >= 0) {
			found = Physics.CheckCapsule(bottom, top, radius, mask);
			// Debug line from feet to head, kept for 5 seconds.
			Debug.DrawLine(bottom - radius * Vector3.up, top + radius * Vector3.up, Color.white, 5);
			if(!found) break;
			bottom += step * direction;
			top = bottom + (height - 2 * radius) * Vector3.up;
			stepMax --;
		}
		
		safePos = bottom - radius * Vector3.up;
		
		return !found;
	}
	
	/// <summary>
	/// Sphere version of the step search; it returns found, so true here means the last sphere
	/// tested still overlapped, the opposite meaning of CapsuleBackCast's result.
	/// </summary>
	public static bool SphereBackCast(Vector3 from, Vector3 direction, float radius, float step, int stepMax, out Vector3 safePos, LayerMask mask)
	{		
		safePos = Vector3.zero;
		direction.Normalize();
		Vector3 center = from;
		bool found = true;
		while(found && stepMax >= 0) {
			found = Physics.CheckSphere(center, radius, mask);
			if(found) {
				center += step * direction;
				stepMax --;
			}
		}
		
		safePos = center;
		
		return found;
	}

	/// <summary>
	/// Sphere cast that also returns where the sphere's centre was at contact, pulled back 0.01
	/// along the cast so the centre sits just short of touching.
	/// </summary>
	public static bool RaySphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit contact, out Vector3 contactCenter, float distanceMax, LayerMask mask)
	{
		contactCenter = Vector3.zero;
		direction.Normalize();
		bool val = Physics.SphereCast(origin, radius, direction, out contact, distanceMax, mask);

		if (!val)
			return false;

		// Removes the along-axis part of the contact offset, leaving d, the contact point's
		// distance from the cast axis.
		Vector3 OMabs = contact.point - origin;
		OMabs -= Vector3.Dot(OMabs, direction) * direction;
		float d = OMabs.magnitude;
		
		// Pythagoras: the centre lies l = sqrt(r²-d²) behind the contact along the axis. Example:
		// r 1, d 0.6, contact 5 along the axis gives l 0.8 and a centre at 5-0.8-0.01 = 4.19. The
		// Max guards against d slightly above r from rounding.
		float l = Mathf.Sqrt(Mathf.Max(radius * radius - d * d, 0f));
		Vector3 center = origin + direction * (Vector3.Dot(contact.point - origin, direction) - l - 0.01f);
		
		contactCenter = center;
			
		return true;
	}
	
	/// <summary>
	/// Same centre computation as RaySphereCast, for an impact point the caller already has.
	/// </summary>
	public static Vector3 GetSphereCastCenter(Vector3 origin, float radius, Vector3 direction, Vector3 impact)
	{
		direction.Normalize();

		Vector3 OMabs = impact - origin;
		OMabs -= Vector3.Dot(OMabs, direction) * direction;
		float d = OMabs.magnitude;

		float ll = radius * radius - d * d;
		if(ll < 0) ll = 0;
		float l = Mathf.Sqrt(ll);
		Vector3 center = origin + direction * (Vector3.Dot(impact - origin, direction) - l - 0.01f);
		
		return center;
	}
	
	// we suppose lines are ortho
	public static bool CheckEdgeRaycast(Vector3 p1, Vector3 d1, Vector3 p2, Vector3 d2, LayerMask mask)
	{
		// c is the cosine between the two directions; x and y place the two points on lines
		// p1+x·d1 and p2+y·d2 whose midpoint is used as the corner of an L-shaped path.
		float c = Vector3.Dot(d1.normalized, d2.normalized);
		
		float a = Vector3.Dot(p2 - p1, d1.normalized);
		float b = Vector3.Dot(p2 - p1, d2.normalized);
				
		float x = (a - b * c) / (1 - c);
		float y = (b - a * c) / (1 - c);
				
		Vector3 middle = 0.5f * (p1 + x * d1 + p2 + y * d2);
		Vector3 direction1 = middle - p1;
		Vector3 direction2 = p2 - middle;
		
		DrawFrame(p1 + x * d1, Color.red, 2.0f);
		DrawFrame(p2 + y * d2, Color.blue, 2.0f);
		DrawFrame(middle, Color.magenta, 2.0f);
		
		// The path p1 to middle, then middle to p2, is clear only if neither raycast hits mask;
		// the colour frames mark the corner points for 2 seconds.
		bool cast = Physics.Raycast(p1, direction1, direction1.magnitude, mask);
		if(cast) return false;
		
		cast = Physics.Raycast(middle, direction2, direction2.magnitude, mask);
		if(cast) return false;
		
		return true;
	}
	
	// we suppose lines are ortho
	public static bool CheckOrthoRaycast(Vector3 p1, Vector3 d1, Vector3 p2, Vector3 d2, LayerMask mask)
	{		
		// For orthogonal unit directions the corner positions are the plain projections of p2-p1
		// onto each direction, so no cosine correction is applied.
		float a = Vector3.Dot(p2 - p1, d1.normalized);
		float b = Vector3.Dot(p2 - p1, d2.normalized);
				
		float x = a;
		float y = b;
				
		Vector3 middle = 0.5f * (p1 + x * d1 + p2 + y * d2);
		Vector3 direction1 = middle - p1;
		Vector3 direction2 = p2 - middle;
		
		DrawFrame(p1 + x * d1, Color.red, 2.0f);
		DrawFrame(p2 + y * d2, Color.blue, 2.0f);
		DrawFrame(middle, Color.magenta, 2.0f);
		
		bool cast = Physics.Raycast(p1, direction1, direction1.magnitude, mask);
		if(cast) return false;
		
		cast = Physics.Raycast(middle, direction2, direction2.magnitude, mask);
		if(cast) return false;
		
		return true;
	}
	
	/// <summary>
	/// Tests an L-shaped path from p1 to p2 split into h, the part along n1, and p, the part across
	/// it. When p2 lies on the n1 side, the path goes across first and then along n1; otherwise it
	/// goes along -n1 first and then across. Example: n1 up, p2 2 higher and 3 to the side: cast 3
	/// sideways at p1's height, then 2 up. True if no leg hits mask.
	/// </summary>
	public static bool CheckTrajectory(Vector3 p1, Vector3 n1, Vector3 p2, LayerMask mask)
	{		
		float h = Vector3.Dot(p2 - p1, n1.normalized);
		Vector3 p = p2 - p1 - h * n1.normalized;
		
		if(h > 0) {
			DrawFrame(p1, Color.red, 2.0f);
			DrawFrame(p1 + p, Color.magenta, 2.0f);
			DrawFrame(p2, Color.blue, 2.0f);
			
			// Zero-length legs are skipped rather than cast.
			if(p.magnitude > 0 && Physics.Raycast(p1, p, p.magnitude, mask)) return false;
			if(h != 0 && Physics.Raycast(p1 + p, n1, h, mask)) return false;
		}
		else {
			DrawFrame(p1, Color.red, 2.0f);
			DrawFrame(p1 + n1.normalized * h, Color.yellow, 2.0f);
			DrawFrame(p2, Color.green, 2.0f);
			if(h != 0 && Physics.Raycast(p1, -n1, -h, mask)) return false;
			if(p.magnitude != 0 && Physics.Raycast(p1 + n1.normalized * h, p, p.magnitude, mask)) return false;
		}
		
		return true;
	}
	
	public static void DrawFrame(Vector3 position, Color color, float time)
	{
		DrawFrame(position, color, time, 1);
	}
	
	public static void DrawFrame(Vector3 position, Color color, float time, float scale)
	{
		Debug.DrawLine(position + scale * Vector3.forward, position - scale * Vector3.forward, color, time);
		Debug.DrawLine(position + scale * Vector3.right, position - scale * Vector3.right, color, time);
		Debug.DrawLine(position + scale * Vector3.up, position - scale * Vector3.up, color, time);
	}
	
	/// <summary>
	/// True only when the target is in front of the camera and strictly inside the viewport, and a
	/// ray to a point 1.5 above its pivot first hits the target's own GameObject. A hit on one of
	/// the target's child colliders counts as blocked.
	/// </summary>
	public static bool CameraSees(GameObject mainCamera, Transform target, LayerMask mask)
	{
		Vector3 pos = mainCamera.camera.WorldToViewportPoint(target.position);
				
		if(pos.z > 0 && Mathf.Abs(pos.x - 0.5f) < 0.5f && Mathf.Abs(pos.y - 0.5f) < 0.5f) {
			Vector3 toTarget = target.position + 1.5f * Vector3.up - mainCamera.transform.position;
			RaycastHit hit;
			// The extra 0.5 lets the ray reach the target's collider when the aim point lies on or
			// slightly inside it.
			if(Physics.Raycast(mainCamera.transform.position, toTarget, out hit, toTarget.magnitude + 0.5f, mask)) {
				if(hit.collider.gameObject == target.gameObject) {
					return true;
				}
				else {
					return false;
				}
			}
			else {
				return false;
			}
		}
		
		return false;
	}
	
	public static bool IsTargetVisibleFrom(Transform source, Transform target)
	{
		return IsTargetVisibleFrom(source, target, Vector3.zero, Vector3.zero);
	}

	/// <summary>
	/// Same idea using the source's own axes instead of a camera: the unit direction's right and up
	/// components must each be under 0.5 (about 30 degrees), and the raycast uses all layers. Each
	/// failure path logs a message.
	/// </summary>
	public static bool IsTargetVisibleFrom(Transform source, Transform target, Vector3 sourceOffset, Vector3 targetOffset)
	{
		Vector3 toTarget = target.position + targetOffset - source.position - sourceOffset;
		Vector3 toTargetDir = toTarget.normalized;
		
		float x = Vector3.Dot(toTargetDir, source.right);
		float y = Vector3.Dot(toTargetDir, source.up);
		float z = Vector3.Dot(toTargetDir, source.forward);
		
		if(z > 0 && Mathf.Abs(x) < 0.5f && Mathf.Abs(y) < 0.5f) {
			RaycastHit hit;
			if(Physics.Raycast(source.position + sourceOffset, toTarget, out hit, toTarget.magnitude + 0.5f)) {
				if(hit.collider.gameObject == target.gameObject) {
					return true;
				}
				else {
					Debug.Log("bad hit " + hit.collider.gameObject);
					return false;
				}
			}
			else {
				Debug.Log("no hit");
				return false;
			}
		}
		Debug.Log("pouet " + x + y + z);
		return false;
	}
	

	public static GameObject Instantiate(string prefabName, string frameName)
	{
		return Instantiate(prefabName, frameName, string.Empty);
	}
	
	/// <summary>
	/// Spawns a Resources prefab at a named scene object's position and rotation. An empty
	/// parentName, or a parent that cannot be found, leaves the object at scene root. Unlike the
	/// overloads below, it never uses the dynamic container. The frame must exist, because its
	/// transform is read without a check.
	/// </summary>
	public static GameObject Instantiate(string prefabName, string frameName, string parentName)
	{
		Transform frame = GameObject.Find(frameName).transform;

		GameObject g = (GameObject)Object.Instantiate(Resources.Load(prefabName), frame.position, frame.rotation);
		if(parentName != string.Empty) {
			GameObject go = GameObject.Find(parentName);
			if(go != null) {
				g.transform.parent = go.transform;
			}
		}
		return g;
	}
	
	/// <summary>
	/// These overloads all place the new object under the "dynamic" container, which is created if
	/// absent.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion orientation)
	{
		GameObject g = (GameObject)Object.Instantiate(Resources.Load(prefabName), position, orientation);
		g.transform.parent = GetDynamicTransform();
		
		return g;
	}
	
	public static GameObject Instantiate(string prefabName)
	{
		GameObject g = (GameObject)Object.Instantiate(Resources.Load(prefabName), Vector3.zero, Quaternion.identity);
		g.transform.parent = GetDynamicTransform();
		
		return g;
	}
	
	public static GameObject Instantiate(Object o, Vector3 position, Quaternion orientation)
	{
		GameObject g = (GameObject)Object.Instantiate(o, position, orientation);
		g.transform.parent = GetDynamicTransform();
		
		return g;
	}
	
	public static GameObject Instantiate(Object o)
	{
		GameObject g = (GameObject)Object.Instantiate(o, Vector3.zero, Quaternion.identity);
		g.transform.parent = GetDynamicTransform();
		
		return g;
	}
	
	/// <summary>
	/// Coroutine that puts the player back on their last ground position behind a fade. Time runs
	/// at half speed during the fade out, and WaitForSeconds counts scaled time, so a fadeLength of
	/// 1 lasts about 2 real seconds. Normal speed returns before the player is moved.
	/// </summary>
	public static IEnumerator BackUp()
	{
		// slow down!
		TimeScale(0.5f);
		
		// fadeout
		FadeScreenManager fade = FadeScreenManager.Get();
		fade.FadeOut();
		yield return new WaitForSeconds(fade.fadeLength);
		
		// set back to normal speed
		TimeScale(1.0f);
		
		// reset pos/rot
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		Vector3 pos = player.GetComponent<MainCharacterControl>().GetLastGroundPosition();
		Quaternion rot = player.GetComponent<MainCharacterControl>().GetLastGroundRotation();
		player.GetComponent<MainCharacterControl>().SetPosition(pos, rot);
		
		// fadein
		fade.FadeIn();
	}

	
	/// <summary>
	/// Scales the physics step with the time scale so physics keeps 50 steps per real second.
	/// Example: 0.5 gives 0.01.
	/// </summary>
	public static void TimeScale(float f)
	{
		Time.timeScale = f;
		Time.fixedDeltaTime = 0.02f * Time.timeScale;
	}
	
	
	/// <summary>
	/// Builds the hierarchy path recursively, for example "level/room/door".
	/// </summary>
	public static string GetFullName(GameObject go)
	{
		if(!go.transform.parent) return go.name;
		return Utils.GetFullName(go.transform.parent.gameObject) + "/" + go.name;
	}
	
	/// <summary>
	/// Example: 3725.9 floors to 3725, which gives 1:02:05. Hours are not padded.
	/// </summary>
	public static string FormatSeconds(float seconds)
	{
        int i = Mathf.FloorToInt (seconds);
        int s = i % 60;
        int m = (i % 3600) / 60;
        int h = i / 3600;
        return h.ToString() + ":" + m.ToString("00") + ":" + s.ToString("00");
	}
	
	public static void MoveAtFrame(GameObject go, string frameName)
	{
		Transform frame = GameObject.Find(frameName).transform;
		go.transform.position = frame.position;
		go.transform.rotation = frame.rotation;
	}
	
	/// <summary>
	/// The camera looks along the frame's negative X axis, with the frame's Y axis as up.
	/// </summary>
	public static void MoveCameraAtFrame(Camera c, string cameraFrame)
	{
		Transform frame = GameObject.Find(cameraFrame).transform;

		c.transform.position = frame.position;
		c.transform.LookAt(frame.position - frame.right, frame.up);
	}
	
	public static void MoveCameraAtFrame(Camera c, Transform t)
	{
		if(t != null) {
			c.transform.position = t.position;
			c.transform.LookAt(t.position - t.right, t.up);
		}
		else {
			Debug.LogError("camera frame doesn't exist");
		}
	}
	
	/// <summary>
	/// Snaps the child onto the bone's origin and turns it so its forward is the bone's right and
	/// its up is the bone's forward.
	/// </summary>
	public static void SetBoneParent(Transform child, Transform parentBone)
	{
		child.parent = parentBone;

		child.localPosition = Vector3.zero;
		child.rotation = Quaternion.LookRotation(parentBone.right, parentBone.forward);
	}
	
	/// <summary>
	/// Takes the first enabled camera, but an enabled camera tagged MainCamera overrides it.
	/// Returns null when no camera is enabled.
	/// </summary>
	public static GameObject GetActiveCamera()
	{
		GameObject o = null;
		
		foreach(Camera c in Camera.allCameras) {
			if(c.enabled && o == null) o = c.gameObject;
			if(c.enabled && c.tag == "MainCamera") o = c.gameObject;
		}
		
		return o;
	}
	
	/// <summary>
	/// Order matters: every camera, its listener and its direct children are turned off first, then
	/// the chosen camera, its direct children and any cameras beneath it are turned back on, so the
	/// chosen one always wins. Keeping a single listener enabled avoids several competing audio
	/// listeners.
	/// </summary>
	public static void SetActiveCamera(Camera camera)
	{
		foreach(Camera c in Camera.allCameras) {
			c.camera.enabled = false;
			if(c.GetComponent<AudioListener>()) c.GetComponent<AudioListener>().enabled = false;
						
			foreach(Transform t in c.transform) {
				t.gameObject.SetActive(false);
			}
		}
		
		camera.enabled = true;
		foreach(Transform t in camera.transform) {
			t.gameObject.SetActive(true);
		}
		
		foreach(Camera c in camera.GetComponentsInChildren<Camera>()) {
			c.enabled = true;
		}

		if(camera.GetComponent<AudioListener>()) camera.GetComponent<AudioListener>().enabled = true;
	}
	
	public static GameObject GetMainCamera()
	{
		Debug.Log("Get Main Cam");
		return GameObject.FindGameObjectWithTag("MainCamera");
	}
	
	/// <summary>
	/// Reuses a camera tagged CutsceneCamera, otherwise spawns the prefab under the dynamic
	/// container.
	/// </summary>
	public static GameObject GetCutsceneCamera()
	{
		GameObject gmc = GameObject.FindGameObjectWithTag("CutsceneCamera");
		if(gmc != null) return gmc;
		else return Instantiate("Prefabs/Utils/cutsceneCamera");
	}
	
	/// <summary>
	/// An empty frame name does nothing and returns null. The camera's animation is stopped first
	/// so it cannot override the new placement.
	/// </summary>
	public static GameObject SetCutsceneCameraAtFrame(string frameName)
	{
		GameObject gmc = null;
		if(frameName != string.Empty) {
			gmc = GetCutsceneCamera();
			gmc.animation.Stop();
			MoveCameraAtFrame(gmc.camera, frameName);
			SetActiveCamera(gmc.camera);
		}
		return gmc;
	}
	
	public static GameObject SetCutsceneCameraAtFrame(Transform t)
	{
		GameObject gmc = null;
		if(t != null) {
			gmc = GetCutsceneCamera();
			gmc.animation.Stop();
			MoveCameraAtFrame(gmc.camera, t);
			SetActiveCamera(gmc.camera);
		}
		return gmc;
	}
	
	
	/// <summary>
	/// Find-or-create by name; a created object is empty and sits at scene root.
	/// </summary>
	public static GameObject GetObject(string name)
	{
		GameObject go = GameObject.Find(name);
		if(go) {
			return go;
		}
		else {
			go = new GameObject(name);
		}
		return go;
	}

	public static Transform GetDynamicTransform()
	{
		return GetObject("dynamic").transform;
	}
	
	/// <summary>
	/// Container named level + "Dynamic", the suffix GetLevelOf removes again.
	/// </summary>
	public static Transform GetDynamicTransform(string level)
	{
		return GetObject(level + "Dynamic").transform;
	}
	
	/// <summary>
	/// Depth-first search that includes current itself and returns the first matching name, or
	/// null.
	/// </summary>
	public static Transform FindTransform(Transform current, string name)
	{
		if(current.name == name) return current;
		
		for(int i = 0; i < current.childCount; i ++) {
			Transform t = Utils.FindTransform(current.GetChild(i), name);
			if(t != null) return t;
		}
		
		return null;
	}
	
	/// <summary>
	/// These "tags" are empty child objects named after the tag, not Unity tags, so an object can
	/// carry many. AddTag does nothing when the child already exists.
	/// </summary>
	public static void AddTag(GameObject g, string tag)
	{
		if(g.transform.Find(tag) == null) {
			GameObject go = new GameObject(tag);
			go.transform.parent = g.transform;
		}
	}
	
	public static bool HasTag(GameObject g, string tag)
	{
		return g.transform.Find(tag) != null;
	}
	
	/// <summary>
	/// Checks the root first as a shortcut, then walks up from o to the nearest ancestor tagged
	/// Player. Returns null if none is found.
	/// </summary>
	public static GameObject GetPlayer(GameObject o)
	{
		Transform here = o.transform.root;
		if(here.CompareTag("Player")) return here.gameObject;
		
		while(!o.CompareTag("Player") && o.transform.parent) {
			o = o.transform.parent.gameObject;
		}
		
		if(o.CompareTag("Player")) return o;
		return null;
	}
	
	public static GameObject GetGuard(GameObject o)
	{
		while(!o.CompareTag("Guard") && o.transform.parent) {
			o = o.transform.parent.gameObject;
		}
		
		if(o.CompareTag("Guard")) return o;
		return null;
	}
	
	public static GameObject GetSpecificUpperTaggedObject(GameObject o, string tag)
	{
		while(!o.CompareTag(tag) && o.transform.parent) {
			o = o.transform.parent.gameObject;
		}
		
		if(o.CompareTag(tag)) return o;
		return null;
	}
	
	/// <summary>
	/// Returns the nearest object, o itself or an ancestor, whose tag is not "Untagged"; if all are
	/// untagged it returns the root, never null.
	/// </summary>
	public static GameObject GetUpperTaggedObject(GameObject o)
	{
		while(o.tag == "Untagged" && o.transform.parent) {
			o = o.transform.parent.gameObject;
		}
		
		return o;
	}
	
	/// <summary>
	/// Nearest object upward, o included, that has a CharacterController, or null.
	/// </summary>
	public static GameObject GetUpperCharacterObject(GameObject o)
	{
		while(!o.GetComponent<CharacterController>() && o.transform.parent) {
			o = o.transform.parent.gameObject;
		}
		
		if(o.GetComponent<CharacterController>()) return o;
		return null;
	}
	
	public static string UpperTag(GameObject o)
	{
		while(o.tag == "Untagged" && o.transform.parent) {
			o = o.transform.parent.gameObject;
		}
		
		return o.tag;
	}
	
	public static GameObject GetTopParent(GameObject o)
	{
		if(o.transform.parent == null) return o;
		
		return GetTopParent(o.transform.parent.gameObject);
	}

	/// <summary>
	/// Picks the Level-tagged object whose pivot is closest to the player, skipping helper objects
	/// whose names contain Generated, Colliders or Tmp, and the one named loadingZones. Returns an
	/// empty string when there is no player or nothing lies within 100000 units.
	/// </summary>
	public static string GetCurrentLevel()
	{
		GameObject go = GameObject.FindGameObjectWithTag("Player");
		GameObject[] gos = GameObject.FindGameObjectsWithTag("Level");
		
		if(!go) return string.Empty;

		string level = string.Empty;
		Vector3 pos = go.transform.position;
		float dmin = 100000;
		foreach(GameObject o in gos) {
			if(o.name.Contains("Generated")
			|| o.name.Contains("Colliders")
			|| o.name.Contains("Tmp")) continue;
			float d = Vector3.Distance(o.transform.position, pos);
			if(d < dmin && o.name != "loadingZones") {
				dmin = d;
				level = o.name;
			}
		}
		
		return level;
	}
	
	/// <summary>
	/// Defaults to true when there is no player or no Zone-tagged object; otherwise the closest
	/// zone's needsMap flag decides.
	/// </summary>
	public static bool CurrentLevelNeedsMap()
	{
		GameObject go = GameObject.FindGameObjectWithTag("Player");
		GameObject[] gos = GameObject.FindGameObjectsWithTag("Zone");

		if(!go || gos.Length == 0) return true;

		GameObject closestZone = null;
		Vector3 pos = go.transform.position;
		float dmin = 100000;
		foreach(GameObject o in gos) {
			float d = Vector3.Distance(o.transform.position, pos);
			if(d < dmin) {
				dmin = d;
				closestZone = o;
			}
		}
		
		return closestZone.GetComponent<Zone>().needsMap;
	}
	
	/// <summary>
	/// Strips a level container suffix from the top parent's name. Example: "eagleIslandGenerated"
	/// becomes "eagleIsland".
	/// </summary>
	public static string GetLevelOf(GameObject g)
	{
		GameObject go = GetTopParent(g);
		if(go.name.Contains("Generated")) {
			return go.name.Substring(0, go.name.Length - "Generated".Length);
		}
		
		if(go.name.Contains("Colliders")) {
			return go.name.Substring(0, go.name.Length - "Colliders".Length);
		}

		if(go.name.Contains("Dynamic")) {
			return go.name.Substring(0, go.name.Length - "Dynamic".Length);
		}

		return go.name;
	}
	
	/// <summary>
	/// Substring test on the root name, so "eagleIslandColliders" counts as being in "eagleIsland".
	/// </summary>
	public static bool IsInLevel(GameObject g, string level)
	{
		return g.transform.root.name.Contains(level);
	}
	
	/// <summary>
	/// Starts from the first collider's bounds and grows them by every non-trigger collider,
	/// warning about any wider than 1000 units across.
	/// </summary>
	public static Bounds GetSceneBounds()
	{
		Collider[] colliders = (Object.FindObjectsOfType(typeof(Collider)) as Collider[]);
		Bounds bounds = colliders[0].bounds;
		foreach(Collider c in colliders) {
			if(!c.isTrigger) {
				if(c.bounds.size.magnitude > 1000) Debug.LogWarning(Utils.GetFullName(c.gameObject) + " is very big");
				bounds.Encapsulate(c.bounds);
			}
		}
		return bounds;
	}
	
	/// <summary>
	/// Draws the text eight times in black (keeping the original alpha), one pixel off in each
	/// direction, then once in the original colour on top. The skin colour is restored before the
	/// last draw.
	/// </summary>
	public static void OutlinedLabel(Rect r, string label)
	{
		Rect temp;
		
		Color c = GUI.skin.label.normal.textColor;
		
		GUI.skin.label.normal.textColor = new Color(0, 0, 0, c.a);
		for(int i = 0; i < outlineX.Length; i ++) {
			temp = new Rect(r.x + outlineX[i], r.y + outlineY[i], r.width, r.height);
			GUI.Label(temp, label);
		}
		GUI.skin.label.normal.textColor = c;
		GUI.Label(r, label);
	}
	
	public static void OutlinedLabel(Rect r, string label, GUIStyle style)
	{
		Rect temp;
		
		Color c = style.normal.textColor;
		
		style.normal.textColor = new Color(0, 0, 0, c.a);
		for(int i = 0; i < outlineX.Length; i ++) {
			temp = new Rect(r.x + outlineX[i], r.y + outlineY[i], r.width, r.height);
			GUI.Label(temp, label, style);
		}
		style.normal.textColor = c;
		GUI.Label(r, label, style);
	}
	
	/// <summary>
	/// Draws a text-less button, then an outlined label using the button's alignment and font size.
	/// The label skin settings are put back afterwards.
	/// </summary>
	public static bool OutlinedButton(Rect r, string label)
	{
		bool b = GUI.Button(r, string.Empty);
		TextAnchor anchor = GUI.skin.label.alignment;
		int i = GUI.skin.label.fontSize;
		GUI.skin.label.alignment = GUI.skin.button.alignment;
		GUI.skin.label.fontSize = GUI.skin.button.fontSize;
		OutlinedLabel(r, label);
		GUI.skin.label.alignment = anchor;
		GUI.skin.label.fontSize = i;
		return b;
	}
	
	public static bool PadButton(Rect r, string label)
	{
		return PadButton(r, label, 0, 0, false);
	}

	public static bool PadButton(Rect r, string label, int id, int padSelect)
	{
		return PadButton(r, label, id, padSelect, false);
	}

	/// <summary>
	/// Gamepad-aware button: the entry whose id equals padSelect gets the hover style and counts as
	/// clicked when padClick is true, as well as on a mouse click.
	/// </summary>
	public static bool PadButton(Rect r, string label, int id, int padSelect, bool padClick)
	{
		bool isSelected = id == padSelect;

		bool clicked = GUI.Button(r, label, isSelected ? GUI.skin.GetStyle("PadHoverButton") : GUI.skin.GetStyle("PadButton"));
		
		return clicked || (isSelected && padClick);
	}

	/// <summary>
	/// Returns true when the toggle was clicked or pad-pressed, not the new toggle value, so the
	/// caller must flip the value itself.
	/// </summary>
	public static bool PadToggle(Rect r, bool toggle, string label, int id, int padSelect, bool padClick)
	{
		bool isSelected = id == padSelect;
		
		bool clicked = GUI.Toggle(r, toggle, label, isSelected ? GUI.skin.GetStyle("PadHoverButton") : GUI.skin.GetStyle("PadButton")) != toggle;
		
		return clicked || (isSelected && padClick);
	}
	
	/// <summary>
	/// Sets each vertex normal to the normalised sum of the unit normals of the triangles that use
	/// that vertex index, so every face counts equally whatever its area. Vertices that are split,
	/// sharing a position but not an index, are not merged. A vertex used by no triangle ends with
	/// a zero normal.
	/// </summary>
	public static void SmoothNormals(GameObject g)
	{
		Debug.Log("Smoothing " + g.name);
		Mesh mesh = g.GetComponent<MeshFilter>().mesh;
		Vector3[] newNormals = mesh.normals;
		Vector3[] vertices = mesh.vertices;

		List<Vector3>[] faceNormals = new List<Vector3>[mesh.vertexCount];

		for(int i = 0; i < faceNormals.Length; i ++) {
			faceNormals[i] = new List<Vector3>();
		}
		int[] triangles = mesh.triangles;
		
		for(int i = 0; i < triangles.Length; i += 3) {
			Vector3 fn = Vector3.Cross(vertices[triangles[i + 0]] - vertices[triangles[i + 1]], vertices[triangles[i + 0]] - vertices[triangles[i + 2]]).normalized;
			faceNormals[triangles[i + 0]].Add(fn);
			faceNormals[triangles[i + 1]].Add(fn);
			faceNormals[triangles[i + 2]].Add(fn);
		}
		
		for(int i = 0; i < faceNormals.Length; i ++) {
			newNormals[i] = Vector3.zero;
			float c = faceNormals[i].Count;
			for(int j = 0; j < c; j ++) {
				newNormals[i] += faceNormals[i][j];
			}
			newNormals[i].Normalize();
		}
		mesh.normals = newNormals;
	}

	public static Color ColorFromHSV(float h, float s, float v, float a = 1)
	{
		// no saturation, we can return the value across the whole spectrum.
		if (s == 0)
		{
			return new Color(v, v, v, a);
		}
		 
		// which chunk of the rainbow are we in?
		float sectorPos = h / 60.0F;
		// h is in degrees with 60 per sector; the modulo makes 360 fall back into sector 0.
		// Example: h 90, s 1, v 1 gives sector 1, fraction 0.5, q 0.5, p 0, so the colour is (0.5,
		// 1, 0).
		int sectorNumber = (int)(sectorPos) % 6;
 		 
		// get the fractional part of the sector.
		// that is, where are we in this sector?
		float fractionalSector = sectorPos - sectorNumber;
		 
		// calculate values for the three axes of the color.
		float p = v * (1.0f - s);
		float q = v * (1.0f - (s * fractionalSector));
		float t = v * (1.0f - (s * (1.0f - fractionalSector)));
		 
		// assign the fractional colors to r, g, and b
		// based on the sector the angle is in.
		Color color = new Color(0, 0, 0, a);
		switch (sectorNumber)
		{
		case 0:
		    color.r = v;
		    color.g = t;
		    color.b = p;
		    break;
		case 1:
		    color.r = q;
		    color.g = v;
		    color.b = p;
		    break;
		case 2:
		    color.r = p;
		    color.g = v;
		    color.b = t;
		    break;
		case 3:
		    color.r = p;
		    color.g = q;
		    color.b = v;
		    break;
		case 4:
		    color.r = t;
		    color.g = p;
		    color.b = v;
		    break;
		default:	// case 5:
		    color.r = v;
		    color.g = p;
		    color.b = q;
		    break;
		}
		return color;
	}

	// Given a color (r, g, b), produces the HSV color
    // (h, s, v).
    public static void ColorToHSV(Color color, out float h, out float s, out float v)
    {
      float colorMin = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
      float colorMax = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
      float delta = colorMax - colorMin;
 
      v = colorMax;
      if (!Mathf.Approximately (colorMax, 0.0f)) {
        s = delta / colorMax;
      }
      else {
        s = 0.0f;
        h = -1;
        return;
      }
 
      if (Mathf.Approximately (colorMin, colorMax)) {
        v = colorMax;
        s = 0.0f;
        h = -1;
        return;
      }
 
      if (color.r == colorMax) {
        h = (color.g - color.b) / delta;
      }
      else if (color.g == colorMax) {
        h = 2 + (color.b - color.r) / delta;
      }
      else {
        h = 4 + (color.r - color.g) / delta;
      }
      h = h * 60;
      if (h < 0) {
        h = h + 360;
      }
    }
	
	
	/// <summary>
	/// Marsaglia polar method: picks a random point in the unit disc, rejecting points outside it,
	/// and scales its x to give a standard normal sample with mean 0 and deviation 1.
	/// </summary>
	public static double GaussianRandomRange()
	{
		double a;
	    double b;
	    double c;
		double r;
		
		do {
			a = 2d * UnityEngine.Random.value - 1d;
			b = 2d * UnityEngine.Random.value - 1d;
			c = a * a + b * b;
		} while(c >= 1d);
		r = Math.Sqrt((-2 * Math.Log(c)) / c);
		
		return a * r;
	}
	
	/// <summary>
	/// Clamps to ±3 deviations before scaling. Example: mean 10 and sigma 2 always give a value
	/// between 4 and 16.
	/// </summary>
	public static double GaussianRandomRange(double mean, double sigma)
	{
		double v = GaussianRandomRange();
		if(v < -3) v = -3;
		if(v > 3) v = 3;
		return			  v * sigma + mean;
	}
	
	public static void GenerateItem(Vector3 position)
	{
		// The integer Range excludes its upper bound, so i is 0 to 4. A value of 4 drops nothing,
		// and arrows or bombs drop only when the hero has them enabled.
		int i = UnityEngine.Random.Range(0, 5);

		GameObject g = null;
				
		if(i == 0 && SaveData.hero.items[(int)ItemName.Arrow].enabled)						g = Instantiate("Prefabs/Items/arrows", position + Vector3.up * 0.5f, Quaternion.identity);
		if(i == 1 && SaveData.hero.items[(int)ItemName.Bomb].enabled)						g = Instantiate("Prefabs/Items/bombItem", position + Vector3.up * 0.5f, Quaternion.identity);
		if(i == 2)															g = Instantiate("Prefabs/Items/magnetiteItem", position + Vector3.up * 0.5f, Quaternion.identity);
		if(i == 3)															g = Instantiate("Prefabs/Items/apple", position + Vector3.up * 0.5f, Quaternion.identity);
		
		// Tosses the drop upward with a random sideways speed of up to 3 per axis.
		if(g) {
			g.rigidbody.velocity = new Vector3(UnityEngine.Random.Range(-3.0f, 3.0f), 3, UnityEngine.Random.Range(-3.0f, 3.0f));
			g.GetComponent<PickableItem>().registerDestruction = false;
		}
	}
}

/// <summary>
/// Extension forms of two Utils helpers, so they can be called as go.GetTopParent().
/// </summary>
public static class GameObjectExtensions
{
	public static GameObject GetTopParent(this GameObject o)
	{
		return Utils.GetTopParent(o);
	}

	public static GameObject GetUpperTaggedObject(this GameObject o)
	{
		return Utils.GetUpperTaggedObject(o);
	}
}
