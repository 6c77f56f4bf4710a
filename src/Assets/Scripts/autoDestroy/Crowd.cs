/*
 * Gives a crowd member random torso, skin, leg and hair colors on its mesh's material, drawn from
 * fixed HSV ranges with full alpha, and a scale within 5% of normal.
 */
using UnityEngine;

public class Crowd : MonoBehaviour {

	
	void Start () {
		// .material gives this renderer its own material instance, so the colors don't carry over
		// to other members sharing the material.
		Material animMaterial = GetComponentInChildren<MeshRenderer>().material;
        animMaterial.SetColor("_ColorTorso",RandomColor(200f,250f,0f,1f,0f,0.9f,1f,1f));
        animMaterial.SetColor("_ColorSkin",RandomColor(0f,30f,0.3f,0.6f,0.3f,0.6f,1f,1f));
		animMaterial.SetColor("_ColorLeg",RandomColor(200f,250f,0f,1f,0f,0.8f,1f,1f));
		animMaterial.SetColor("_ColorHair",RandomColor(0f,60f,0f,1f,0f,0.8f,1f,1f));
		transform.localScale = Vector3.one * Random.Range(0.95f,1.05f);
		Debug.Log("Crowd Color changed on " + Utils.GetFullName(GetComponentInChildren<MeshRenderer>().gameObject));
    }  

    private Color RandomColor(float hMin, float hMax, float sMin, float sMax, float vMin, float vMax, float aMin, float aMax) {
        // Each channel is drawn independently and uniformly from its range, then converted by
        // Utils.ColorFromHSV.
        return(Utils.ColorFromHSV(Random.Range(hMin,hMax), Random.Range(sMin,sMax), Random.Range(vMin,vMax), Random.Range(aMin,aMax)));
    }

	void Update () {
	}
}
