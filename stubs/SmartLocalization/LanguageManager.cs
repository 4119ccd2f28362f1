// Replacement for Smart Localization (SmartLocalization.LanguageManager): the files import the namespace and call no
// member yet. The manager reads the language's .resx text asset (Resources/Localization/Language[.code]) into a key-text
// table; the engine's assets are blank here, so the table holds what a test or the player sets.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode, englishName, nativeName;
        public SmartCultureInfo(string languageCode, string englishName, string nativeName) { this.languageCode = languageCode; this.englishName = englishName; this.nativeName = nativeName; }
    }

    public class LanguageManager
    {
        public const string ResourceFolder = "Localization/";
        static LanguageManager s_Instance;
        public static LanguageManager Instance { get { return s_Instance ?? (s_Instance = new LanguageManager()); } }
        public static bool HasInstance { get { return s_Instance != null; } }

        public Dictionary<string, string> LanguageDatabase { get; private set; }
        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }
        public event Action<LanguageManager> OnChangeLanguage;

        LanguageManager()
        {
            LanguageDatabase = new Dictionary<string, string>();
            ChangeLanguage("ja");
        }

        public void ChangeLanguage(string languageCode)
        {
            var table = new Dictionary<string, string>();
            var asset = Resources.Load<TextAsset>(ResourceFolder + "Language." + languageCode) ?? Resources.Load<TextAsset>(ResourceFolder + "Language");
            if (asset != null && !string.IsNullOrEmpty(asset.text))
            {
                foreach (var data in XDocument.Parse(asset.text).Root.Elements("data"))
                {
                    var name = (string)data.Attribute("name");
                    var value = data.Element("value");
                    if (name != null) table[name] = value != null ? value.Value : "";
                }
            }
            LanguageDatabase = table;
            CurrentlyLoadedCulture = new SmartCultureInfo(languageCode, languageCode, languageCode);
            if (OnChangeLanguage != null) OnChangeLanguage(this);
        }

        public bool HasKey(string key) { return key != null && LanguageDatabase.ContainsKey(key); }
        public string GetTextValue(string key) { string v; return key != null && LanguageDatabase.TryGetValue(key, out v) ? v : null; }
        public List<string> GetKeysWithinCategory(string category)
        {
            var keys = new List<string>();
            foreach (var k in LanguageDatabase.Keys) if (k.StartsWith(category + ".", StringComparison.Ordinal)) keys.Add(k);
            return keys;
        }
    }
}
