// Stand-in for Unity's lights, flares, render settings, text meshes, cloth and gizmos (see README): plain holders.
namespace UnityEngine
{
	public enum FogMode
	{
		Exponential = 2,
		ExponentialSquared = 3
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public Color color = Color.white;
	}

	public class LensFlare : Behaviour
	{
		public float brightness = 1f;
	}

	internal class Halo : Behaviour
	{
	}

	public static class RenderSettings
	{
		public static Material skybox;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Cloth : Behaviour
	{
		public float damping;
		public float bendingStiffness = 1f;
	}

	public class InteractiveCloth : Cloth
	{
	}

	public class ClothRenderer : Renderer
	{
	}

	public static class Gizmos
	{
		public static Color color = Color.white;

		/// <summary>
		/// Draws nothing in this stub; Unity draws a wire sphere in the Scene view while gizmos are
		/// shown.
		/// </summary>
		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}
}
