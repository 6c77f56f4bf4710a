/*
 * Runs a day-night cycle. A normalized time loops from 0 to 1 over period seconds, and each frame
 * it yields a night blend plus dawn and dusk bells. These drive the sky and cloud shaders, ambient
 * light, flare, fog, a grey level for extra materials, and the position and lighting of a sun and
 * moon around the main camera. A global sky preset can be cross-faded with an optional local one
 * by localSkyBlend. Start caches the child objects, and Update retries it until a main camera
 * exists. Get finds the tagged manager or instantiates one from resources.
 */
using UnityEngine;

public class DayManager : MonoBehaviour {

	// Dynamic parameters
	public float normalizedTime;
	/// <summary>
	/// Used as the Y Euler angle of the sun's orbit, in degrees.
	/// </summary>
	public float sunAngleY;
	public float moonAngleY;

	// Global static params
	public GameObject skyPresetGameObject;
	public Material skyboxMaterial;
	public Material cloudMaterial;	
	private SkyPreset sky;

	// Local sky params
	public GameObject localSkyPresetGameObject;
	/// <summary>
	/// Weight of the local preset, from 0 (global only) to 1 (local only), applied to lights, fog,
	/// flare and the sky and cloud tint alphas.
	/// </summary>
	public float localSkyBlend;
	private SkyPreset localSky;
	public Material localSkyMaterial;
	public Material localCloudMaterial;
	
	[HideInInspector]
	public float globalLightPower;
	public Material[] globalLightMaterial;
	public Material water;
	
	// Private members
	private GameObject mainCamera;
	private Transform sun;
	private Transform moon;
	private Light sunLight;
	private Light sunBackLight;
	private Light moonLight;
	private Light moonBackLight;
	private float sunMaxIntensity;
	private float sunMaxBackIntensity;
	private float moonMaxIntensity;
	private float moonMaxBackIntensity;
	private Material sunMaterial;
	private Material moonMaterial;
	/// <summary>
	/// Night factor: 1 at night and 0 by day, ramping linearly across windows centred on
	/// normalizedTime 0.25 and 0.75.
	/// </summary>
	private float blend;
	private float blendDusk;
	private float blendDawn;
	private LensFlare lensFlare;

	public float period = 60f;
	/// <summary>
	/// Width, as a fraction of the cycle, of each linear ramp of blend.
	/// </summary>
	public float normalizedTransitionTime = 0.2f;
	public float sunScale = 100f;
	public float sunDistance = 700f;
	public float moonScale = 150f;
	public float moonDistance = 700f;
	/// <summary>
	/// When false, time is pinned, the sun and moon are hidden and the fog turns black.
	/// </summary>
	public bool outside = true;

	// public methods

	float GetBlend() {
		return blend;
	}

	public float GetNightFactor() {
		return blend;
	}

	public float GetDawnFactor() {
		return blendDawn;
	}

	public float GetDuskFactor() {
		return blendDusk;
	}

	public float GetDayFactor() {
		return 1f - blend;
	}

	public static DayManager Get() {
		GameObject go = GameObject.FindGameObjectWithTag("DayManager");
		if (!go) {
			go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/dayManager"));
		}
		return go.GetComponent<DayManager>();
	}

	/// <summary>
	/// Makes s the local preset used for light, flare and fog mixing, and copies its tints and
	/// cubemaps into the local materials. Both local materials must be assigned.
	/// </summary>
	public void SetLocalSkyPresetParams(SkyPreset s) {
		localSky = s;
		localSkyMaterial.SetColor("_Tint", s.tint);
		localSkyMaterial.SetColor("_TintDay", s.tintDay);
		localSkyMaterial.SetColor("_TintDawn", s.tintDawn);
		localSkyMaterial.SetColor("_TintDusk", s.tintDusk);
		localSkyMaterial.SetColor("_TintNight", s.tintNight);
		localSkyMaterial.SetTexture("_CubeDay", s.day);
		localSkyMaterial.SetTexture("_CubeNight", s.night);
		localSkyMaterial.SetTexture("_CubeDawn", s.dawn);
		localSkyMaterial.SetTexture("_CubeDusk", s.dusk);

		localCloudMaterial.SetColor("_Tint", s.tintCloud);
		localCloudMaterial.SetColor("_TintDay", s.tintDayCloud);
		localCloudMaterial.SetColor("_TintDawn", s.tintDawnCloud);
		localCloudMaterial.SetColor("_TintDusk", s.tintDuskCloud);
		localCloudMaterial.SetColor("_TintNight", s.tintNightCloud);
		localCloudMaterial.SetTexture("_CubeCloud", s.cloud);
	}

