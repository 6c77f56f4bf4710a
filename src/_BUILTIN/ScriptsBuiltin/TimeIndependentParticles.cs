/*
 * Advances the particle system by real elapsed time each frame, so the effect keeps playing when
 * Time.timeScale is slowed or zero.
 */
using UnityEngine;

public class TimeIndependentParticles : MonoBehaviour {
    double lastTime;
    ParticleSystem particle;

    void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }

    void Start()
    {
        lastTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        float dt = Time.realtimeSinceStartup - (float)lastTime;
        particle.Simulate(dt, true, false);
        lastTime = Time.realtimeSinceStartup;
    }
}
