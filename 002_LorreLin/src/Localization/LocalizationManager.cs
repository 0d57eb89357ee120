/*
 * Keeps one instance across scenes that picks a language from PlayerPrefs, parses a translation
 * table from an XML text asset, and announces the language through a static event. Awake restores
 * the language before loading strings and raising OnLanguageChanged, so labels already subscribed
 * refresh against a full table. SetLanguage and the two cycle methods save the choice and raise
 * the event. Get resolves a key to the current language, then English, then the key itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LorreLin.Localization
{
    /// <summary>
    /// The values serve as ints in PlayerPrefs and as XML element names, so reordering or renaming
    /// them changes saved choices and which translations match.
    /// </summary>
    public enum Language
    {
        English,
        Turkish,
        Spanish,
        Thai
    }

    /// <summary>
    /// Persistent Singleton Manager handling real-time language switching, 
    /// PlayerPrefs caching, and localization string lookups loaded from an XML TextAsset.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        public static LocalizationManager Instance { get; private set; }

        public static event Action<Language> OnLanguageChanged;

        public Language CurrentLanguage => currentLanguage;

        [Header("XML Resource Path")]
        [Tooltip("Path inside Resources/ folder without extension")]
        [SerializeField] private string resourcesXmlPath = "Localization/strings";

        /// <summary>
        /// When set, this asset is read instead of the Resources path.
        /// </summary>
        [Tooltip("Optional direct TextAsset reference")]
        [SerializeField] private TextAsset customXmlAsset;

        [Header("Current State")]
        [SerializeField] private Language currentLanguage = Language.English;

        // Key -> Dictionary(Language -> LocalizedString)
        private readonly Dictionary<string, Dictionary<Language, string>> stringTable = new Dictionary<string, Dictionary<Language, string>>();

        private const string PrefKey = "SB_SelectedLanguage";

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                
                LoadSavedLanguage();
                LoadStringsFromXml();
                
                OnLanguageChanged?.Invoke(currentLanguage);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void LoadSavedLanguage()
        {
            // Until the int under this key is 1, the language is forced to English and English is
            // written back.
            bool hasCompletedFirstRun = PlayerPrefs.GetInt("SB_FirstRunCompleted", 0) == 1;
            if (!hasCompletedFirstRun)
            {
                currentLanguage = Language.English;
                PlayerPrefs.SetInt(PrefKey, (int)Language.English);
                return;
            }

            int saved = PlayerPrefs.GetInt(PrefKey, (int)Language.English);
            // Out-of-range saved values are clamped, e.g. a stored 7 becomes 3 (Thai) and -1
            // becomes English.
            currentLanguage = (Language)Mathf.Clamp(saved, 0, Enum.GetValues(typeof(Language)).Length - 1);
        }

        public void LoadStringsFromXml()
        {
            // Cleared first so a reload replaces the table rather than merging, and a load that
            // fails early leaves it empty, making Get return keys.
            stringTable.Clear();

            string xmlText = null;

            if (customXmlAsset != null)
            {
                xmlText = customXmlAsset.text;
            }
            else
            {
                TextAsset resourceAsset = Resources.Load<TextAsset>(resourcesXmlPath);
                if (resourceAsset != null)
                {
                    xmlText = resourceAsset.text;
                }
            }

            if (string.IsNullOrEmpty(xmlText))
            {
                Debug.LogError($"[LocalizationManager] Failed to load XML localization file from Resources/{resourcesXmlPath}!");
                return;
            }

            try
            {
                XDocument xmlDoc = XDocument.Parse(xmlText);
                XElement root = xmlDoc.Element("Localization");
                if (root == null)
                {
                    Debug.LogError($"[LocalizationManager] Invalid XML root. Expected <Localization> root node.");
                    return;
                }

                // Each Entry child of the root needs a non-empty key attribute, and its child
                // elements are named after languages.
                foreach (XElement entry in root.Elements("Entry"))
                {
                    XAttribute keyAttr = entry.Attribute("key");
                    if (keyAttr == null || string.IsNullOrEmpty(keyAttr.Value))
                        continue;

                    string key = keyAttr.Value.Trim();
                    Dictionary<Language, string> translations = new Dictionary<Language, string>();

                    foreach (XElement langNode in entry.Elements())
                    {
                        // Element names match enum names ignoring case, so english and ENGLISH
                        // both count; unknown names are dropped, and a repeated language keeps its
                        // last value.
                        if (Enum.TryParse(langNode.Name.LocalName, true, out Language lang))
                        {
                            translations[lang] = langNode.Value.Trim();
                        }
                    }

                    // A duplicate key replaces the earlier entry wholesale, not language by
                    // language.
                    stringTable[key] = translations;
                }

                Debug.Log($"[LocalizationManager] Successfully loaded {stringTable.Count} localization entries from XML.");
            }
            catch (Exception e)
            {
                Debug.LogError($"[LocalizationManager] Error parsing localization XML: {e.Message}");
            }
        }

        public void CycleNextLanguage()
        {
            // Wraps forward, e.g. Thai (3) + 1 = 4, and 4 % 4 = 0 gives English.
            int nextIndex = ((int)currentLanguage + 1) % Enum.GetValues(typeof(Language)).Length;
            SetLanguage((Language)nextIndex);
        }

        public void CyclePreviousLanguage()
        {
            int languages = Enum.GetValues(typeof(Language)).Length;
            // Adding the count keeps the value non-negative before the modulo, e.g. English gives
            // (0 - 1 + 4) % 4 = 3, which is Thai.
            int prevIndex = ((int)currentLanguage - 1 + languages) % languages;
            SetLanguage((Language)prevIndex);
        }

        public void SetLanguage(Language newLanguage)
        {
            // No same-value check, so the preference is saved and listeners refresh even when the
            // language is unchanged.
            currentLanguage = newLanguage;
            PlayerPrefs.SetInt(PrefKey, (int)currentLanguage);
            PlayerPrefs.Save();
            
            OnLanguageChanged?.Invoke(currentLanguage);
        }

        public string Get(string key)
        {
            // A key missing from the table, or one with neither current nor English text, comes
            // back unchanged so the gap shows on screen.
            if (stringTable.TryGetValue(key, out var translations))
            {
                if (translations.TryGetValue(currentLanguage, out string val))
                {
                    return val;
                }
                // Fallback to English
                if (translations.TryGetValue(Language.English, out string fallback))
                {
                    return fallback;
                }
            }
            return key; // Fallback to key itself
        }

        public string GetLanguageDisplayName(Language lang)
        {
            // These names are fixed here rather than read from the XML table, so they read the
            // same in every language.
            switch (lang)
            {
                case Language.English: return "English";
                case Language.Turkish: return "Türkçe";
                case Language.Spanish: return "Español";
                case Language.Thai: return "ไทย (Thai)";
                default: return lang.ToString();
            }
        }
    }
}
