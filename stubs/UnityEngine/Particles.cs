// Stand-in for Unity's ParticleSystem (see README): keeps its settings, no particles.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float emissionRate = 10f;
		public bool enableEmission = true;
		public float startSize = 1f;
		public float startLifetime = 5f;
		public float time;

		public void Simulate(float t, bool withChildren, bool restart)
		{
			if (restart) time = 0f;
			time += t;
			if (withChildren)
				foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
					if (child != this) child.Simulate(t, false, restart);
		}
	}
}
