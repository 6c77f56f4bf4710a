/*
 * Tracks whether an animal is ill. While it is ill a shader tattoo effect fades in, and curing it
 * records the cure in SaveData, updates the count per species and spawns trail effects. OnEnable
 * restores the cured state from that record.
 */
using UnityEngine;
using System;

public class IllAnimal : MonoBehaviour
{
	public bool isIll = false;
	public String animalName;
	float tattooPower;

	Material material;

	public int reward = 10;

	public float darkTrailScale = 1.0f;
	
	// Use this for initialization
	void Start()
	{
		// Renderer.material yields this renderer's own material instance, so the tattoo value
		// changes only this animal.
		material = GetComponentInChildren<SkinnedMeshRenderer>().material;
	}

	public void SetCured()
	{
		if (isIll)
		{
			// The full-name key makes each object count once, and the first cure of a species also
			// plays that species' dialog.
			if (!SaveData.items.ContainsKey(Utils.GetFullName(gameObject)))
			{
				if (!SaveData.animals.ContainsKey(animalName))
				{
					MasterManager.Get().GetComponent<DialogPlayer>().Play(animalName, true);
					SaveData.animals.Add(animalName, 1);
				}
				else
				{
					SaveData.animals[animalName]++;
				}

				SaveData.items.Add(Utils.GetFullName(gameObject), "cured");

				if (animalName == "turtle")
				{
					GetComponent<WildTurtleControl>().GoDown();
				}

				for (int i = 0; i < 8; ++i)
				{
					var darkTrail = Utils.Instantiate("Prefabs/Effects/darkTrail", transform.position, UnityEngine.Random.rotationUniform);
					
					darkTrail.GetComponent<DarkTrail>().scale = darkTrailScale;
				}
			}
		}
		isIll = false;
	}

	// Update is called once per frame
	void Update()
	{
		// Each frame moves 1.2 × deltaTime of the remaining gap toward 1 while ill and toward 0
		// once cured.
		float power = isIll ? 1 : 0;
		tattooPower = Mathf.Lerp(tattooPower, power,  1.2f * Time.deltaTime);
		
		material.SetFloat("_TattooPower", tattooPower);
	}

	void OnEnable()
	{
		if (SaveData.items.ContainsKey(Utils.GetFullName(gameObject)))
		{
			isIll = false;
			if (animalName == "turtle")
			{
				GetComponent<WildTurtleControl>().GoDown();
			}
		}
	}
}
