/*
 * Drives a popup for creating a run type from a typed name and a colour chosen with an HSV picker.
 * The swatch starts at the default run type's colour. The picker opens seeded with the swatch
 * colour and writes its choice back when closed. Creation is awaited, and the popup closes only on
 * success.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using HSVPicker;
using FendaTo.Framework;

public class PopupCreateRunType : MyMonoBehaviour
{
    [SerializeField] private TMP_InputField RunTypeName;
    [SerializeField] private Image RunTypeColorImage;
    [SerializeField] private Button CreateRunTypeButton;

    private UIPopup UIPopup;

    [SerializeField] private GameObject ColorPickerFrame;
    [SerializeField] private ColorPicker ColorPicker;

    void Start()
    {
        UIPopup = gameObject.GetComponent<UIPopup>();
        if(RunTypeColorImage != null)
        {
            RunTypeColorImage.color = ColoredStringHelper.ParseHexToColor(Bubbles_ME.Wiring.WiringData.DefaultRunType.color); ;
        }
        ColorPickerFrame.SetActive( false );
    }

    public async void OnCreateRunType()
    {
        // Disabled during the await so repeated clicks cannot start duplicate creations; it is
        // turned back on if creation fails.
        CreateRunTypeButton.interactable = false;
        (string nodeId, string nodeTypeId) =  Bubbles_ME.Wiring.WiringData.GetRunTypeNodeData();
     

        // The colour is stored as hex, and the node ids come from the wiring data rather than from
        // the popup.
        if(await  Bubbles_ME.Wiring.WiringData.CreateRunType( new Bubbles_ME.Wiring.RunType() { name = RunTypeName.text , color  = ColoredStringHelper.ParseColorToHex(RunTypeColorImage.color), nodeId = nodeId, nodeTypeId = nodeTypeId})){

        SendMessage( "RunTypeCreated" );
        PopupManager.PropertiesEnabled = true;

            UIPopup.CloseMe();
        }
        else
        {
            CreateRunTypeButton.interactable = true;
        }
    }
    public void OnChangeRunTypeColor()
    {
        Color color = RunTypeColorImage.color;
        ColorPicker.CurrentColor = color;
        ColorPickerFrame.SetActive( true );
    }
    public void OnChangeRunTypeName()
    {
        // The button can only be pressed when the name is non-empty.
        CreateRunTypeButton.interactable = !string.IsNullOrEmpty( RunTypeName.text);
    }

    public void OnColorPickerClose()
    {
        var color = ColorPicker.CurrentColor;
        RunTypeColorImage.color = color;
        ColorPickerFrame.SetActive( false );
    }

    public void OnClose()
    {
        PopupManager.PropertiesEnabled = true;
        UIPopup.CloseMe();
    }
}
