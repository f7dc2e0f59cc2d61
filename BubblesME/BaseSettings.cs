/*
 * Base panel for settings that keeps one meters/feet flag for the whole app and reports changes
 * through the messenger. Init hides the panel and subscribes to the SettingsUseMeters message. It
 * runs from Start, or earlier if a caller invokes it. That message and the UI toggle go through
 * the same check, which calls UpdateSettings only when the flag flips. ShowSettings opens the
 * panel for a named requester, and closes it only when that same requester asks.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;
using FendaTo.Framework;

public class BaseSettings : MonoBehaviour
{
    /// <summary>
    /// Static, so every settings panel reads and writes the same flag.
    /// </summary>
    public static bool SettingsUseMeters;

    protected ODD_Messenger Messenger = new ODD_Messenger();

    protected RectTransform rectTransform;
    protected BaseNodeController bnc;
    protected int SettingsControl;
    protected string SettingsRequester;

    [SerializeField]
    protected SettingsControls.SettingsToggle MetersToggle;

    protected bool IsInitialized;

    public virtual void Init()
    {
        // The guard makes Init idempotent, so a caller may run it before Start without adding the
        // listener twice.
        if(!IsInitialized)
        {
            IsInitialized = true;
            rectTransform = GetComponent<RectTransform>();
            this.gameObject.SetActive(false);
            Messenger.AddMessageListener(OnSettingsUseMeters, "SettingsUseMeters");

            if (MetersToggle != null)
            {
                MetersToggle.toggleObject.isOn = BaseSettings.SettingsUseMeters;
            }
        }
    }

    void OnSettingsUseMeters(string eventFilter, object[] p)
    {
        bool oldtoggle = BaseSettings.SettingsUseMeters;

        BaseSettings.SettingsUseMeters = Messenger.ParseParam<bool>(p, 0);

        if (oldtoggle != BaseSettings.SettingsUseMeters)
        {
            // Passes the flag and its inverse: going from false to true sends (true, false). A
            // repeated message with the same value sends nothing.
            UpdateSettings(BaseSettings.SettingsUseMeters, !BaseSettings.SettingsUseMeters);
        }
    }


    public void OnSetUseMeters(Toggle toggle)
    {
        bool oldtoggle = BaseSettings.SettingsUseMeters;

        BaseSettings.SettingsUseMeters = toggle.isOn;

        if (oldtoggle != BaseSettings.SettingsUseMeters)
        {
            UpdateSettings(BaseSettings.SettingsUseMeters, !BaseSettings.SettingsUseMeters);
        }

        
    }
    
    public virtual void ShowSettings(bool show, string requester)
    {
        if (MetersToggle != null)
        {
            MetersToggle.toggleObject.isOn = BaseSettings.SettingsUseMeters;
        }
        if (show)
        {
            SettingsRequester = requester;
            this.gameObject.SetActive(true);
        }
        else 
        {
            // A hide from a different requester is ignored, so one caller cannot close a panel
            // another caller opened.
            if (SettingsRequester == requester)
            {
                SettingsRequester = "";
                this.gameObject.SetActive(false);
            }
        }
    }

    public virtual void UpdateSettings(bool switchToMeters, bool switchToFeet)
    {
        Messenger.SendMessageImmediate("UpdateSettings", switchToMeters, switchToFeet);
    }

    

    protected virtual void OnDestroy()
    {
        Messenger.Destroy();
        IsInitialized = false;
    }

    void Start()
    {
        Init();
    }

}
