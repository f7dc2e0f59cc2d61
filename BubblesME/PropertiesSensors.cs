/*
 * Builds a panel's sensor rows in response to messages. SetPropertiesSensors takes a sensor
 * controller or a door controller from the first parameter, uses its SensorList and rebuilds the
 * rows under Content. SetPropertiesSensorsNoSensors hides the frame and clears the rows. Each
 * sensor type gets two PropertySensor rows, a display row and a hidden test row, so row 2*i is
 * type i's display row. OnSensorEnabled lets a door controller create or destroy its sensor from
 * the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using DraraVel;
using UnityEngine.UI;
using Sensors;

public class PropertiesSensors : ODD_Behaviour
{
    [SerializeField] private GameObject       SensorsFrame;
    [SerializeField] private Transform        Content;
    [SerializeField] private GameObject       SensorPrefab;
    [SerializeField] private ToggleGroup      ToggleGroup;
    
    [SerializeField] private GameObject       EnableSensor;
    [SerializeField] private Toggle           ToggleSensorEnabled;
    
    private         BaseSensorController        BaseSensorController;
    private         BaseDoorController          BaseDoorController;

    private SensorModels                        SensorList;
    private List < PropertySensor >             Sensors;

    private void Awake()
    {
        Messenger.AddMessageListener(SetPropertiesSensors, "SetPropertiesSensors");
        Messenger.AddMessageListener(SetPropertiesSensorsNoSensors, "SetPropertiesSensorsNoSensors");
    }

    private void SetPropertiesSensors(string eventFilter, object[] p)
    {
        // Both controllers are read from parameter 0. The door controller's list wins if both are
        // non-null, because it is assigned second.
        BaseSensorController = Messenger.ParseParam<BaseSensorController>(p, 0);
        BaseDoorController = Messenger.ParseParam<BaseDoorController>(p, 0);

        EnableSensor.SetActive(false);

        // When neither controller is set, SensorList keeps its previous value and those rows are
        // rebuilt.
        if (BaseSensorController != null)
        {
            SensorList = BaseSensorController.SensorList;
        }

        if (BaseDoorController != null)
        {
            SensorList = BaseDoorController.SensorList;
            
            EnableSensor.SetActive(true);
            ToggleSensorEnabled.isOn = BaseDoorController.SensorEnabled;
        }
        
        SensorsFrame.SetActive(true);

        if (SensorList != null)
        {
            CreateSensors();
        }
        else
        {
            DeleteSensors();
        }

    }

    private void SetPropertiesSensorsNoSensors(string eventFilter, object[] p)
    {
        SensorsFrame.SetActive(false);
        DeleteSensors();
    }

    /// <summary>
    /// Unity's Destroy takes effect at end of frame, so destroyed rows still count as children of
    /// Content until then.
    /// </summary>
    private void DeleteSensors()
    {
        for (int i = Content.childCount - 1; i >= 0; i--)
        {
            Destroy(Content.GetChild(i).gameObject);
        }
    }

    private void CreateSensors()
    {
        DeleteSensors();
        
        if (Sensors == null)
        {
            Sensors = new List < PropertySensor >();
        }
        else
        {
            Sensors.Clear();
        }

        // For three types this yields six rows: display rows at 0, 2 and 4, and test rows at 1, 3
        // and 5.
        for (int i = 0; i < SensorList.SensorTypes.Count; i++)
        {
            SensorModel type = SensorList.SensorTypes[i];

            CreateSensor(type, i);
            CreateSensor(type, i, true);
        }
        
        // CurrentSensor*2 picks the current type's display row, e.g. CurrentSensor 1 gives row 2.
        // This needs at least one type and CurrentSensor within range.
        Sensors[SensorList.CurrentSensor * 2].SetActive();
    }

    private void CreateSensor(SensorModel type, int index, bool toleranceTest = false)
    {
        PropertySensor propertySensor = Instantiate(SensorPrefab, Content).GetComponent < PropertySensor >();

        // Test rows also receive this flag, but their Init sets their toggle off.
        bool active = (index == SensorList.CurrentSensor);
        propertySensor.Init(BaseSensorController, BaseDoorController, type, index, ToggleGroup, active, toleranceTest);
        
        Sensors.Add(propertySensor);
    }

    /// <summary>
    /// The toggle is shown only after a door controller was set. Turning it on creates the sensor
    /// only when SensorIcon is null, then rebuilds rows from the new list. Turning it off clears
    /// the rows and destroys the door's sensor.
    /// </summary>
    public void OnSensorEnabled(Toggle toggle)
    {
        if (toggle.isOn)
        {
            if (BaseDoorController.SensorIcon == null)
            {
                BaseDoorController.InitSensor(true);
                SensorList = BaseDoorController.SensorList;
                CreateSensors();
            }
        }
        else
        {
            DeleteSensors();
            BaseDoorController.DestroySensor();
        }

        if (BaseDoorController != null)
        {
            // SensorEnabled is stored after the sensor has been created or destroyed.
            BaseDoorController.SensorEnabled = toggle.isOn;
        }
    }
}
