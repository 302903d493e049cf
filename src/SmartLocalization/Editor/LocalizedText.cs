/*
 * Keeps a UI.Text showing the current language's value for localizedKey. Start caches the Text,
 * subscribes to OnChangeLanguage and applies the current language once. OnDestroy unsubscribes.
 */
namespace SmartLocalization.Editor {
	using UnityEngine;
	using UnityEngine.UI;
	using SmartLocalization;
	// Add this script to any object with a UI.Text component on it
	// to automatically localize the value of the Text.text property.

	[RequireComponent (typeof(UnityEngine.UI.Text))]
	public class LocalizedText : MonoBehaviour {
		
		/// <summary>
		/// Cached UnityEngine.UI.Text component reference.
		/// </summary>
		private UnityEngine.UI.Text textObject;
	
		/// <summary>
		/// The localized key.
		/// </summary>
		public string localizedKey = "INSERT_KEY_HERE";

		/// <summary>
		/// Registers for the OnChangeLanguage event.
		/// </summary>
		void Start() {
			//Get the UI.Text component
			textObject = GetComponent<UnityEngine.UI.Text>();

			//Register for the delegate
			LanguageManager languageManager = LanguageManager.Instance;
			
			// Subscribing here means any later language switch refreshes the text. The handler
			// relies on textObject, which is set just above.
			languageManager.OnChangeLanguage += OnChangeLanguage;
			
			OnChangeLanguage(languageManager);
		}
		
		/// <summary>
		/// Removes delegate before destroying object.
		/// </summary>
		void OnDestroy() {
			// Checking HasInstance first means unsubscribing does not go through Instance when no
			// manager exists.
			if (LanguageManager.HasInstance) {
				LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
			}
		}

		/// <summary>
		/// Gets the localized value from the new language.
		/// </summary>
		/// <param name="languageManager">Language manager.</param>
		private void OnChangeLanguage(LanguageManager languageManager) {
			// The passed manager is not used; the value always comes from
			// LanguageManager.Instance.
			textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
		}
	}
}
