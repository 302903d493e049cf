using UnityEngine;

namespace UnityStandardAssets.Effects
{
    public class ExtinguishableParticleSystem : MonoBehaviour
    {

        public float multiplier = 1f;

        private ParticleSystem[] m_Systems;
     
        void Start()
        {
            m_Systems = GetComponentsInChildren<ParticleSystem>();
        }

        public void Extinguish()
        {
            // Turns emission off for each system gathered at Start, which only includes active
            // children.
            foreach (ParticleSystem system in m_Systems)
            {
				var mod = system.emission;
                mod.enabled =false;
            }
        }
    }
}
