using UnityEngine;

namespace UnityStandardAssets.Effects
{
    public class FireLight : MonoBehaviour
    {
     
        private float m_Rnd;                   
        private Light m_Light;
        private bool m_Burning = true;

      
        private void Start()
        {
            // The random offset keeps several fires from flickering in step.
            m_Rnd = Random.value*100;
            m_Light = GetComponent<Light>();
        }


        private void Update()
        {
            if (m_Burning) {
                // Change the intensity of the light over time to create the effect of a flickering fire
                m_Light.intensity = 2 * Mathf.PerlinNoise(m_Rnd + Time.time, m_Rnd + 1 + Time.time*1);
                // Move the light a little to make the shadows more convincing
                var x = Mathf.PerlinNoise(m_Rnd + Time.time*2, m_Rnd + 1 + Time.time*2) - 0.5f;
                // Separate noise offsets per axis keep the wobble uncorrelated, and each axis
                // stays within about 0.5 of one unit up.
                var y = Mathf.PerlinNoise(m_Rnd + 2 + Time.time*2, m_Rnd + 3 + Time.time*2) - 0.5f;
                var z = Mathf.PerlinNoise(m_Rnd + 4 + Time.time*2, m_Rnd + 5 + Time.time*2) - 0.5f;
                transform.localPosition = Vector3.up + new Vector3(x, y, z)*1;
            }
        }

        public void Extinguish()
        {
            // Stops Update from moving the light, and the light stays where it last was.
            m_Burning = false;
            m_Light.enabled = false;
        }
    }
}
