/*
 * Only stores an array of extinguish sound clips, and its Start does nothing.
 */
using UnityEngine;

namespace UnityStandardAssets.Effects
{
    public class SmokeParticles : MonoBehaviour
    {
  
        public AudioClip[] extinguishSounds;                     


        private void Start()
        {
      
        }
    }
}
