/*
 * Builds a hidden top-down orthographic camera that renders the map into a render texture with a
 * replacement shader. The camera is disabled and is drawn manually in Update, only while the link
 * menu shows the map. It draws in full only when the level is explored or needs no map and the
 * view is local. Objects tagged MapFloor, sorted by height, set the near and far clip planes so
 * only the selected floor's slice is drawn; ChangeMapFloor cycles through the floors and
 * IsInCurrentFloor tests positions against the same slice.
 */
using UnityEngine;

public class MapCamera : MonoBehaviour
{	
	public Shader mapShader;
	GameObject mapCamera;
	RenderTexture texture;
	GameObject player;
	GameObject[] mapFloors;
	
	int mapFloor;
	[HideInInspector]
	public bool localView = true;
	
	public Camera GetCamera ()
	{
		return mapCamera.camera;
	}
	
	void Awake ()
	{
		texture = new RenderTexture(4096 / 2, 2048 / 2, 16);
		

		
		mapCamera = new GameObject ();
		mapCamera.AddComponent<Camera> ();
		mapCamera.camera.isOrthoGraphic = true;
		mapCamera.camera.orthographicSize = 15.0f;
		mapCamera.camera.useOcclusionCulling = false;
		
	
		mapCamera.camera.targetTexture = texture;
		
		mapCamera.AddComponent<DontDestroyOnLoad> ();
		mapCamera.transform.rotation = Quaternion.Euler (90, 0, 0);
		mapCamera.transform.position = new Vector3 (0, 1000, 0);
		mapCamera.camera.nearClipPlane = 1;
		mapCamera.camera.farClipPlane = 999.9f;
		mapCamera.camera.clearFlags = CameraClearFlags.SolidColor;
		mapCamera.camera.backgroundColor = new Color (0, 0, 0, 0.5f);
		// Kept disabled so it never renders on its own; Update calls RenderWithShader itself.
		mapCamera.camera.enabled = false;

		mapCamera.camera.SetReplacementShader (mapShader, string.Empty);
		
		mapFloor = 0;
		// Needs the camera at y = 1000, set above, because the clip distances are measured from
		// it.
		UpdateClipPlanes ();


	}
	
	void UpdateClipPlanes ()
	{
		mapFloors = GameObject.FindGameObjectsWithTag ("MapFloor");
		// Resets the index when a newly loaded level has fewer floors.
		if (mapFloor >= mapFloors.Length)
			mapFloor = 0;
		mapCamera.camera.nearClipPlane = 1.0f;
		mapCamera.camera.farClipPlane = 999.9f;
		if (mapFloors.Length > 1) {
			
			System.Array.Sort (mapFloors, delegate(GameObject o1, GameObject o2) {
				return o1.transform.position.y.CompareTo (o2.transform.position.y);
			});
			
			// Distances are measured down from the camera: with the camera at 1000, floors at y 0
			// and 10 and floor 0 selected, far is 1000 and near is 990.1, so only y between 0 and
			// 9.9 is drawn.
			mapCamera.camera.farClipPlane =
				mapCamera.camera.transform.position.y - mapFloors [mapFloor].transform.position.y;
			if (mapFloor + 1 < mapFloors.Length)
				mapCamera.camera.nearClipPlane =  mapCamera.camera.transform.position.y- mapFloors [mapFloor + 1].transform.position.y + 0.1f;
			else
				mapCamera.camera.nearClipPlane = 1.0f;
			Debug.Log ("Update Clip " + mapFloor + " : " + mapCamera.camera.nearClipPlane + " to " +
				mapCamera.camera.farClipPlane);
		}
			
		
	}
	
	public void ChangeMapFloor ()
	{
		if (mapFloors.Length > 0) {
			// Wraps to the lowest floor after the highest; the guard keeps the modulo from
			// dividing by zero.
			mapFloor = (mapFloor + 1) % (mapFloors.Length);
			UpdateClipPlanes ();
		}
	}
	
	public int GetFloor ()
	{
		return mapFloor;
	}
	
	public int GetFloorsTotal ()
	{
		return mapFloors.Length;
	}
	
	public string GetMapFloorName ()
	{
		return mapFloors [mapFloor].name;
	}
	
	public bool IsInCurrentFloor (Vector3 pos)
	{	
		// With zero or one floor every position counts; the top floor has no upper bound.
		if (mapFloors.Length <=1)	
			return true;
			
		if (mapFloor < mapFloors.Length - 1)
			return pos.y > mapFloors [mapFloor].transform.position.y &&
				pos.y < mapFloors [mapFloor + 1].transform.position.y;
		return pos.y > mapFloors [mapFloor].transform.position.y;
	}
	
	void Update ()
	{
		if (!player) {
			player = GameObject.FindGameObjectWithTag ("Player");
		}
		if (!player) {
			return;
		}
		
		if (GameManager.GetInGameState() == GameManager.InGameState.LinkMenu
		    && SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Map) {
			float change = -Input.GetAxis ("Mouse ScrollWheel") * 2;
			if (Input.GetButtonDown ("Jump"))
				change = -1.0f;
			
			if (Input.GetButtonDown ("Block"))
				change = 1.0f;
			
			// The factor is 1 + change / 2: Jump halves the size (zoom in), Block multiplies it by
			// 1.5, and a scroll of 0.1 gives 0.9.
			mapCamera.camera.orthographicSize *= (change + 3) / 2 - 0.5f;
			// Indoors the size is capped at 1000, so the world view below can never be reached.
			if (!DayManager.Get().outside)
				mapCamera.camera.orthographicSize = Mathf.Clamp (mapCamera.camera.orthographicSize, 5.0f, 1000);
			
			// Past 1000 switches to the world view, which is re-centred on the player and not
			// rendered in full.
			if (mapCamera.camera.orthographicSize > 1000) {
				localView = false;
				mapCamera.camera.orthographicSize = Mathf.Clamp (mapCamera.camera.orthographicSize, 1000, 10000);
				mapCamera.transform.position = new Vector3 (player.transform.position.x, 1000, player.transform.position.z);
			} else if (mapCamera.camera.orthographicSize <= 1000) {
				localView = true;
				mapCamera.camera.orthographicSize = Mathf.Clamp (mapCamera.camera.orthographicSize, 5.0f, 1000);
			}
		} else {
			mapCamera.transform.position = new Vector3 (player.transform.position.x, 1000, player.transform.position.z);
			mapCamera.camera.aspect = 1;
		}

		// Stupid clipmask calculator with negative number
		mapCamera.camera.cullingMask = ~(int)Utils.mapCullMask;
		mapCamera.camera.backgroundColor = new Color (0, 0, 0, 0.5f);
		Shader.SetGlobalColor (Shader.PropertyToID ("_MapColor"), new Color (0.075f, 0.0375f, 0, 1));
		
		bool alreadyExplored = SaveData.story.ContainsKey (Utils.GetCurrentLevel () + "Map");
		bool shouldBeExplored = Utils.CurrentLevelNeedsMap ();
		
		if (GameManager.GetInGameState () == GameManager.InGameState.LinkMenu
			    && SaveData.menu.linkCurrentMenu == MenuSaveData.Menu.Map) {
			if ((!shouldBeExplored || alreadyExplored) && localView) {
				mapCamera.camera.RenderWithShader (mapShader, "RenderType");
			} else
				mapCamera.camera.RenderWithShader (mapShader, "Nothing");
			}
		
		mapCamera.camera.clearFlags = CameraClearFlags.SolidColor;
	}
	
	void OnLevelWasLoaded ()
	{

		UpdateClipPlanes ();
	}
}
