/*
 * Applies SmartLocalization translations to UI Text components, choosing the language from the
 * device's system language through LanguageHelper on every call. A lazily created singleton backs
 * the static entry points. Initialise translates tagged texts in the scene or under a parent, and
 * Translate returns a single value by key.
 */
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;

public class LocalisationManager : MonoBehaviour {
	
	private static LocalisationManager _instance;
	private string currentLang = string.Empty;
	
	private GameObject translatableText;
	private GameObject[] translatableTexts;
	private Text[] allTexts;
	private string translatedText;



	public static LocalisationManager Instance
	{
		get
		{
			// Uses a scene instance if one exists; otherwise it instantiates the
			// LocalisationManager prefab from Resources and keeps it across scene loads.
			if (_instance == null)
			{
				_instance = (LocalisationManager)FindObjectOfType(typeof(LocalisationManager));

				if (_instance == null)
				{
					GameObject singleton = (GameObject)Instantiate(Resources.Load<GameObject>("LocalisationManager"));
					_instance = singleton.GetComponent<LocalisationManager>();
					singleton.name = "(singleton) " + typeof(LocalisationManager).ToString();
					DontDestroyOnLoad(singleton);
				}
			}
			return _instance;
		}
	}

	private void Translate(){
		currentLang = LanguageHelper.Get2LetterISOCodeFromSystemLanguage();
		SmartLocalization.LanguageManager.Instance.ChangeLanguage (currentLang);
		// Only active tagged objects are found here, and each object's name is its translation
		// key.
		translatableTexts = GameObject.FindGameObjectsWithTag ("TranslatableText");
		foreach (var obj in translatableTexts) {
			// Any exception, such as a missing Text component, is swallowed and leaves that text
			// unchanged.
			try{
				translatedText = SmartLocalization.LanguageManager.Instance.GetTextValue (obj.name);
				if(translatedText != null){
					obj.GetComponent<Text> ().text = translatedText;
				}
			}
			catch{
			}
		}
	}

	private void Translate(GameObject parent){
		currentLang = LanguageHelper.Get2LetterISOCodeFromSystemLanguage();
		SmartLocalization.LanguageManager.Instance.ChangeLanguage (currentLang);
		// Passing true includes inactive children, unlike the scene-wide overload.
		allTexts = parent.GetComponentsInChildren<Text>(true);

		foreach (var obj in allTexts) {

            if (obj.CompareTag("TranslatableText"))
            {
                try {
				    translatedText = SmartLocalization.LanguageManager.Instance.GetTextValue (obj.name);
				    if (translatedText != null) {
					    obj.text = translatedText;
				    }
			    } catch {
			    }
			}
        }
	}

    private string TranslateWord(string key)
    {
        currentLang = LanguageHelper.Get2LetterISOCodeFromSystemLanguage();
        SmartLocalization.LanguageManager.Instance.ChangeLanguage (currentLang);

        translatedText = SmartLocalization.LanguageManager.Instance.GetTextValue (key);
        if (translatedText != null)
        {
            return translatedText;
        }

	    // A key with no value gives an empty string, never null.
	    return string.Empty;
	}
	
	public static void Initialise(){
		Instance.Translate();
	}

	public static void Initialise(GameObject parent)
	{
		Instance.Translate(parent);
	}

    public static string Translate (string key)
    {
        return Instance.TranslateWord(key);
    }
}
