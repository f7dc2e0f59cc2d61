/*
 * Popup that shows the installed and latest app versions and lets the user start the update or
 * dismiss it. Escape dismisses it, while Return or Delete sends START_APP_UPDATE. Both paths then
 * hide the popup by the name taken from the UIPopup on the same object.
 */
using UnityEngine;
using DraraVel.Context;
using Bubbles;
using TMPro;

public class AppUpdate : MyMonoBehaviour
{
    [SerializeField] private TMP_Text CurrentVersionText;
    [SerializeField] private TMP_Text NewVersionText;
    [SerializeField] private AppUpdate Other;

    private UIPopup LocalUIPopup;

    public override void Awake()
    {
        base.Awake();
        LocalUIPopup = gameObject.GetComponent<UIPopup>();
        Other = LocalUIPopup?.GetOtherObject<AppUpdate>();
    }

    private void Start()
    {
        if (CurrentVersionText != null)
        {
            CurrentVersionText.text = BubblesAppManager.InstalledAppVersion;
        }
        if (NewVersionText != null)
        {
            NewVersionText.text = BubblesAppManager.LatestAppVersion;
        }

    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnUpdateStart(true);
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Delete))
        {
            OnUpdateStart();
        }
    }

    public void OnUpdateStart(bool cancel = false)
    {
        if (!cancel)
        {
            aja.SendMessageImmediate("START_APP_UPDATE");
        }

        // Hiding uses the popup name, so a UIPopup component must be on this object; cancelling
        // skips only the update message.
        aja.SendMessage("HidePopup", LocalUIPopup.PopupBase.PopupName);
    }

}
