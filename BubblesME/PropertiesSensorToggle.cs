/*
 * Drives an off/on switch for a boolean sensor. SetOffOnText binds a SensorModel and id and labels
 * both states from the sensor's comma-separated Units. OnToggle then writes 1 or 0 into that
 * shared model and sends "UpdateSensorCurrentValue" with the id.
 */
using System;
using UnityEngine;
using DraraVel;
using Sensors;
using TMPro;
using UnityEngine.UI;

public class PropertiesSensorToggle : ODD_Behaviour
{
    [SerializeField] private TextMeshProUGUI TextOff;
    [SerializeField] private TextMeshProUGUI TextOn;
    [SerializeField] private Toggle          ToggleOffOn;

    private SensorModel Sensor;
    private string Id;
    
    public void SetOffOnText(SensorModel sensor, string id)
    {
        Sensor = sensor;
        Id = id;
        
        // Units needs at least two parts, e.g. "Closed,Open" gives off "Closed" and on "Open".
        // With one part, units[1] throws.
        string[]                  units = Sensor.Units.Split(',');
        bool on = Sensor.CurrentValue != 0 ? true : false;

        TextOff.text = units[0];
        TextOn.text = units[1];
            
        TextOff.gameObject.SetActive(!on);
        TextOn.gameObject.SetActive(on);

        // Setting the state without notify does not fire the toggle's onValueChanged listeners
        // during setup.
        ToggleOffOn.SetIsOnWithoutNotify(on);
    }

    public void OnToggle(Toggle toggle)
    {
        TextOff.gameObject.SetActive(!toggle.isOn);
        TextOn.gameObject.SetActive(toggle.isOn);
        Sensor.CurrentValue = toggle.isOn ? 1 : 0;
        Messenger.SendMessage("UpdateSensorCurrentValue", Id);
    }
}
