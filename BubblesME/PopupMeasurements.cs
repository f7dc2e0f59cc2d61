/*
 * Popup for entering a wall's real length, in feet.inches or meters, which is then sent as a scale
 * update. Start reads the popup parameters (wall X scale at 1, metric at 2, show-percent at 3,
 * height mode at 4, wall node at 5). It then sets the button for height or scale mode and fills
 * the input for the chosen unit. The update methods parse the input, send UpdateMeasurements with
 * unit, value, scale type and wall node, and hide the popup.
 */
using FendaTo.Framework;
using Bubbles;
using DraraVel;
using DraraVel.L10N;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupMeasurements : MyMonoBehaviour
{
    public static PopupMeasurements Instance;

    public Toggle ToggleFeet;
    public Toggle ToggleMeters;
    public TMP_InputField InputFeet;
    public TMP_InputField InputInches;
    public TMP_InputField InputMeters;
    public TMP_InputField InputFeetInches;
    float MetersScale = 1;
    /// <summary>
    /// Inches per meter; with MetersScale at 1, WallXScale is treated as a length in meters.
    /// </summary>
    float InchesScale = 39.37008f;
    public TMP_Text TMP_RescalePercent;
    public TextMeshProUGUI ButtonText;

    float WallXScale;
    /// <summary>
    /// False until Start, so ToggleUnits calls before then skip the message; it is set before Init
    /// runs.
    /// </summary>
    bool Ready;
    bool scaleHeight;
    WallHeightEdit wallToChangeHeight;

    public GameObject UpdateAllHeightButton;
    
    BaseNodeController WallNode;
    
    UIPopup LocalUIPopup;


    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }
    private void Start()
    {
        Ready = true;
        LocalUIPopup = gameObject.GetComponent<UIPopup>();
        Init();
    }

    public void Init()
    {
        WallXScale = LocalUIPopup.PopupBase.GetPopupParameter<float>(1);
        float CurrentWorldScale = BubblesAppManager.CurrentWorldScale;
        bool metric = LocalUIPopup.PopupBase.GetPopupParameter<bool>(2);
        bool showPercent = LocalUIPopup.PopupBase.GetPopupParameter<bool>(3);
        scaleHeight = LocalUIPopup.PopupBase.GetPopupParameter<bool>(4);
        WallNode = LocalUIPopup.PopupBase.GetPopupParameter<BaseNodeController>(5);
        
        if (scaleHeight){
            UpdateAllHeightButton.SetActive(true); 
            ButtonText.text = "Update Wall Height";
        }
        else{
            UpdateAllHeightButton.SetActive(false);
            ButtonText.text = "Update Scale";
        }


        ToggleFeet.isOn = !metric;
        ToggleMeters.isOn = metric;
        SetInput(ToggleFeet.isOn);
    }

    public void ToggleUnits(Toggle toggle)
    {
        // Calls for a toggle being switched off are ignored, so a unit switch that raises events
        // on both toggles does the work once.
        if (toggle.isOn)
        {
            if (ToggleFeet.isOn)
                SetInput(true);
            else
                SetInput(false);

            if (Ready)
                aja.SendMessage("ME_UPDATE_MEASUREMENTS");
        }
    }


    void SetInput(bool showFeet)
    {
        int feet, inches;
        if (showFeet)
        {
            // Example: WallXScale 2.5 gives 98.425 inches; 98 / 12 floors to 8 feet, and 98.425 -
            // 96 rounds to 2 inches, shown as "8.2".
            float totalInches = InchesScale * WallXScale;
            feet = Mathf.FloorToInt(Mathf.Round(totalInches) / 12);
            inches = Mathf.RoundToInt(totalInches - (feet * 12));
            // The dot separates feet from whole inches and is not a decimal point, so 8 feet 10
            // inches is written "8.10".
            InputFeetInches.text = string.Format("{0}.{1}", feet, inches);
            Bubbles_ME_UI.UIManager.Instance.SetGridScale("Inch");
        }
        else
        {
            float meters = MetersScale * WallXScale;
            // F2 uses the current culture, and float.Parse in UpdateScale reads it back with the
            // same culture.
            InputMeters.text = meters.ToString("F2");
            Bubbles_ME_UI.UIManager.Instance.SetGridScale("Meter");
        }
    }

    public void InputFeetEndEdit(TMP_InputField input)
    {
        InputFeet.text = input.text + "'";
    }
    public void InputInchesEndEdit(TMP_InputField input)
    {
        InputInches.text = input.text + "\"";
    }
    public void InputFeetAndInches(TMP_InputField input)
    {
        string[] split = input.text.Split('.');
        // int.Parse throws on an empty or non-numeric part.
        int feet = int.Parse( split[0] );
        if (split.Length > 1)
        {
            int inches = int.Parse(split[1]);
            // An inch part above 12 keeps only its leading digit: 35 has two digits, divider 10,
            // and 3.5 floors to 3, so "5.35" becomes "5.3".
            if (inches > 12)
            {
                int numDigits = Mathf.FloorToInt(Mathf.Log10(Mathf.Abs(inches))) + 1;
                float divider = Mathf.Pow(10, (numDigits - 1));
                inches = Mathf.FloorToInt(inches / divider);
                input.text = string.Format("{0}.{1}", feet, inches);
            }
        }
    }

    public void UpdateAllHeight()
    {
        Bubbles_ME_UI.UIManager.ScaleType scaleType = Bubbles_ME_UI.UIManager.ScaleType.allWallHeights;
        UpdateScale(scaleType);
        PopupHide(); 
        
    }

    public void UpdateHeight()
    {
        Bubbles_ME_UI.UIManager.ScaleType scaleType = Bubbles_ME_UI.UIManager.ScaleType.singleWallHeight;
        UpdateScale(scaleType);
        PopupHide();
    }

    public void UpdateScale()
    {
        Bubbles_ME_UI.UIManager.ScaleType scaleType;
        if (scaleHeight)
        {
            scaleType = Bubbles_ME_UI.UIManager.ScaleType.singleWallHeight;
        }
        else
        {
            scaleType = Bubbles_ME_UI.UIManager.ScaleType.world;
        }
        UpdateScale(scaleType); 
        PopupHide();
    }

    public void UpdateScale(Bubbles_ME_UI.UIManager.ScaleType scalingType)
    {
        float scale;
        if (ToggleMeters.isOn)
        {
            scale = float.Parse(InputMeters.text);
        }
        else
        {
            string[] split = InputFeetInches.text.Split('.');
            int feet = int.Parse(split[0]);
            int totalInches = feet * 12;
            if (split.Length > 1)
            {
                int inches = int.Parse(split[1]);
                if (inches > 12)
                {
                    int numDigits = Mathf.FloorToInt(Mathf.Log10(Mathf.Abs(inches))) + 1;
                    float divider = Mathf.Pow(10, (numDigits - 1));
                    inches = Mathf.FloorToInt(inches / divider);
                    InputFeetInches.text = string.Format("{0}.{1}", feet, inches);
                }
                totalInches += inches;
            }
            // Imperial mode sends whole inches, so "5.3" gives 63, while metric mode sends meters
            // as typed.
            scale = totalInches;
        }

        // Zero or negative values send nothing, but the callers still hide the popup afterwards.
        if (scale > 0)
        {
            aja.SendMessage("DisableMenuBarHotKeys", false);
            aja.SendMessageImmediate("UpdateMeasurements", "", "", ToggleMeters.isOn, scale, scalingType, WallNode);
        }
    }

    public void Close()
    {
        aja.SendMessage("DisableMenuBarHotKeys", false);
        PopupHide();
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }
}
