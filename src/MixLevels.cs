/*
 * Sets the exposed musicVol parameter of one assigned AudioMixer from a float.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MixLevels : MonoBehaviour
{

    public AudioMixer masterMixer;

    // general mixer
    public void SetMusicLvl(float musicLvl)
    {
        masterMixer.SetFloat("musicVol", musicLvl);
    }

}
