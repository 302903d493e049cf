/*
 * Settings screen that, on Android, shows either the Google Play sign-in panel or the signed-in
 * panel depending on whether the player is authenticated. On other platforms it hides both panels
 * and their parent. Panels are hidden by moving them 1000 units down rather than deactivating
 * them.
 */
using UnityEngine;

public class UIScreenSettings : UIScreen
{

	public GameObject gpSignInPanel;
	public GameObject gpSignedInPanel;

	protected override void ActionsOnActivation()
    {
		if (Application.platform == RuntimePlatform.Android) {
			ShowSignInButton(!GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());
		} else {
			HideGPButtons();
		}
    }
	protected override void ActionsOnDeactivation()
	{
		return;
	}
	public void ShowSignInButton(bool show)
	{
		// Does nothing unless both panels are assigned.
		if (gpSignedInPanel != null && gpSignInPanel != null) {
			Vector2 actPos = new Vector2 (0,0);
			Vector2 unactPos = new Vector2 (0, -1000);
			if (show) {
				gpSignInPanel.GetComponent<RectTransform> ().anchoredPosition = actPos;
				gpSignedInPanel.GetComponent<RectTransform> ().anchoredPosition = unactPos;


			} else {
				gpSignInPanel.GetComponent<RectTransform> ().anchoredPosition = unactPos;
				gpSignedInPanel.GetComponent<RectTransform> ().anchoredPosition = actPos;


			}


		}
	}

	public void HideGPButtons()
	{
		if (gpSignedInPanel != null && gpSignInPanel != null) {
			Vector2 unactPos = new Vector2(0, -1000);
			gpSignInPanel.GetComponent<RectTransform> ().anchoredPosition = unactPos;
			gpSignedInPanel.GetComponent<RectTransform> ().anchoredPosition = unactPos;

			// Only this path disables the shared parent; ShowSignInButton moves the panels but
			// does not re-enable it.
			gpSignedInPanel.transform.parent.gameObject.SetActive (false);
		}
	}
}
