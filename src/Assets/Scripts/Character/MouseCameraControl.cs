/*
 * Orbits a camera around the object tagged Player. The mouse axes turn yaw and a clamped pitch,
 * and Place sets the camera behind a point raised by height above the target, pulled in when a ray
 * hits and reporting closeness in proximityFactor. UpdateCamera does this for one frame, eases the
 * field of view toward a timed goal from SetFov and adds a fading shake from SetBuzz.
 * TakeScreenshot copies the finished frame into screenShot.
 */
using UnityEngine;
using System.Collections;

public class MouseCameraControl : MonoBehaviour
{
	public float distance = 6f;
	public float height = 1.5f;
	public float minDistance = 0.5f;
	public float fadeDistance = 1.5f;
	public float sensitivity = 3f;
	public float pitchMin = -30f;
	public float pitchMax = 70f;
	public float defaultPitch = 15f;
	public float defaultFov = 60f;
	public float proximityFactor = 1f;
	public Texture2D screenShot = null;

	private float yaw = 0f;
	private float pitch = 15f;
	private float buzzPower = 0f;
	private float buzzLength = 0f;
	private float buzzTime = 0f;
	private float fovGoal = 60f;
	private float fovTime = 0f;

	void Awake()
	{
		pitch = defaultPitch;
		if (screenShot == null)
			screenShot = new Texture2D(Screen.width, Screen.height);
	}

	private Transform GetTarget()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player == null)
			return null;
		return player.transform;
	}

	public void InitPosition()
	{
		Transform target = GetTarget();
		if (target == null)
			return;
		yaw = target.eulerAngles.y;
		pitch = defaultPitch;
		Place(target);
	}

	public void UpdateCamera()
	{
		Transform target = GetTarget();
		if (target == null)
			return;
		yaw += Input.GetAxis("Mouse X") * sensitivity;
		pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * sensitivity, pitchMin, pitchMax);

		buzzTime += Time.deltaTime;
		fovTime -= Time.deltaTime;
		if (camera != null)
			camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, fovTime > 0f ? fovGoal : defaultFov, Mathf.Min(1f, Time.deltaTime * 5f));

		Place(target);

		if (buzzTime < buzzLength)
			transform.position += Random.insideUnitSphere * buzzPower * (1f - buzzTime / buzzLength);
	}

	private void Place(Transform target)
	{
		Vector3 eye = target.position + Vector3.up * height;
		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
		Vector3 back = rotation * -Vector3.forward;
		float d = distance;
		RaycastHit hit;
		if (Physics.Raycast(eye, back, out hit, distance, Utils.cameraMask))
			d = Mathf.Max(hit.distance - 0.2f, 0f);
		transform.position = eye + back * d;
		transform.rotation = rotation;
		// With minDistance 0.5 and fadeDistance 1.5, d = 1.25 gives 0.5, and any d of 2 or more
		// gives 1.
		proximityFactor = Mathf.Clamp((d - minDistance) / fadeDistance, 0f, 1f);
	}

	public void SetFov(float fov, float time)
	{
		fovGoal = fov;
		fovTime = time;
	}

	public void SetBuzz(float power, float length)
	{
		// A weaker buzz is dropped while the current one is stronger: power 1, length 2, at time 1
		// leaves 0.5, so SetBuzz(0.4, …) does nothing.
		if (buzzTime < buzzLength && buzzPower * (1f - buzzTime / buzzLength) > power)
			return;
		buzzPower = power;
		buzzLength = length;
		buzzTime = 0f;
	}

	public void SetBlur(float b)
	{
	}

	public void TakeScreenshot()
	{
		StartCoroutine(CaptureScreen());
	}

	private IEnumerator CaptureScreen()
	{
		// Waiting for the end of the frame lets ReadPixels read the finished image.
		yield return new WaitForEndOfFrame();
		if (screenShot != null)
			Destroy(screenShot);
		screenShot = new Texture2D(Screen.width, Screen.height);
		screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenShot.Apply();
	}
}
