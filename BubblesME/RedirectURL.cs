/*
 * Opens static support pages in the browser, chosen by StaticPage.
 */
using UnityEngine;

public class RedirectURL
{
    public static string TermsPrivacy = "terms-privacy";
    public static string PrivacyPolicy = "privacy-policy";
    public static string TermsOfUse = "terms-conditions";
    public static string Support = "support";
    /// <summary>
    /// The order must match StaticPage, because the enum's integer indexes this array; Privacy (1)
    /// gives privacy-policy.
    /// </summary>
    public static string[] SupportPages = new string[] { TermsOfUse, PrivacyPolicy, TermsPrivacy, Support };
    public enum StaticPage { Terms, Privacy, TermsPrivacy, Support }

    public static void OpenStaticURL(StaticPage p)
    {
        // Removes "capi." and "capi2." from the base URL text, then appends the page slug and a
        // slash.
        Application.OpenURL(BuildData.CAPIBaseURL.ToString().Replace("capi.","").Replace("capi2.", "") + SupportPages[(int)p] + "/");
    }

}
