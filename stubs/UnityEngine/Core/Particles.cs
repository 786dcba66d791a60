// Stands in for the Unity engine's ParticleSystem (the module-less 2017 API: startSpeed, startSize,
// startLifetime, startColor, maxParticles, simulationSpace, duration), its Particle and
// ParticleSystemSimulationSpace. Particles come from Emit (there is no emission module), move with their
// velocity and die when their lifetime runs out; the system plays from when it comes alive until Stop.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float size { get; set; }

            public Color32 color { get; set; }

            public float remainingLifetime { get; set; }

            public float startLifetime { get; set; }
        }

        List<Particle> m_Particles = new List<Particle>();
        bool m_Playing;

        public float startSpeed { get; set; } = 5f;

        public float startSize { get; set; } = 1f;

        public float startLifetime { get; set; } = 5f;

        public Color startColor { get; set; } = Color.white;

        public int maxParticles { get; set; } = 1000;

        public ParticleSystemSimulationSpace simulationSpace { get; set; }

        public float duration { get; private set; } = 5f;

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = true;
            }
        }

        // Emission stops; live particles run out their lifetime.
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Particles.Clear();
            }
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
        }

        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
            if (m_Particles.Count >= maxParticles)
            {
                return;
            }
            Particle p = new Particle();
            p.position = position;
            p.velocity = velocity;
            p.size = size;
            p.color = color;
            p.remainingLifetime = lifetime;
            p.startLifetime = lifetime;
            m_Particles.Add(p);
        }

        // Copies the live particles into the buffer; returns how many were copied.
        public int GetParticles(Particle[] particles)
        {
            int n = System.Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        // The first size entries become the system's particles.
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            int n = System.Math.Min(System.Math.Min(size, particles.Length), maxParticles);
            for (int i = 0; i < n; i++)
            {
                m_Particles.Add(particles[i]);
            }
        }

        internal override void OnComponentCreated()
        {
            base.OnComponentCreated();
            EngineLoop.AddTicker(this);
        }

        // The engine's default: play on awake.
        internal override void OnEngineAwake()
        {
            m_Playing = true;
        }

        internal override void OnAfterClone(Object original)
        {
            m_Playing = false;
        }

        internal override void Tick(float deltaTime, float unscaledDeltaTime)
        {
            if (!gameObject.activeInHierarchy || deltaTime <= 0f)
            {
                return;
            }
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_Particles[i];
                p.remainingLifetime -= deltaTime;
                if (p.remainingLifetime <= 0f)
                {
                    m_Particles.RemoveAt(i);
                    continue;
                }
                p.position += p.velocity * deltaTime;
                m_Particles[i] = p;
            }
        }
    }
}
