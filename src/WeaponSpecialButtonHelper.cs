/*
 * Drives a special-weapon button: the text, a draining cooldown fill, a flash when the cooldown
 * ends and an error flash. The button's number is parsed from its object name, and child
 * components are cached once by exact name. Update drains the fill each frame, and when no time is
 * left it plays the ready flash once until VisualiseCooldown or ResetCooldown clears isReady.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;

public class WeaponSpecialButtonHelper : MonoBehaviour {

	private int myNum;

	private bool activated;

	private Text myText;
	private Image cooldownImage;
	private Image flashImage;
	private Image errorImage;

	private float timeLeft;
	private float cooldownTime;
	private float fillProportion;

	private bool isReady;

	public int GetMyNum() {
		// The first run of digits in the name is used, so "Special12" gives 12; a name without
		// digits, or one that parses to 0, is parsed again on every call.
		if (myNum==0) {
			Match match = Regex.Match (transform.name, @"(\d+)");
			if (match.Success) {
				myNum = int.Parse(match.Groups[1].Value);
			}
		}
		// This fills the cached references for callers that run before Awake.
		FindComponents ();
		return myNum;
	}

	void Awake() {
		FindComponents ();
	}

	void OnEnable() {
		flashImage.gameObject.SetActive (false);
		errorImage.gameObject.SetActive (false);
	}

	void Update() {
		if (timeLeft > 0) {
			timeLeft -= Time.deltaTime;

			// The fill drains from 1 to 0, so with cdTime 4 and timeLeft 3 it is 0.75.
			fillProportion = (timeLeft)/cooldownTime;
			cooldownImage.fillAmount = fillProportion;

		} else if (isReady == false) {
			VisualiseReady ();
		}
	}

	void VisualiseReady() {
		isReady = true;
		StartCoroutine (ShowFlashEffect (flashImage));
	}

	public void SetText(string newText) {
		myText.text = newText;
	}

	public void VisualiseCooldown(float cdTime) {
		cooldownTime = cdTime;
		timeLeft = cdTime;
		isReady = false;
	}

	public void VisualiseError() {
		StartCoroutine (ShowFlashEffect (errorImage));
	}

	public void ResetCooldown() {
		cooldownTime = 1f;
		// This continues on a one-second scale from the current fill; a fill of 0.4 leaves 0.4 s
		// to run.
		timeLeft = 1f * fillProportion;
		isReady = false;
	}

	IEnumerator ShowFlashEffect(Image image) {
		image.gameObject.SetActive (true);
		CanvasGroup canvasGroup = image.GetComponent<CanvasGroup> ();
		float currentFlashTime = 0;
		float flashTime = 0.5f;
		while (currentFlashTime < flashTime) {
			canvasGroup.alpha = (flashTime - currentFlashTime)/flashTime;
			currentFlashTime += Time.deltaTime;
			yield return null;
		}
		image.gameObject.SetActive (false);
	}

	void FindComponents() {
		if (activated) {
			return;
		}
		activated = true;
		foreach (Transform child in transform.GetComponentsInChildren<Transform>(true)) {
			if (child.name == "Text") {
				myText = child.GetComponent<Text> ();
			} else if (child.name == "CooldownImage") {
				cooldownImage = child.GetComponent<Image> ();
			} else if (child.name == "FlashImage") {
				flashImage = child.GetComponent<Image> ();
			} else if (child.name == "ErrorImage") {
				errorImage = child.GetComponent<Image> ();
			}
		}
	}

}
