using UnityEngine;

public class changeMaterial : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Texture2D texture = (Texture2D)(Resources.Load("Textures/planches"));
		// A missing texture is only logged; SetTexture still runs afterwards.
		if(!texture)
		{
			Debug.Log("Pb Texture!");
		}
		renderer.material.SetTexture("_mainTex", texture);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
