/*
 * Loads per-language JSON string tables and answers key lookups against the active one. Initialize
 * registers a "ChangeLanguage" listener, reads the last choice saved in PlayerPrefs under "L10N"
 * and loads it, using "en" when that choice is not a known identifier. LoadLocalizationFile looks
 * in the persistent data folder first, then in bundled Resources. It caches the parsed node per
 * identifier and, on success, makes that language current and saves it. GetLocalizedText reads
 * from the cache and returns the key itself whenever no text is found, so callers always get a
 * displayable string.
 */
using System.Collections.Generic;
using System.Text;
using DraraVel.Eventing;
using DraraVel.JSON;
using DraraVel.Management;
using UnityEngine;

namespace DraraVel.L10N {
public class ODD_L10NManager : ODD_ManagerBase<I_ODD_L10NManager>, I_ODD_L10NManager {
    /// <summary>
    /// Parsed language files keyed by identifier. A file is read at most once, and later switches
    /// back to it are served from here.
    /// </summary>
    protected Dictionary<string, ODD_JSONNode> LanguageDictionary = new Dictionary<string, ODD_JSONNode> ();
    /// <summary>
    /// Maps display name to identifier, e.g. "English (US)" to "en". Initialize accepts a saved
    /// identifier only if it appears among these values.
    /// </summary>
    protected Dictionary<string, string> Languages = new Dictionary<string, string> ();
    protected ODD_Messenger Messenger = new ODD_Messenger ();
    /// <summary>
    /// Gets or sets the current language identifier which is retrievable via property or static ODD_ManagerBase call.. example: "en-US".
    /// </summary>
    /// <value>The current language identifier.</value>
    public string CurrentLanguageIdentifier { get; set; }
    ~ODD_L10NManager () {
        Messenger.Destroy ();
    }
    public static I_ODD_L10NManager RegisteredInstance {
        get {
            return ODD_Manager.getManager<I_ODD_L10NManager> ();
        }
    }
    public override void Initialize () {
        Manager = this;
        Messenger.AddMessageListener (OnChangeLanguage, "ChangeLanguage");
        CurrentLanguageIdentifier = "en";
        string langString = PlayerPrefs.GetString ("L10N");
       
        // Must run before the check below, because an empty table would make every saved
        // identifier fall back to "en".
        LoadLocalizedLanguages ();
        if (string.IsNullOrEmpty (langString) || !Languages.ContainsValue (langString)) {
            langString = "en";
        }
       
        LoadLocalizationFile (langString);
    }
    private void LoadLocalizedLanguages () {
        Languages ["English (US)"] = "en";
    }
    /// <summary>
    /// Expects the new identifier as the first parameter. "LanguageChanged" is sent with the
    /// now-current identifier only when the file loaded, so listeners are not told about failed
    /// switches.
    /// </summary>
    private void OnChangeLanguage (string eventFilter, params object [] eventParams) {
        string localIdentifier = Messenger.ParseParam<string> (eventParams, 0);
        if (!string.IsNullOrEmpty (localIdentifier) && LoadLocalizationFile (localIdentifier)) {
            Messenger.SendMessage ("LanguageChanged", CurrentLanguageIdentifier);
        }
    }
    public override void Update () {
    }
    public override void Teardown () {
        Messenger.Destroy ();
        LanguageDictionary.Clear ();
        LanguageDictionary = null;
        base.Teardown ();
    }
    public Dictionary<string, string> GetLanguages () {
        return Languages;
    }
    public string GetCurrentLanguage () {
        return CurrentLanguageIdentifier;
    }
    /// <summary>
    /// Gets the localized text given key using current overall language identifier property.
    /// </summary>
    /// <returns>The localized text.</returns>
    /// <param name="keyText">Key text.</param>
    public string GetLocalizedText (string keyText) {
        return GetLocalizedText (keyText, CurrentLanguageIdentifier);
    }
    public string GetLocalizedText (string keyText, string languageIdentifier) {
        string val = keyText;
        // The lookup goes through the "en_US" node under the language file's root, whatever the
        // language. For example, key "Play" with "en" loaded reads
        // LanguageDictionary["en"]["en_US"]["Play"]. A null or empty key, or a language not yet
        // loaded, returns the key unchanged.
        if (!string.IsNullOrEmpty (languageIdentifier) && LanguageDictionary.ContainsKey (languageIdentifier) && (!string.IsNullOrEmpty (keyText))) {
            val = LanguageDictionary [languageIdentifier] ["en_US"] [keyText];
            if (string.IsNullOrEmpty (val)) {
                val = keyText;
            }
        }
        return val;
    }
    public bool LoadLocalizationFile (string languageIdentifier) {
        bool success = false;
        if (string.IsNullOrEmpty (languageIdentifier)) {
            return false;
        }

        // The persistent data folder is tried first, so a file placed there takes precedence over
        // the Resources asset of the same name. folderPath only feeds the warning messages.
        if (!LanguageDictionary.ContainsKey (languageIdentifier)) {
            string fileContent;
            string folderPath;
            folderPath = Application.persistentDataPath + "/L10N";
            fileContent = FileManager.Read (folderPath, languageIdentifier + ".json");
            if (string.IsNullOrEmpty (fileContent)) {
                folderPath = Application.dataPath + "/Resources";
                //Load Bundled Asset
                TextAsset langFile = Resources.Load<TextAsset> (languageIdentifier);
                if (langFile != null) {
                    fileContent = langFile.text;
                }
                else {
                    Debug.LogWarning ("LangFile Asset Missing : " + folderPath + "/" + languageIdentifier);
                }
            }
            if (!string.IsNullOrEmpty (fileContent)) {
                ODD_JSONNode data = ODD_JSONNode.Parse (fileContent);
                // A parse failure leaves both the cache and the current language unchanged.
                if (data == null) {
                    success = false; //invalid file content
                }
                else {
                    success = true;
                    LanguageDictionary [languageIdentifier] = data; //content is in and valid, save key/val
                }
            }
            else {
                Debug.LogWarning ("Language file Missing : " + folderPath + "/" + languageIdentifier);
            }
        }
        else {
            success = true; //already loaded
        }
        // A fresh load and an already cached one both switch the current language and persist it,
        // so the next Initialize restores it.
        if (success) {
            CurrentLanguageIdentifier = languageIdentifier;
            PlayerPrefs.SetString ("L10N", CurrentLanguageIdentifier);
        }
        return success;
    }
}
}
