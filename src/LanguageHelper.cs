/*
 * Maps Unity's Application.systemLanguage to an upper-case two-letter code with a switch, with
 * "EN" for Unknown and for any language not listed. It is static and keeps no state, so each call
 * reads the current system language again.
 */
using UnityEngine;

public class LanguageHelper
{
	public static string Get2LetterISOCodeFromSystemLanguage()
	{
		SystemLanguage language = Application.systemLanguage;
		// The default covers every enum value that has no case below.
		string twoLetterLanguageCode = "EN";
		switch (language)
		{
		case SystemLanguage.Afrikaans:
			twoLetterLanguageCode = "AF";
			break;
		case SystemLanguage.Arabic:
			twoLetterLanguageCode = "AR";
			break;
		case SystemLanguage.Basque:
			twoLetterLanguageCode = "EU";
			break;
		case SystemLanguage.Belarusian:
			twoLetterLanguageCode = "BY";
			break;
		case SystemLanguage.Bulgarian:
			twoLetterLanguageCode = "BG";
			break;
		case SystemLanguage.Catalan:
			twoLetterLanguageCode = "CA";
			break;
		// All three Chinese values collapse to "ZH", with no split by script.
		case SystemLanguage.Chinese:
		case SystemLanguage.ChineseSimplified:
		case SystemLanguage.ChineseTraditional:
			twoLetterLanguageCode = "ZH";
			break;
		case SystemLanguage.Czech:
			twoLetterLanguageCode = "CS";
			break;
		case SystemLanguage.Danish:
			twoLetterLanguageCode = "DA";
			break;
		case SystemLanguage.Dutch:
			twoLetterLanguageCode = "NL";
			break;
		case SystemLanguage.English:
			twoLetterLanguageCode = "EN";
			break;
		case SystemLanguage.Estonian:
			twoLetterLanguageCode = "ET";
			break;
		case SystemLanguage.Faroese:
			twoLetterLanguageCode = "FO";
			break;
		case SystemLanguage.Finnish:
			twoLetterLanguageCode = "FI";
			break;
		case SystemLanguage.French:
			twoLetterLanguageCode = "FR";
			break;
		case SystemLanguage.German:
			twoLetterLanguageCode = "DE";
			break;
		case SystemLanguage.Greek:
			twoLetterLanguageCode = "EL";
			break;
		case SystemLanguage.Hebrew:
			// Codes are returned as written here, for example "IW" for Hebrew, "IN" for
			// Indonesian, "BY" for Belarusian and "SH" for Serbo-Croatian, so any code that
			// matches on them must use these strings.
			twoLetterLanguageCode = "IW";
			break;
		case SystemLanguage.Hungarian:
			twoLetterLanguageCode = "HU";
			break;
		case SystemLanguage.Icelandic:
			twoLetterLanguageCode = "IS";
			break;
		case SystemLanguage.Indonesian:
			twoLetterLanguageCode = "IN";
			break;
		case SystemLanguage.Italian:
			twoLetterLanguageCode = "IT";
			break;
		case SystemLanguage.Japanese:
			twoLetterLanguageCode = "JA";
			break;
		case SystemLanguage.Korean:
			twoLetterLanguageCode = "KO";
			break;
		case SystemLanguage.Latvian:
			twoLetterLanguageCode = "LV";
			break;
		case SystemLanguage.Lithuanian:
			twoLetterLanguageCode = "LT";
			break;
		case SystemLanguage.Norwegian:
			twoLetterLanguageCode = "NO";
			break;
		case SystemLanguage.Polish:
			twoLetterLanguageCode = "PL";
			break;
		case SystemLanguage.Portuguese:
			twoLetterLanguageCode = "PT";
			break;
		case SystemLanguage.Romanian:
			twoLetterLanguageCode = "RO";
			break;
		case SystemLanguage.Russian:
			twoLetterLanguageCode = "RU";
			break;
		case SystemLanguage.SerboCroatian:
			twoLetterLanguageCode = "SH";
			break;
		case SystemLanguage.Slovak:
			twoLetterLanguageCode = "SK";
			break;
		case SystemLanguage.Slovenian:
			twoLetterLanguageCode = "SL";
			break;
		case SystemLanguage.Spanish:
			twoLetterLanguageCode = "ES";
			break;
		case SystemLanguage.Swedish:
			twoLetterLanguageCode = "SV";
			break;
		case SystemLanguage.Thai:
			twoLetterLanguageCode = "TH";
			break;
		case SystemLanguage.Turkish:
			twoLetterLanguageCode = "TR";
			break;
		case SystemLanguage.Ukrainian:
			twoLetterLanguageCode = "UK";
			break;
		// Listed explicitly, but it gives the same result as the default.
		case SystemLanguage.Unknown:
			twoLetterLanguageCode = "EN";
			break;
		case SystemLanguage.Vietnamese:
			twoLetterLanguageCode = "VI";
			break;
		}
		return twoLetterLanguageCode;
	}
}
