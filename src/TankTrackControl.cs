/*
 * Scrolls a track texture sideways in proportion to Speed and raises engine volume with it, in a
 * per-frame coroutine started from Start.
 */
using UnityEngine;
using System.Collections;

public class TankTrackControl : MonoBehaviour {
	
	public float speedCoeff = -1.0f;//1.0,1.5,2.0
	
	public Renderer rend;
	public AudioSource engineAudio;
	
	Material mat;
	float speed = 0;
	
	float textureOffset = 0.0f;
	float textureOffsetNext = 0.0f;
	
	float startVolume;
	
	void Start () {
		mat = rend.material;
		StartCoroutine (RotateTracksCor ());
		
		if (engineAudio != null) {
			startVolume = engineAudio.volume;
		}
	}
	
	public float Speed {
		set {
			speed = value;
		}

		get {
			return speed;
		}
	}

	/// <summary>
	/// Each frame, while speed is nonzero, the offset eases toward offset + speed*speedCoeff at
	/// rate Time.deltaTime. For example, speed 2, coefficient -1 and deltaTime 0.02 move it by
	/// -0.04. Volume is startVolume*0.1 + speed/5, so speed 2 adds 0.4.
	/// </summary>
	IEnumerator RotateTracksCor () {
		if (engineAudio != null) {
			engineAudio.volume = startVolume * 0.1f + speed / 5.0f;
		}
		
		while (true) {
			if (speed != 0) {
				if (textureOffsetNext < -1000.0f) {
					textureOffsetNext = 0.0f;
				}
				
				textureOffsetNext = textureOffset + speed * speedCoeff;
				textureOffset = Mathf.Lerp (textureOffset, textureOffsetNext, Time.deltaTime);
				
				mat.mainTextureOffset = new Vector2 (textureOffset, 0.0f);
				
				if (engineAudio != null) {
					engineAudio.volume = startVolume * 0.1f + speed / 5.0f;
				}
			}
			
			yield return null;
		}
	}
}
