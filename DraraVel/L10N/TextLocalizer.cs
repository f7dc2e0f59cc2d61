/*
 * Translates every TextMeshPro text under a hierarchy through the registered localization manager,
 * and translates them again when "LanguageChanged" arrives. Only the localizer on the hierarchy
 * root does the work. The first pass records each text's original content as its key, so later
 * passes translate from the key rather than from already translated text.
 */
using System.Collections.Generic;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;

namespace DraraVel.L10N {
[AddComponentMenu ("Example Studio/L10N/Text Localizer")]
public class TextLocalizer : MonoBehaviour {
    private List<TMP_Text> TextObjects = new List<TMP_Text> ();
    private bool KeysInitialized;

    /// <summary>
    /// The l10n keys.
    /// </summary>
    private Dictionary<TMP_Text, string> L10NKeys = new Dictionary<TMP_Text, string> ();

	[SerializeField]
    private static string LocalCurrentLanguage = "en";
    protected ODD_Messenger Messenger = new ODD_Messenger ();

	public static string CurrentLanguage {
		get {
			return ODD_L10NManager.RegisteredInstance.GetCurrentLanguage ();
		}
	}

    /// <summary>
    /// Holds the root's localizer, or this one if the root has none. A localizer on a child does
    /// nothing while the root has one.
    /// </summary>
    TextLocalizer MasterLocalizer;

    private void Awake () {
        //we only need one playerlocalizer
        MasterLocalizer = transform.root.GetComponent<TextLocalizer> ();
        if (MasterLocalizer == null) {
            MasterLocalizer = this;
        }

        // The true argument includes inactive children. The list is filled only here, so texts
        // created later are not localized.
        GetComponentsInChildren (true, TextObjects);
        LocalIze ();
        Messenger.AddMessageListener (OnLanguageChange, "LanguageChanged");

    }
    protected virtual void OnDestroy () {
        Messenger.Destroy ();
    }
    private void OnLanguageChange (string evenrFilter, object [] eventParams) {
        string newLang = Messenger.ParseParam<string> (eventParams, 0);
        // Keeps the previous value when the message carries no identifier. The texts themselves
        // are looked up with the manager's current language, not with this field.
        LocalCurrentLanguage = string.IsNullOrEmpty (newLang) ? LocalCurrentLanguage : newLang;
        LocalIze ();
    }
    private void LocalIze () {
        if (MasterLocalizer == null || MasterLocalizer == this) {
            foreach (TMP_Text tx in TextObjects) {
                if (!KeysInitialized) {
                    L10NKeys [tx] = tx.text;
                }
                // Texts that are currently empty are skipped, on the first pass and on later ones.
                if (!string.IsNullOrEmpty (tx?.text)) {
                    string txKey = L10NKeys [tx];
                    if (!string.IsNullOrEmpty (txKey)) {
                        tx.text = ODD_L10NManager.RegisteredInstance.GetLocalizedText (txKey);
                    }
                }
            }

            KeysInitialized = true;
        }
    }
    /// <summary>
    /// Gets the localizable strings.
    /// </summary>
    /// <returns>The localizable strings.</returns>
    public List<string> GetL10NStrings () {
        // Returns the texts as currently displayed, which after localization are translated
        // strings rather than the stored keys.
        if (TextObjects == null || TextObjects.Count == 0) {
            GetComponentsInChildren (true, TextObjects);
        }

        List<string> tStrings = new List<string> ();
        foreach (TMP_Text tx in TextObjects) {
            if (!string.IsNullOrEmpty (tx?.text)) {
                tStrings.Add (tx.text);
            }
        }
        return tStrings;
    }
    public static string LocalizeString (string s) {
        return ODD_L10NManager.RegisteredInstance.GetLocalizedText (s);
    }
    public static Dictionary<string, string> Languages {
        get { return ODD_L10NManager.RegisteredInstance.GetLanguages (); }
    }
}
}
