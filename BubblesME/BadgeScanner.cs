/*
 * Alternates a badge scanner between an idle icon and a tapped icon and model on a repeating
 * timer. SetTappedOn and SetTappedOff schedule each other through Invoke, using durations read
 * from PlayerPrefs in Start (10 and 1 seconds when unset). Either message replaces one duration
 * and restarts the cycle from the idle state.
 */
using FendaTo;
using UnityEngine;

public class BadgeScanner : MyMonoBehaviour
{

    [SerializeField]
    GameObject IconOff;

    [SerializeField]
    GameObject IconTapped;

    [SerializeField]
    GameObject ModelTapped;

    /// <summary>
    /// TappedOnTime is the delay before the tapped state appears, so it sets how long the idle icon
    /// shows; TappedOffTime is how long the tapped state lasts.
    /// </summary>
    private int TappedOnTime;
    private int TappedOffTime;

    private const string BadgeScannerTimeOnPref = "FendaToBadgeScannerTappedOnTime";
    private const string BadgeScannerTimeOffPref = "FendaToBadgeScannerTappedOffTime";


    void Start()
    {
        TappedOnTime = PlayerPrefs.GetInt(BadgeScannerTimeOnPref, 10);
        TappedOffTime = PlayerPrefs.GetInt(BadgeScannerTimeOffPref, 1);
        Messenger.AddMessageListener(BadgeScannerSetOnTappedTime, "BadgeScannerSetOnTappedTime", "", "");
        Messenger.AddMessageListener(BadgeScannerSetOffTappedTime, "BadgeScannerSetOffTappedTime", "", "");
        Invoke("SetTappedOn", TappedOnTime);
    }

    void SetTappedOn()
    {
        ShowTapped(true);
        Invoke("SetTappedOff", TappedOffTime);
    }

    void SetTappedOff()
    {
        ShowTapped(false);
        Invoke("SetTappedOn", TappedOnTime);
    }

    void ShowTapped(bool show)
    {
        if (IconOff != null)
            IconOff.SetActive(!show);
        if (IconTapped != null)
            IconTapped.SetActive(show);
        if (ModelTapped != null)
            ModelTapped.SetActive(show);
    }

    void BadgeScannerSetOnTappedTime(string filter, object[] p)
    {
        TappedOnTime = Messenger.ParseParam<int>(p, 0);
        // CancelInvoke with no arguments drops every pending Invoke on this component, so the old
        // schedule cannot run alongside the new one.
        CancelInvoke();
        ShowTapped(false);
        Invoke("SetTappedOn", TappedOnTime); 
    }

    void BadgeScannerSetOffTappedTime(string filter, object[] p)
    {
        TappedOffTime = Messenger.ParseParam<int>(p, 0);
        CancelInvoke();
        ShowTapped(false);
        Invoke("SetTappedOn", TappedOnTime);
    }
    
}
