/*
 * Each frame sets the trail material's tint alpha from a map fade factor at the player's position.
 * Fading down happens at once, while fading back up eases slowly, and temporary trails never fade
 * back up.
 */
using UnityEngine;

public class TrailFader : MonoBehaviour
{
	private float fade;
	private Material mat;
	private float alpha0;
	public bool alphaPostMultiply;
	public bool temporaryTrail;

	void Start ()
	{
		fade = 1.0f;
		mat = GetComponent<TrailRenderer>().material;
		alpha0 = mat.GetColor("_TintColor").a;
	}
	
	void Update ()
	{
		GameObject player =  GameObject.FindGameObjectWithTag("Player");
		
		if (player == null)
			return;
		
		float fadeTarget = TeleportUtils.GetMapFadeFactor(player.transform.position);
		
		if (fadeTarget < fade)
			fade = fadeTarget;
		else if (!temporaryTrail)
			fade = Mathf.Lerp(fade, fadeTarget, Time.deltaTime*0.1f);
		
		Color mainColor = mat.GetColor("_TintColor");
		float alpha = fade;
		// With alphaPostMultiply, the fade scales the material's starting alpha instead of
		// replacing it.
		if (alphaPostMultiply)
			alpha *= alpha0;
		mat.SetColor("_TintColor", new Color(mainColor.r, mainColor.g, mainColor.b, alpha)); 
	}
	
	void OnDestroy()
	{
		// Reading .material gives this renderer its own material instance, so that instance is
		// destroyed with the component.
		Destroy(GetComponent<TrailRenderer>().material);
	}
}
