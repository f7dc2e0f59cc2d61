/*
 * One row of the sensor properties list, in display mode or test mode as chosen at Init. A display
 * row shows name, icon, current value and the lower–upper tolerance, and joins the shared
 * ToggleGroup to pick the active sensor. It refreshes on "UpdateSensorCurrentValue" for its
 * controller's UniqueId. A test row starts hidden and is shown or hidden by "ShowSensorTest",
 * keyed by sensor name and units. It lets the user step CurrentValue, then broadcasts so the
 * display row re-renders from the same SensorModel. Both modes colour the icon and value through
 * SetColors.
 */
using UnityEngine;
using DraraVel;
using TMPro;
using UnityEngine.UI;
using Sensors;

public class PropertySensor : ODD_Behaviour
{
    [SerializeField] private Image              Background;
    
    [SerializeField] private TextMeshProUGUI    Title;
    [SerializeField] private Image[]            Icons;

    [SerializeField] private TextMeshProUGUI    CurrentValue;
    [SerializeField] private GameObject         CheckMark;
    
    [SerializeField] private TextMeshProUGUI    ToleranceValue;

    [SerializeField] private Color              InToleranceColor;
    [SerializeField] private Color              OutToleranceColor;
    [SerializeField] private Toggle             ToggleActive;

    [SerializeField] private GameObject         ButtonAValueAdjustment;
    
    private SensorModels                        SensorList;
    private SensorModel                         Sensor;

    private string                              UniqueId;

    private int                                 Index;
    
    [Header("Testing")] 
    [SerializeField] private GameObject         TestingText;
    [SerializeField] private GameObject         TestingToggle;
    [SerializeField] private PropertiesSensorToggle  ToggleTesting;
    
    private bool                                Testing;

    /// <summary>
    /// Sensor and SensorList are only assigned inside the branches, so with both controllers null
    /// the calls below dereference null.
    /// </summary>
    public void Init(BaseSensorController baseSensorController, BaseDoorController baseDoorController, SensorModel sensor, int index, ToggleGroup toggleGroup, bool active, bool test)
    {
        if (baseSensorController != null)
        {
            SensorList = baseSensorController.SensorList;
            UniqueId = baseSensorController.UniqueId;
            Sensor = sensor;
        }
        else if (baseDoorController != null)
        {
            SensorList = baseDoorController.SensorList;
            UniqueId = baseDoorController.UniqueId;
            Sensor = sensor;
        }

        Index = index;

        SetTitle(Sensor.Name);
        // SensorType cast to int indexes Icons, so Icons needs an entry for every type value.
        SetIcon((int) SensorList.SensorType);
        SetColors((int)SensorList.SensorType, Sensor.CurrentValue, Sensor.ToleranceUpper, Sensor.ToleranceLower);
        SetCurrentValue(Sensor.CurrentValue);
        SetToleranceValue(Sensor.ToleranceLower, Sensor.ToleranceUpper);

        // Background always starts in-tolerance; test rows later override it with
        // OutToleranceColor.
        Background.color = InToleranceColor;
        
        TestingText.SetActive(false);
        TestingToggle.SetActive(true);
        
        if (!test)
        {
            // Filtering by UniqueId means only this controller's messages refresh this row.
            Messenger.AddMessageListener(UpdateCurrentSensorValue, "UpdateSensorCurrentValue", UniqueId);
            
            ToggleActive.group = toggleGroup;
            ToggleActive.isOn = active;
            
            ToggleTesting.gameObject.SetActive(false);
            
            ToleranceValue.transform.parent.gameObject.SetActive(!Sensor.NoTolerance);
        }
        else
        {
            // Testing is set after the first SetColors call, so only later recolours of a test row
            // also tint ToleranceValue.
            Testing = true;
            
            string title = "Update Current " + Sensor.Name + " Value";
            SetTitle(title);

            if (Sensor.Boolean)
            {
                ShowToggleTest(Sensor.Units, Sensor.CurrentValue);
            }
            else
            {
                SetCurrentValue(0, false);
            }
            
            // In test mode the tolerance label shows the current value, which the up/down buttons
            // step.
            SetToleranceValue(Sensor.CurrentValue);
            
            Background.color = OutToleranceColor;

            ToggleActive.gameObject.SetActive(false);
            ToggleActive.group = null;
            ToggleActive.isOn = false;
            ToggleActive.interactable = false;
            
            TestingText.SetActive(true);
            TestingToggle.SetActive(false);

            // Name "Door" with Units "Closed,Open" gives "Door_Closed_Open". OnShowTest builds the
            // same key, so a display row's test switch reaches the matching test row.
            string eventkey = Sensor.Name + "_" + Sensor.Units.Replace(',', '_');
            
            Messenger.AddMessageListener(ShowSensorTest, "ShowSensorTest", eventkey);
            Messenger.AddMessageListener(UpdateSensorTolerance, "UpdateSensorTolerance", UniqueId);

            ButtonAValueAdjustment.SetActive(true);
            
            // The row stays hidden until "ShowSensorTest" arrives with true.
            gameObject.SetActive(false);
        }
    }

