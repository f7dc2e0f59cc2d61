/*
 * Contract for listing languages, reading the current one and translating keys.
 */
using System.Collections.Generic;

namespace DraraVel.L10N
{
    public interface I_ODD_L10NManager
    {
        Dictionary<string, string> GetLanguages();
        string GetCurrentLanguage();
        string GetLocalizedText(string keyText);
    }
}
