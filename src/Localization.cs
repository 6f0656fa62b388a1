using UnityEngine;

/// <summary>
/// Texts by key for the chosen language, from Resources/localization (English when the language or a key is missing,
/// the key itself when English lacks it too).
/// </summary>
public class Localization
{
    static Localization _instance;
    AMUtils.AMJSONObject all;
    string language = "EN";

    public static Localization instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Localization();
                TextAsset asset = Resources.Load<TextAsset>("localization");
                _instance.all = new AMUtils.AMJSONObject(asset != null ? asset.text : "{}", false);
            }
            return _instance;
        }
    }

    public static string GetDeviceLang()
    {
        return LanguageHelper.Get2LetterISOCodeFromSystemLanguage();
    }

    public static void ResetLanguage(string lang)
    {
        instance.language = instance.all.HasField(lang) ? lang : "EN";
        Debug.Log("Language: " + instance.language);
    }

    public static string GetText(string key)
    {
        return instance.GetTextByKey(key);
    }

    public string GetTextByKey(string key)
    {
        foreach (string lang in new[] { language, "EN" })
        {
            AMUtils.AMJSONObject texts = all.GetField(lang);
            if (texts != null && texts.HasField(key))
            {
                return texts.GetField(key).str;
            }
        }
        return key;
    }
}
