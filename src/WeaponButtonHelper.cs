/*
 * Drives a weapon button's UI: ammo text, a cooldown or heat fill bar, an active highlight and a
 * fading error flash. Child Text and Image components are found once by exact child name and
 * cached. Callers then push state through SetText, SetHeat, VisualiseCooldown, ActivateButton and
 * VisualiseError, while Update advances a running cooldown fill each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;

public class WeaponButtonHelper : MonoBehaviour {
	
	public WeaponManager.WeaponType weaponType;

	private bool activated;
	private bool errorIsShown;

	private Text myText;
	private Image cooldownImage;
	private Image activeImage;
	private Image errorImage;

	private float timeLeft;
	private float cooldownTime;
	private float fillProportion;

	private StringBuilder sb;

	private CanvasGroup canvasGroup;
	private float flashTime = 0.5f;
	private float currentFlashTime;

	/// <summary>
	/// Lets callers fill the cached references before Awake has run, and the activated guard makes
	/// the later Awake call do nothing.
	/// </summary>
	public void Initialise() {
		FindComponents ();
	}
		
	void Awake() {
		FindComponents ();
	}
		
	/// <summary>
	/// Hides any error flash left visible when the object was last disabled and empties the fill
	/// bar.
	/// </summary>
	void OnEnable() {
		errorImage.gameObject.SetActive (false);
		errorIsShown = false;

		SetHeat (0);
	}
		
	void Update() {
		if (timeLeft > 0) {
			timeLeft -= Time.deltaTime;

			// The fill rises from 0 to 1 as the cooldown elapses, so with cdTime 2 and timeLeft
			// 1.5 it is 0.25.
			fillProportion = (cooldownTime - timeLeft)/cooldownTime;
			cooldownImage.fillAmount = fillProportion;

		}
	}

	public void SetHeat(float heatPercent) {
		cooldownImage.fillAmount = heatPercent;
	}
		
	public void SetText(int ammo) {
		// A value of 999 leaves the current text unchanged.
		if (ammo == 999) {
			return;
		}
		if (ammo == 0) {
			myText.text = " - ";
		} else {
			myText.text = ammo.ToString();
		}
	}

	public void VisualiseCooldown(float cdTime) {
		cooldownTime = cdTime;
		timeLeft = cdTime;
	}

	public void ActivateButton(bool activate) {
		if (activate == true) {
			activeImage.enabled = true;
		} else {
			activeImage.enabled = false;
		}
	}

	public void VisualiseError() {
		// The flag blocks a second flash from starting while one is still fading.
		if (errorIsShown) {
			return;
		}
		// StartCoroutine cannot run on an inactive object, so the flash is skipped in that case.
		if (isActiveAndEnabled) {
			StartCoroutine (ShowFlashEffect (errorImage));
		}
	}

	public void ResetCooldown() {
		cooldownTime = 1f;
		// This restarts on a one-second scale from the current fill; a fill of 0.75 leaves
		// timeLeft 0.25, so the last quarter completes in 0.25 s.
		timeLeft = 1f* (1-fillProportion);
	}

	IEnumerator ShowFlashEffect(Image image) {
		errorIsShown = true;
		image.gameObject.SetActive (true);

		canvasGroup = image.GetComponent<CanvasGroup> ();
		currentFlashTime = 0;

		while (currentFlashTime < flashTime) {
			// Alpha fades linearly from 1 towards 0 over flashTime.
			canvasGroup.alpha = (flashTime - currentFlashTime)/flashTime;
			currentFlashTime += Time.deltaTime;
			yield return null;
		}
		image.gameObject.SetActive (false);
		errorIsShown = false;
	}

	void Clear(StringBuilder sb) {
		try {
			sb.Length = 0;
			for(int q = 0; q < sb.Capacity; q++ ) {
				sb.Append( " " );
			}
			sb.Length = 0;
		} catch {
		}
	}

	void FindComponents() {
		if (activated) {
			return;
		}
		activated = true;
		// The search includes inactive children and this object itself, and a later child with the
		// same name replaces an earlier match.
		foreach (Transform child in transform.GetComponentsInChildren<Transform>(true)) {
			if (child.name == "Text") {
				myText = child.GetComponent<Text> ();
			} else if (child.name == "CooldownImage") {
				cooldownImage = child.GetComponent<Image> ();
			} else if (child.name == "ActiveImage") {
				activeImage = child.GetComponent<Image> ();
			} else if (child.name == "ErrorImage") {
				errorImage = child.GetComponent<Image> ();
			} 
		}
	}
}