    public void SetActive()
    {
        ToggleActive.isOn = true;
    }

    private void SetTitle(string title)
    {
        Title.text = title;
    }

    private void SetIcon(int iconIndex)
    {
        Icons[iconIndex].gameObject.SetActive(true);
    }

    /// <summary>
    /// Single-bound check that only UpdateSensorTolerance uses. With tolerancePositive, values
    /// above the bound are out; otherwise values below it are out. Equal is in, e.g. bound 50
    /// positive: 50 in, 51 out.
    /// </summary>
    private void SetColors(int iconIndex, int currentValue, int tolerance, bool tolerancePositive)
    {
        Icons[iconIndex].color = InToleranceColor;
        
        CurrentValue.color = InToleranceColor;
        ToleranceValue.color = InToleranceColor;
        CheckMark.SetActive(true);
        
        if (!Sensor.NoTolerance)
        {
            if (tolerancePositive)
            {
                if (currentValue > tolerance)
                {
                    Icons[iconIndex].color = OutToleranceColor;
                
                    CurrentValue.color = OutToleranceColor;
                    CheckMark.SetActive(false);
                
                    if (Testing)
                    {
                        ToleranceValue.color = OutToleranceColor;
                    }
                }
            }
            else
            {
                if (currentValue < tolerance)
                {
                    Icons[iconIndex].color = OutToleranceColor;
                
                    CurrentValue.color = OutToleranceColor;
                    CheckMark.SetActive(false);
                
                    if (Testing)
                    {
                        ToleranceValue.color = OutToleranceColor;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Inclusive range check. With lower 10 and upper 20, 10 and 20 are in while 9 and 21 are out.
    /// Colours reset to in-tolerance first, so a value back in range clears the out colour.
    /// </summary>
    private void SetColors(int iconIndex, int currentValue, int upperTolerance, int lowerTolerance)
    {
        Icons[iconIndex].color = InToleranceColor;
        
        CurrentValue.color = InToleranceColor;
        ToleranceValue.color = InToleranceColor;
        CheckMark.SetActive(true);
        
        if (!Sensor.NoTolerance)
        {
            if (currentValue > upperTolerance || currentValue < lowerTolerance)
            {
                Icons[iconIndex].color = OutToleranceColor;

                CurrentValue.color = OutToleranceColor;
                CheckMark.SetActive(false);

                if (Testing)
                {
                    ToleranceValue.color = OutToleranceColor;
                }
            }
        }
    }

    /// <summary>
    /// For boolean sensors the value indexes the comma-separated Units, e.g. 1 with "Closed,Open"
    /// shows "Open". Values past the last part throw, and empty Units keeps the old text.
    /// </summary>
    private void SetCurrentValue(int currentValue, bool show = true)
    {
        if (Sensor.Boolean)
        {
            if (!string.IsNullOrEmpty(Sensor.Units))
            {
                string[]                  units = Sensor.Units.Split(',');
                CurrentValue.text = units[currentValue]; 
            }
        }
        else
        {
            CurrentValue.text = currentValue.ToString();
        }
        
        CurrentValue.transform.parent.gameObject.SetActive(show);
    }

    private void SetToleranceValue(int value)
    {
        ToleranceValue.text = value.ToString();
    }
    
    private void SetToleranceValue(int lower, int upper)
    {
        // The tolerance range is hidden for boolean sensors.
        ToleranceValue.gameObject.SetActive(!Sensor.Boolean);
        ToleranceValue.text = lower + " - " + upper;
    }

    /// <summary>
    /// Only test rows change the value; display rows just recolour. The message's extra parameter
    /// is true for up and false for down.
    /// </summary>
    public void OnChangeToleranceValue(bool up)
    {
        if (up)
        {
            if (Testing)
            {
                Sensor.CurrentValue += 1;
                SetToleranceValue(Sensor.CurrentValue);
                Messenger.SendMessage("UpdateSensorCurrentValue", UniqueId, "", true);
            }
        }
        else
        {
            if (Testing)
            {
                // The value is clamped at 0, so stepping down from 0 stays 0 but still sends the
                // message.
                Sensor.CurrentValue = (Sensor.CurrentValue > 0) ? Sensor.CurrentValue - 1 : 0;
                SetToleranceValue(Sensor.CurrentValue);
                Messenger.SendMessage("UpdateSensorCurrentValue", UniqueId, "", false);
            }
        }
        
        SetColors((int) SensorList.SensorType, Sensor.CurrentValue, Sensor.ToleranceUpper, Sensor.ToleranceLower);
    }

    /// <summary>
    /// A message is sent only when this row turns on; rows the group turns off send nothing.
    /// </summary>
    public void OnSetActive(Toggle toggle)
    {
        if (toggle.isOn)
        {
            Messenger.SendMessage("SetActiveSensor", UniqueId, "", Index);
        }
    }

    public void OnShowTest(Toggle toggle)
    {
        string eventkey = Sensor.Name + "_" + Sensor.Units.Replace(',', '_');
        
        Messenger.SendMessage("ShowSensorTest", eventkey, "", toggle.isOn);
    }

    /// <summary>
    /// Values are read from the shared SensorModel, not the message, because the test row or
    /// PropertiesSensorToggle changed that same instance before sending.
    /// </summary>
    private void UpdateCurrentSensorValue(string eventFilter, object[] p)
    {
        SetCurrentValue(Sensor.CurrentValue);
        SetColors((int) SensorList.SensorType, Sensor.CurrentValue, Sensor.ToleranceUpper, Sensor.ToleranceLower);
    }

    /// <summary>
    /// Uses the single-bound overload with ToleranceValue and TolerancePositive instead of the
    /// range.
    /// </summary>
    private void UpdateSensorTolerance(string eventFilter, object[] p)
    {
        SetColors((int) SensorList.SensorType, Sensor.CurrentValue, Sensor.ToleranceValue, Sensor.TolerancePositive);
    }

    private void ShowSensorTest(string eventFilter, object[] p)
    {
        // Parameter 0 is the isOn value that OnShowTest sent.
        bool show = Messenger.ParseParam<bool>(p, 0);
        
        gameObject.SetActive(show);
    }

    /// <summary>
    /// Boolean test rows hide both numeric displays and use the off/on switch instead; it is bound
    /// only when Units is non-empty.
    /// </summary>
    private void ShowToggleTest(string units, int currentValue)
    {
        CurrentValue.transform.parent.gameObject.SetActive(false);
        ToleranceValue.transform.parent.gameObject.SetActive(false);
        ToggleTesting.gameObject.SetActive(true);

        if (!string.IsNullOrEmpty(Sensor.Units))
        {
            ToggleTesting.SetOffOnText(Sensor, UniqueId);
        }
    }
}
