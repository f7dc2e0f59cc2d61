/*
 * Progress popup that mirrors loading state each frame. Start disables the component when
 * DontUpdate is set. Otherwise it hides the message and percent labels and shows the design
 * service's loading text if that is enabled. Update copies FloorManager's progress and message,
 * then overrides the message with the service's text while ShowLoadingMessage is on.
 */
using UnityEngine;
using TMPro;
using DraraVel.L10N;

public class PopupProgressBar : MonoBehaviour
{
    public Animator Animator;
    public TextMeshProUGUI Message;
    public TextMeshProUGUI Percent;
    public bool DontUpdate;

    void Start()
    {
        // A disabled component gets no Update calls, so a DontUpdate bar never polls.
        enabled = !DontUpdate;
        if (enabled)
        {
            if(Message != null)
            {
                Message.text = "";
                Message.gameObject.SetActive(false);
            }
            if (Percent != null)
            {
                Percent.gameObject.SetActive(false);
            }
            //If design service 
            if (RestIntegration.DesignWithBubblesService.Instance != null && RestIntegration.DesignWithBubblesService.Instance.ShowLoadingMessage)
            {
                SetMessage(RestIntegration.DesignWithBubblesService.Instance.ProgressLoadingMesssge);
            }
        }
    }
    
    void Update()
    {
        if (Bubbles_ME.FloorManager.Instance != null)
        {
            SetPercent(Bubbles_ME.FloorManager.Instance.MyProgress);
            SetMessage(Bubbles_ME.FloorManager.Instance.MyProgressMessage);
        }

        if (RestIntegration.DesignWithBubblesService.Instance != null && RestIntegration.DesignWithBubblesService.Instance.ShowLoadingMessage)
        {
            SetMessage(RestIntegration.DesignWithBubblesService.Instance.ProgressLoadingMesssge);
        }
    }

    public void SetPercent(float percent)
    {
        if (Percent == null) return;
        // The percent label appears once progress passes zero; nothing here hides it again.
        if(percent > 0)
        {
            Percent.gameObject.SetActive(true);
        }
        // The value is multiplied by 100, so 0.425 shows as "% 42.50".
        float new_percent = percent * 100;
        Percent.text = "% " + new_percent.ToString("0.00");
    }

    public void SetMessage(string message)
    {
        // An empty message does not hide the label; it stays visible if it was shown before.
        if (!string.IsNullOrEmpty(message))
        {
            Message.gameObject.SetActive(true);
        }
        Message.text = TextLocalizer.LocalizeString(message);
    }
}
