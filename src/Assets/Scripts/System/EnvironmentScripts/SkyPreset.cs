/*
 * Holds sky settings set in the inspector and has no logic of its own. It stores tints and
 * textures for day, dawn, dusk and night, cloud tints, ambient and fog colours, and the
 * intensities and colours of sun and moon light. Fields default to white, grey or black and to
 * unit intensities, and other code reads them.
 */
using UnityEngine;

public class SkyPreset : MonoBehaviour
{
	public Color tint = Color.white;
	public Color tintDay = Color.white;
	public Color tintDawn = Color.white;
	public Color tintDusk = Color.white;
	public Color tintNight = Color.white;
	public Texture day;
	public Texture night;
	public Texture dawn;
	public Texture dusk;

	public Color tintCloud = Color.white;
	public Color tintDayCloud = Color.white;
	public Color tintDawnCloud = Color.white;
	public Color tintDuskCloud = Color.white;
	public Color tintNightCloud = Color.white;
	public Texture cloud;

	public Color ambientLight = Color.grey;
	public Color nightAmbientLight = Color.black;

	public Color fogDay = Color.white;
	public Color fogNight = Color.black;
	public Color fogDusk = Color.grey;
	public Color fogDawn = Color.grey;

	public float lensFlarePower = 1f;

	/// <summary>
	/// Sun and moon each have a main and a back intensity, and the back defaults are half the main
	/// ones.
	/// </summary>
	public float sunMaxIntensity = 1f;
	public float sunMaxBackIntensity = 0.5f;
	public float moonMaxIntensity = 0.5f;
	public float moonMaxBackIntensity = 0.25f;

	public Color sunDayLightColor = Color.white;
	public Color sunDawnLightColor = Color.white;
	public Color sunDuskLightColor = Color.white;
	public Color moonLightColor = Color.white;
	public Color sunColor = Color.white;
	public Color moonColor = Color.white;
}
