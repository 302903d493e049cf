/*
 * Converts Unity's detected system language into a two-letter language code string, used elsewhere
 * to choose a localisation language.
 */
using UnityEngine;

public class LanguageHelper {
	
	/// <summary>
	/// Reads Application.systemLanguage once per call and looks it up in the switch; the result is
	/// never null.
	/// </summary>
	public static string Get2LetterISOCodeFromSystemLanguage(){
		var systemLanguage = Application.systemLanguage;

		// Default for Unknown and for every SystemLanguage value without a case below, so an
		// unmapped language falls back to English rather than an empty code.
		string lang = "en";

		switch (systemLanguage) {
		case SystemLanguage.Afrikaans:
			lang = "af";
			break;
		case SystemLanguage.Arabic:
			lang = "ar";
			break;
		case SystemLanguage.Basque:
			lang = "eu";
			break;
		case SystemLanguage.Belarusian:
			lang = "be";
			break;
		case SystemLanguage.Bulgarian:
			lang = "bg";
			break;
		case SystemLanguage.Catalan:
			lang = "ca";
			break;
		// Only this generic Chinese value has a case; like every value without a case, any other
		// Chinese variant the enum defines returns en.
		case SystemLanguage.Chinese:
			lang = "zh";
			break;
		case SystemLanguage.Czech:
			lang = "cs";
			break;
		case SystemLanguage.Danish:
			lang = "da";
			break;
		case SystemLanguage.Dutch:
			lang = "nl";
			break;
		case SystemLanguage.English:
			lang = "en";
			break;
		case SystemLanguage.Estonian:
			lang = "et";
			break;
		case SystemLanguage.Faroese:
			lang = "fo";
			break;
		case SystemLanguage.Finnish:
			lang = "fi";
			break;
		case SystemLanguage.French:
			lang = "fr";
			break;
		case SystemLanguage.German:
			lang = "de";
			break;
		case SystemLanguage.Greek:
			lang = "el";
			break;
		// Hebrew maps to iw and Indonesian below to in; any lookup table keyed by these results
		// must use the same codes.
		case SystemLanguage.Hebrew:
			lang = "iw";
			break;
		case SystemLanguage.Hungarian:
			lang = "hu";
			break;
		case SystemLanguage.Icelandic:
			lang = "is";
			break;
		case SystemLanguage.Indonesian:
			lang = "in";
			break;
		case SystemLanguage.Italian:
			lang = "it";
			break;
		case SystemLanguage.Japanese:
			lang = "ja";
			break;
		case SystemLanguage.Korean:
			lang = "ko";
			break;
		case SystemLanguage.Latvian:
			lang = "lv";
			break;
		case SystemLanguage.Lithuanian:
			lang = "lt";
			break;
		case SystemLanguage.Norwegian:
			lang = "no";
			break;
		case SystemLanguage.Polish:
			lang = "pl";
			break;
		case SystemLanguage.Portuguese:
			lang = "pt";
			break;
		case SystemLanguage.Romanian:
			lang = "ro";
			break;
		case SystemLanguage.Russian:
			lang = "ru";
			break;
		// SerboCroatian is a single enum value and maps to the combined sh code.
		case SystemLanguage.SerboCroatian:
			lang = "sh";
			break;
		case SystemLanguage.Slovak:
			lang = "sk";
			break;
		case SystemLanguage.Slovenian:
			lang = "sl";
			break;
		case SystemLanguage.Spanish:
			lang = "es";
			break;
		case SystemLanguage.Swedish:
			lang = "sv";
			break;
		case SystemLanguage.Thai:
			lang = "th";
			break;
		case SystemLanguage.Turkish:
			lang = "tr";
			break;
		case SystemLanguage.Ukrainian:
			lang = "uk";
			break;
		case SystemLanguage.Unknown:
			lang = "en";
			break;
		case SystemLanguage.Vietnamese:
			lang = "vi";
			break;
		}

		return lang;

	}

}
