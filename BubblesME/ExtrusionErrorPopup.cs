/*
 * Shows the error code of a failed extrusion request in a popup, and on close discards the floor
 * node that was being extruded and hides the progress bar.
 */
using RestService;
using RestIntegration;
using TMPro;
using UnityEngine;
using FendaTo.Framework;

public class ExtrusionErrorPopup : MyMonoBehaviour
{
    private SimpleWebResult Result;
    private NodeModel Floor;

    [SerializeField] private TextMeshProUGUI ErrorCodeText;

    void Start()
    {
        object[] p = PopupManager.GetPopupParameters("ExtrusionError", true);

        // The two values are read from slots 1 and 2 of the parameter array stored for
        // "ExtrusionError".
        Result = sendMessage.ParseParam<SimpleWebResult>(p, 1);
        Floor = sendMessage.ParseParam<NodeModel>(p, 2);

        ErrorCodeText.text = Result.Code.ToString();
    }

    public void OnClose()
    {
        sendMessage.SendMessage("ConfirmDeleteNode", "", "", Floor);

        sendMessage.SendMessage("HidePopup", "ProgressBar");
    }
}