	// Start
	void Start () {
		// Requires children named sun and moon, each with a Light, a backLight child holding a
		// Light and at least one MeshRenderer. The sun also needs a LensFlare.
		sun = transform.Find("sun");
		sunLight = sun.GetComponent<Light>();
		lensFlare = sun.GetComponent<LensFlare>();
		sunBackLight = sun.transform.Find("backLight").GetComponent<Light>();
		sunMaterial = sun.GetComponentsInChildren<MeshRenderer>(true)[0].material;
		moon = transform.Find("moon");
		moonLight = moon.GetComponent<Light>();
		moonBackLight = moon.transform.Find("backLight").GetComponent<Light>();
		moonMaterial = moon.GetComponentsInChildren<MeshRenderer>(true)[0].material;
		mainCamera = GameObject.FindGameObjectWithTag("MainCamera");

		// Load sky presets
		Debug.Log("Set skybox");
		RenderSettings.skybox = null;
		sky = skyPresetGameObject.GetComponent<SkyPreset>();
		if (localSkyPresetGameObject != null) {
			localSky = localSkyPresetGameObject.GetComponent<SkyPreset>();
		}
		RenderSettings.ambientLight = sky.ambientLight;
	}

	/// <summary>
	/// Runs one Update step on demand, which also advances normalizedTime by Time.deltaTime /
	/// period.
	/// </summary>
	public void ForceUpdate() {
		Update();
	}

	// Update global material parameters
	void UpdateMaterialBlend(Material m) {
		// The three factors come from the latest Update, so these values lag until the blends are
		// recomputed.
		m.SetFloat("_Blend", blend);
		m.SetFloat("_BlendDusk", blendDusk);
		m.SetFloat("_BlendDawn", blendDawn);
	}

	// Return fog color, mixing night, day, dawn and dusk.
	Color GetFinalFogColor(SkyPreset s) {
		// Day and night fog are mixed first, then dusk and dawn are overlaid by their bells. At t
		// 0.75 with the default width, blend is 0.5 and blendDusk is 1, so the result is pure dusk
		// fog.
		Color color = Color.Lerp(s.fogDay, s.fogNight, blend);
		color = Color.Lerp(color, s.fogDusk, blendDusk);
		color = Color.Lerp(color, s.fogDawn, blendDawn);
		return color;
	}
	
