/*
 * Loads every text asset under the Languages resources folder as a flat JSON map of ID to string,
 * one map per language named after its asset, and serves strings in a current language with the
 * default locale as fallback. Init must run first on the lazily created shared instance: it fills
 * the maps, picks the current language (optionally the device language) and ends in SetLanguage.
 * Lookup, tag and language-switch methods throw until then. GetTagged resolves an ID through Get,
 * then replaces {name} placeholders from a tag map that its parameters also write into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenlara.JSON;

public class LocalisedText
{
    const string LOCALESAVEKEY = "LOCALE";

    /// <summary>
    /// Language that Get reads first; it stays empty until Init or SetLanguage sets it, and IsValid
    /// reports whether it is set.
    /// </summary>
    public string m_CurrentLanguage = string.Empty;
    /// <summary>
    /// Fallback language for Get and SetLanguage; Init assigns it only while it is still empty, so
    /// a second Init keeps the first value.
    /// </summary>
    public string m_DefaultLocale = string.Empty;
    public string m_NativeLanguageName = string.Empty;

    protected Dictionary<string, string> m_Dictionary;
    /// <summary>
    /// Placeholder values for GetTagged, kept between calls: tags passed as GetTagged parameters
    /// stay until ClearTag removes them.
    /// </summary>
    protected Dictionary<string, string> m_Tags;
    protected Dictionary<string, Dictionary<string, string>> m_Languages;
    /// <summary>
    /// Maps the integer load index to the language name, so SelectNextLanguage cycles in the order
    /// Resources.LoadAll returned the assets.
    /// </summary>
    protected SortedList m_AvailableLanguages;
    public List<SystemLanguage> m_SystemLanguageAvailable;

    public delegate void LanguageChangedHandler();
    public static event LanguageChangedHandler LanguageChangedEvent;

    protected static LocalisedText s_Instance = null;

    bool IsInit = false;

    public static LocalisedText Instance
    {
        get
        {
            if (s_Instance == null)
            {
                // The new instance has no languages loaded; Init is still needed.
                s_Instance = new LocalisedText();
            }
            return s_Instance;
        }
    }

    public void Init(string DefaultLocale, bool UseSystemLanguage = false)
    {
        m_Dictionary = new Dictionary<string, string>();

        m_Tags = new Dictionary<string, string>();

        m_Languages = new Dictionary<string, Dictionary<string, string>>();
        // Errors from loading or parsing are logged, not rethrown.
        try
        {
            //found all files
            UnityEngine.Object[] allTextAssets = ((Resources.LoadAll("Languages")));
            m_AvailableLanguages = new SortedList();
            m_SystemLanguageAvailable = new List<SystemLanguage>();

            //load each files
            int Index = 0;
            // The foreach casts each loaded object to TextAsset, so a non-text asset in the
            // folder, or a duplicate asset name at m_Languages.Add, ends in the catch below.
            foreach (TextAsset textAsset in allTextAssets)
            {
                //now load file as JSON file
                JSONObject json = JSONObject.Create(textAsset.text, -2, false, false);
                Dictionary<string, string> dictionnary = json.ToDictionary();

                m_AvailableLanguages.Add(Index, textAsset.name);
                Index++;

                m_Languages.Add(textAsset.name, dictionnary);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error initializing Localizer " + e.Message);
            Debug.LogError(e.StackTrace);
        }

  
        // Init refuses to finish unless a file named exactly as the default locale was loaded,
        // since Get falls back to that language.
        if (!m_AvailableLanguages.ContainsValue(DefaultLocale))
        {
            throw new Exception("Text file is missing for default locale '" + DefaultLocale + "'!!");
        }
  

        if (UseSystemLanguage)
        {
            string Language = GetLanguageCodeFromSystemLanguage(Application.systemLanguage);

            // A supported device language becomes the current one; the default locale stays the
            // fallback for missing text. Unmapped languages give null and are skipped.
            if (!string.IsNullOrEmpty(Language) && m_AvailableLanguages.ContainsValue(Language))
            {
                m_CurrentLanguage = Language;
            }
        }

        if (string.IsNullOrEmpty(m_DefaultLocale))
        {
            m_DefaultLocale = DefaultLocale;
        }

        // IsInit is set first because SetLanguage throws otherwise; the device language is used if
        // one matched, else the default.
        IsInit = true;
        SetLanguage(IsValid() ? m_CurrentLanguage : m_DefaultLocale);
    }

    public bool IsInitialized()
    {
        return IsInit;
    }

    /// <summary>
    /// Maps six Unity system languages to two-letter codes; any other language gives null.
    /// </summary>
    public static string GetLanguageCodeFromSystemLanguage(SystemLanguage language)
    {
        switch (language)
        {
            case SystemLanguage.French:
                return "fr";
            case SystemLanguage.English:
                return "en";
            case SystemLanguage.Italian:
                return "it";
            case SystemLanguage.German:
                return "de";
            case SystemLanguage.Spanish:
                return "es";
            case SystemLanguage.Portuguese:
                return "pt";

        }
        return null;
    }

    public bool IsValid()
    {
        return m_CurrentLanguage.Length > 0;
    }

    /// <summary>
    /// Moves to the next language in load order, wrapping from the last back to the first: with en,
    /// fr, de loaded, de goes to en.
    /// </summary>
    public void SelectNextLanguage()
    {
        if (IsInit == false) throw new System.Exception("LocalisedText Init First");

        for (int Index = 0; Index < m_AvailableLanguages.Count; Index++)
        {
            if ((string)m_AvailableLanguages.GetByIndex(Index) == m_CurrentLanguage)
            {
                if (Index == m_AvailableLanguages.Count - 1)
                {
                    SetLanguage((string)m_AvailableLanguages.GetByIndex(0));
                }
                else
                {
                    SetLanguage((string)m_AvailableLanguages.GetByIndex(Index + 1));
                }
                break;
            }
        }
    }

    /// <summary>
    /// Tries the exact name, then, for names longer than two characters, the part before the first
    /// '-', then any loaded name whose part before '-' equals it. For "fr-CA" that is "fr-CA", else
    /// "fr", else the first "fr-…" key met while enumerating. A match fires LanguageChangedEvent
    /// and returns true; with no match the default locale becomes current without the event, and
    /// false is returned.
    /// </summary>
    public bool SetLanguage(string _Language)
    {
        if (IsInit == false) throw new System.Exception("LocalisedText Init First");

        if (m_Languages.ContainsKey(_Language))
        {
            m_CurrentLanguage = _Language;
            TriggerLanguageChanged();
            return true;
        }

        //lets check if we dont have only the language and not the region
        if (_Language.Length > 2)
        {
            string[] splittedLanguageName = _Language.Split('-');
            string language = splittedLanguageName[0];

            if (m_Languages.ContainsKey(language))
            {
                m_CurrentLanguage = language;
                TriggerLanguageChanged();
                return true;
            }
            else
            {
                //lets go through all the languages to see if there is a partial match
                foreach (var lang in m_Languages.Keys)
                {
                    if (lang.Length > 2)
                    {
                        string[] splittedLang = lang.Split('-');
                        string curLang = splittedLang[0];

                        if (language == curLang)
                        {
                            m_CurrentLanguage = lang;
                            TriggerLanguageChanged();
                            return true;
                        }
                    }
                }
            }
        }

        m_CurrentLanguage = m_DefaultLocale;
        return false;
    }

    void TriggerLanguageChanged()
    {
        if (LanguageChangedEvent != null)
        {
            LanguageChangedEvent();
        }
    }

    public void SetTag(string _Tag, string _Value)
    {
        if (IsInit == false) throw new System.Exception("LocalisedText Init First");
        m_Tags[_Tag] = _Value;
    }

    public void ClearTag(string _Tag)
    {
        if (IsInit == false) throw new System.Exception("LocalisedText Init First");
        m_Tags.Remove(_Tag);
    }

    public string GetTag(string _Tag)
    {
        if (IsInit == false) throw new System.Exception("LocalisedText Init First");
        string forTag;
        if (m_Tags.TryGetValue(_Tag, out forTag))
        {
            return forTag;
        }

        return string.Empty;
    }

    public string Get(string _UID)
    {
        if (IsInit == false) throw new System.Exception("LocalisedText Init First");
        string forUid;
        // An empty string in the current language counts as missing and falls back to the default
        // locale, whose entry is returned even if empty; an ID found in neither language comes
        // back unchanged.
        if (m_Languages[m_CurrentLanguage].TryGetValue(_UID, out forUid) && forUid != string.Empty) return forUid;
        if (m_Languages[m_DefaultLocale].TryGetValue(_UID, out forUid)) return forUid;

        return _UID;
    }

    public string GetTagged(string _UID, params string[] _Params)
    {
        if (IsInit == false) throw new System.Exception("LocalisedText Init First");
        string value = Get(_UID);

        if (_Params != null && _Params.Length > 0)
        {
            // Parameters are read as name/value pairs and stored through SetTag. An odd last name
            // with no value is ignored. For example, ("name", "Ann") turns "Hi {name}" into "Hi
            // Ann".
            for (int i = 0; i < _Params.Length - 1; i = i + 2)
            {
                SetTag(_Params[i], _Params[i + 1]);
            }
        }
        int index = value.IndexOf('{');
        while (index >= 0)
        {
            // This is the first '}' after the '{'. It is -1 when there is none, which throws.
            int nextIndex = value.IndexOf('}', index);
            if (nextIndex < index)
            {
                throw new System.Exception("Missing end of tag");
            }
            string tag = value.Substring(index, nextIndex - index + 1);
            // The name between the braces is trimmed, so "{ name }" looks up "name".
            string tagName = tag.Substring(1, tag.Length - 2).Trim();
            string replace = GetTag(tagName);
            if (replace.Length > 0)
            {
                // Replace swaps every occurrence of this exact tag text, and the search then
                // restarts from the start of the new string.
                value = value.Replace(tag, replace);
            }
            else
            {
                // An unknown or empty-valued tag stops substitution, leaving it and any later
                // placeholders as written.
                break;
            }
            index = value.IndexOf('{');
        }

        return value;
    }

}
