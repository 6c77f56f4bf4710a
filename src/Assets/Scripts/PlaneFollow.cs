/*
 * Keeps this object under the active camera in x and z while keeping its own height. It looks the
 * camera up again whenever it is missing or disabled.
 */
using UnityEngine;

public class PlaneFollow : MonoBehaviour 
{
     private GameObject mainCamera;
 
	void Start () 
    {
        this.mainCamera = Utils.GetActiveCamera();
    }
	
	void Update () 
    {
        if(!mainCamera || !mainCamera.camera.enabled)
            this.mainCamera = Utils.GetActiveCamera();
        if(mainCamera)
            transform.position = new Vector3(this.mainCamera.transform.position.x,transform.position.y,this.mainCamera.transform.position.z);
	}
}