	// Update is called once per frame
	void Update () {
		// Until an object tagged MainCamera exists, Start is retried and nothing else runs.
		if (!mainCamera) {
			Start();
		}
		if (!mainCamera) {
			return;
		}

		// Time and blend factors
		normalizedTime += Time.deltaTime / period;

		if (!outside) {
			// Indoors the time is held at 0.1, inside the first night plateau with the default
			// width of 0.2, so blend becomes 1 and the dawn bell 0.
			normalizedTime = 0.1f;
			if (sun.gameObject.activeSelf) {
				sun.gameObject.SetActive(false);
				moon.gameObject.SetActive(false);
			}
		} else {
			if (!sun.gameObject.activeSelf) {
				sun.gameObject.SetActive(true);
				moon.gameObject.SetActive(true);
			}
		}
		
		// Only one cycle is subtracted, so the value stays in [0, 1] while a frame's deltaTime
		// does not exceed period.
		if (normalizedTime > 1f) {
			normalizedTime -= 1f;
		}
		
		// Past the last ramp blend stays at its initial 1. With width 0.2: t 0.2 gives 1 -
		// 0.05/0.2 = 0.75, t 0.5 gives 0, t 0.8 gives 0.15/0.2 = 0.75, and t 0.9 gives 1.
		blend = 1f;
		if (normalizedTime < 0.25f - 0.5f * normalizedTransitionTime) {
			blend = 1f;
		} else if (normalizedTime < 0.25f + 0.5f * normalizedTransitionTime) {
			blend = 1f - (normalizedTime - (0.25f - 0.5f * normalizedTransitionTime)) / normalizedTransitionTime;
		} else if (normalizedTime < 0.75f - 0.5f * normalizedTransitionTime) {
			blend = 0f;
		} else if (normalizedTime < 0.75f + 0.5f * normalizedTransitionTime) {
			blend = (normalizedTime - (0.75f - 0.5f * normalizedTransitionTime)) / normalizedTransitionTime;
		}

		// Each bell is a half sine over a fixed 0.2-wide window, zero outside it and peaking at 1
		// at t 0.75 for dusk and t 0.25 for dawn, independent of normalizedTransitionTime. For
		// example, t 0.7 gives sin(0.25π) ≈ 0.71.
		blendDusk = Mathf.Sin((Mathf.Clamp(normalizedTime, 0.65f, 0.85f) - 0.65f)/0.2f * Mathf.PI);
		blendDawn = Mathf.Sin((Mathf.Clamp(normalizedTime, 0.15f, 0.35f) - 0.15f)/0.2f * Mathf.PI);

		// Update materials
		UpdateMaterialBlend(skyboxMaterial);
		UpdateMaterialBlend(cloudMaterial);
	
		if (localSkyMaterial) {
			UpdateMaterialBlend(localSkyMaterial);
			// This replaces the preset tint set in SetLocalSkyPresetParams with white whose alpha
			// carries localSkyBlend.
			localSkyMaterial.SetColor("_Tint", new Color(1f, 1f, 1f, localSkyBlend));
		}
		if (localCloudMaterial) {
			UpdateMaterialBlend(localCloudMaterial);
			localCloudMaterial.SetColor("_Tint", new Color(1f, 1f, 1f, localSkyBlend));
		}

		// The global clouds take the complementary alpha, so the two cloud layers cross-fade.
		cloudMaterial.SetColor("_Tint", new Color(1f, 1f, 1f, 1f - localSkyBlend));

		// Ambient light
		RenderSettings.ambientLight = Color.Lerp(sky.ambientLight, sky.nightAmbientLight, blend);
	
		// Light flare
		lensFlare.brightness = Mathf.Clamp(-(blend - 0.5f)*2f, 0f, 1f) * sky.lensFlarePower;
		// The flare is full by day and fades linearly to zero as blend goes from 0 to 0.5. For
		// example, blend 0.25 gives half of lensFlarePower.
		if (localSky) {
			lensFlare.brightness = Mathf.Lerp(lensFlare.brightness, Mathf.Clamp(-(blend - 0.5f)*2f, 0f, 1f) * localSky.lensFlarePower, localSkyBlend);
		}
		
		// Update light intensity (emulate sun and moon lights)
		if (normalizedTime < 0.25f) {
			// Three sine pieces: by day the power rises from 0.4 to 1.0 at t 0.5 and back to 0.4.
			// At night it climbs from 0.4 at t 0.75 to 0.7 at the wrap, then falls back to 0.4 by
			// t 0.25.
			globalLightPower = 0.3f * Mathf.Sin((normalizedTime + 0.25f)*Mathf.PI / 0.5f) + 0.4f;
		} else if (normalizedTime < 0.75f) {
			globalLightPower = 0.6f * Mathf.Sin((normalizedTime - 0.25f)*Mathf.PI / 0.5f) + 0.4f;
		} else {
			globalLightPower = 0.3f * Mathf.Sin((normalizedTime - 0.75f)*Mathf.PI / 0.5f) + 0.4f;
		}

		foreach(Material m in globalLightMaterial) {
			if (m) {
				// Null entries are skipped. Lerping black to white keeps alpha 1, so power 0.4
				// gives RGB 0.4.
				m.color = Color.Lerp(Color.black, Color.white, globalLightPower);
				m.SetColor("_TintColor", Color.Lerp(Color.black, Color.white, globalLightPower));
			}
		}
		
		// Fog
		RenderSettings.fog = true;
		// In exponential mode Unity's fog follows fogDensity rather than these distances.
		RenderSettings.fogEndDistance = 1500f;
		RenderSettings.fogStartDistance = 0f;
		RenderSettings.fogMode = FogMode.Exponential;
		if (outside) {
			RenderSettings.fogColor = GetFinalFogColor(sky);
			if (localSky) {
				RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, GetFinalFogColor(localSky), localSkyBlend);
			}
		} else {
			RenderSettings.fogColor = Color.black;
		}
		// Water reflections fade toward the final fog colour, which is black indoors.
		water.SetColor("_ReflFadeColor", RenderSettings.fogColor);
		
		// Update position, orientation, scale and color of sun and moon
		sun.transform.position = new Vector3(mainCamera.transform.position.x, 0f, mainCamera.transform.position.z);
		// At t 0.5 the pitch is 90, so forward points down and subtracting it puts the sun
		// overhead. The moon's pitch trails by 180 degrees, so it is overhead at t 0.
		sun.transform.rotation = Quaternion.Euler((normalizedTime*360f - 90f), sunAngleY, 0f);
		sun.transform.position -= sun.transform.forward * sunDistance;
		sun.transform.localScale = new Vector3(sunScale, sunScale, sunScale);
		
		moon.transform.position = new Vector3(mainCamera.transform.position.x, 0f, mainCamera.transform.position.z);
		moon.transform.rotation = Quaternion.Euler((normalizedTime*360f - 270f), moonAngleY, 0f);
		moon.transform.position -= moon.transform.forward * moonDistance;
		moon.transform.localScale = new Vector3(moonScale, moonScale, moonScale);
		
		// Without a local preset the global one stands in, so every local mix below reduces to the
		// global values.
		SkyPreset local = localSky ? localSky : sky;
		sunMaxIntensity = Mathf.Lerp(sky.sunMaxIntensity, local.sunMaxIntensity, localSkyBlend);
		sunMaxBackIntensity = Mathf.Lerp(sky.sunMaxBackIntensity, local.sunMaxBackIntensity, localSkyBlend);
		moonMaxIntensity = Mathf.Lerp(sky.moonMaxIntensity, local.moonMaxIntensity, localSkyBlend);
		moonMaxBackIntensity = Mathf.Lerp(sky.moonMaxBackIntensity, local.moonMaxBackIntensity, localSkyBlend);

		// Half the harmonic mean of the two maxima, the level both lights share at blend 0.5. For
		// example, maxima 1 and 0.5 give 0.5 / 1.5 ≈ 0.33.
		float baseIntensity = sunMaxIntensity * moonMaxIntensity / (sunMaxIntensity + moonMaxIntensity);
		float baseBackIntensity = sunMaxBackIntensity * moonMaxBackIntensity / (sunMaxBackIntensity + moonMaxBackIntensity);

		// Over blend 0 to 0.5 the sun falls from its max to the base while the moon rises from 0
		// to it. Over 0.5 to 1 the sun drops to 0 and the moon reaches its max. For example, blend
		// 0.25 with maxima 1 and 0.5 gives sun 0.67 and moon 0.17.
		if (blend < 0.5f) {
			// Sun as main light
			sunLight.intensity = -(sunMaxIntensity - baseIntensity) / 0.5f * blend + sunMaxIntensity;
			moonLight.intensity = blend * baseIntensity / 0.5f;
			sunBackLight.intensity = -(sunMaxBackIntensity - baseBackIntensity) / 0.5f * blend + sunMaxBackIntensity;
			moonBackLight.intensity = blend * baseBackIntensity / 0.5f;
		} else {
			// Moon as main light
			sunLight.intensity = -baseIntensity / 0.5f * (blend - 0.5f) + baseIntensity;
			moonLight.intensity = (blend - 0.5f) * (moonMaxIntensity - baseIntensity) / 0.5f + baseIntensity;
			sunBackLight.intensity = - baseBackIntensity / 0.5f * (blend - 0.5f) + baseBackIntensity;
			moonBackLight.intensity = (blend - 0.5f) * (moonMaxBackIntensity - baseBackIntensity) / 0.5f + baseBackIntensity;
		}
		
		// Sun colour goes day to dawn to dusk by the bells, is computed for both presets and is
		// mixed by localSkyBlend.
		Color sunColor = Color.Lerp(sky.sunDayLightColor, sky.sunDawnLightColor, blendDawn);
		sunColor = Color.Lerp(sunColor, sky.sunDuskLightColor, blendDusk);
		Color localSunColor = Color.Lerp(local.sunDayLightColor, local.sunDawnLightColor, blendDawn);
		localSunColor = Color.Lerp(localSunColor, local.sunDuskLightColor, blendDusk);
		sunLight.color = Color.Lerp(sunColor, localSunColor, localSkyBlend);
		
		// Moonlight is white by day and takes the preset colour as blend reaches 1.
		Color moonColor = Color.Lerp(Color.white, sky.moonLightColor, blend);
		Color localMoonColor = Color.Lerp(Color.white, local.moonLightColor, blend);
		moonLight.color = Color.Lerp(moonColor, localMoonColor, localSkyBlend);
		
		sunMaterial.color = Color.Lerp(sky.sunColor, local.sunColor, localSkyBlend);
		moonMaterial.color = Color.Lerp(sky.moonColor, local.moonColor, localSkyBlend);
	}
}
