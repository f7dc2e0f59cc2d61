/*
 * Shows one sensor's icon, unit label and current value, colored by whether the value lies inside
 * its tolerance band. It takes its data either from a BaseSensorController found among its parents
 * in Start, or from a BaseDoorController passed to Init; in the door case it also follows the
 * door's position each frame. Both paths copy the sensor list and sensor, run ParseUnits to build
 * the label and suffix text, then SetSensorIconAsset to draw. Later Messenger events keyed by the
 * controller's UniqueId re-read the sensor, refresh the value and color, toggle visibility or
 * destroy the object.
 */
using System;
using UnityEngine;
using DraraVel;
using Sensors;
using DraraVel.Eventing;
using UnityExtensionMethods;
using TMPro;

public class SensorIconAsset_Sensor : ODD_Behaviour
{

    // Inspector hooks
    [SerializeField] SpriteRenderer Border;
    [SerializeField] SpriteRenderer[] SensorIcons;
    [SerializeField] TMP_Text Units;
    [SerializeField] TMP_Text CurrentValue;
    [SerializeField] Color InTolerance;
    [SerializeField] Color OutTolerance;

    // Sensors management variables
    BaseSensorController BaseSensorController;
    /// <summary>
    /// Set only by Init; Start uses it to decide visibility when no sensor controller is found
    /// among the parents.
    /// </summary>
    BaseDoorController BaseDoorController;
    string UniqueId;
    SensorModels SensorList;
    SensorModel Sensor;
    string SensorUnits;
    string SensorSpecial;

    /// <summary>
    /// The door's transform, set only by Init; while it is null, Update disables this component
    /// after its first call.
    /// </summary>
    Transform DoorTransform;

    // Var for overwriting the tolerance on bubbles.
    bool ForceOutTolerance = false;


    void Start()
    {
        // If this icon belongs to a sensor controller, get sensor info and set the icon accordingly
        BaseSensorController = gameObject.FindInParents<BaseSensorController>();

        // Defaults to true so that, with neither controller present, only the layer state decides
        // visibility.
        bool ParentDescriptorState = true;
        if (BaseSensorController)
        {
            UniqueId = BaseSensorController.UniqueId;
            SensorList = BaseSensorController.SensorList;
            Sensor = BaseSensorController.Sensor;
            ParseUnits();
            // Listeners are filtered by UniqueId, so only messages addressed to this sensor's
            // controller reach this icon.
            Messenger.AddMessageListener(SensorIconHideShow, "Sensor_SensorIconHideShow", UniqueId);
            Messenger.AddMessageListener(SetSensorController, "SetSensorController", UniqueId);
            Messenger.AddMessageListener(UpdateSensorCurrentValue, "UpdateSensorCurrentValue", UniqueId);
            Messenger.AddMessageListener(UpdateSensorTolerance, "UpdateSensorTolerance", UniqueId);
            // Without a sensor there is nothing to draw; the icon keeps its prefab look until
            // SetSensorController supplies one.
            if (Sensor != null) SetSensorIconAsset();

            ParentDescriptorState = BaseSensorController.DescriptorState;
        }
        else if (BaseDoorController)
        {
            // BaseDoorController is only assigned in Init, so this branch applies when Init ran
            // before Start.
            ParentDescriptorState = BaseDoorController.DescriptorState;
        }


        // The icon is visible only if the global icon layer is on and the owning controller shows
        // its descriptor; hiding it deactivates the whole object.
        bool LayerState = Layers.Layers.GetLayerState("SensorIconHideShow");
        ShowDescriptor(LayerState && ParentDescriptorState);
    }
    void Update()
    {
        // Keeps the icon on its door every frame; icons owned by a sensor controller have no door
        // transform and switch Update off.
        if (DoorTransform != null)
        {
            transform.position = DoorTransform.transform.position;
        }
        else enabled = false;

    }


    /// <summary>
    /// Wires the icon to a door instead of a sensor controller; newNode gates the first visibility,
    /// so the icon shows only when it is created as a new node and both the layer and the door
    /// allow it.
    /// </summary>
    public void Init(BaseDoorController door, bool newNode)
    {
        this.BaseDoorController = door;
        DoorTransform = (this.BaseDoorController).gameObject.transform;
        UniqueId = BaseDoorController.UniqueId;
        SensorList = BaseDoorController.SensorList;
        Sensor = BaseDoorController.Sensor;
        ParseUnits();
        Messenger.AddMessageListener(SensorIconHideShow, "Sensor_SensorIconHideShow", UniqueId);
        Messenger.AddMessageListener(SetSensorController, "SetSensorController", UniqueId);
        Messenger.AddMessageListener(UpdateSensorCurrentValue, "UpdateSensorCurrentValue", UniqueId);
        Messenger.AddMessageListener(UpdateSensorTolerance, "UpdateSensorTolerance", UniqueId);
        if (Sensor != null) SetSensorIconAsset();

        // Selection events for the door's icon arrive under the door id plus a suffix, keeping
        // them apart from selections of the door itself.
        string UniqueIdSelectMouseUp = BaseDoorController.UniqueId + " - DoorSensor";
        Messenger.AddMessageListener(OnSelectedUp, "SELECT_OBJECT_UP", UniqueIdSelectMouseUp);

        // Deletion is keyed by the plain door id, so removing the door's sensor destroys this
        // icon.
        Messenger.AddMessageListener(DoorSensorDelete, "DoorSensorDelete", BaseDoorController.UniqueId);
        

        bool LayerState = Layers.Layers.GetLayerState("SensorIconHideShow");
        bool ParentDescriptorState = BaseDoorController.DescriptorState;
        ShowDescriptor(newNode && LayerState && ParentDescriptorState);

    }

    /// <summary>
    /// Forwards the selection to touch handling under the door's id, copying the first four
    /// parameters and appending the door controller; p must hold at least four entries.
    /// </summary>
    private void OnSelectedUp(string eventFilter, object[] p)
    {
        Messenger.SendMessageImmediate("SELECT_OBJECT_UP", BaseDoorController.UniqueId, "TouchManager", new object[] { p[0], p[1], p[2], p[3], BaseDoorController });
    }

    /// <summary>
    /// Parameter 0 is the new visibility; it overrides the controller's descriptor state.
    /// </summary>
    public void SensorIconHideShow(string filter, object[] p)
    {
        bool State = Messenger.ParseParam<bool>(p, 0);
        ShowDescriptor(State);
    }

    /// <summary>
    /// SensorType doubles as the index into SensorIcons, so that array must follow the enum's
    /// order. ParseUnits must have run for the current sensor first.
    /// </summary>
    void SetSensorIconAsset()
    {
        SetIcon((int)SensorList.SensorType);
        SetUnits(SensorUnits);
        SetCurrentValue(Sensor.CurrentValue.ToString(), SensorSpecial);
        SetToleranceColor((int)SensorList.SensorType);
    }

    /// <summary>
    /// Re-reads the sensor from whichever controller owns the icon, then rebuilds the text and
    /// redraws everything.
    /// </summary>
    void SetSensorController(string eventFilter, object[] p)
    {
        if (BaseSensorController != null)
        {
            Sensor = BaseSensorController.Sensor;
        }
        else
        {
            this.Sensor = this.BaseDoorController.Sensor;
        }
        ParseUnits();
        SetSensorIconAsset();
    }

    void ParseUnits()
    {
        // Cleared on every parse so a bathroom whose sub-sensors have all returned to zero goes
        // back to normal coloring.
        ForceOutTolerance = false;

        if (Sensor != null)
        {
            // Boolean sensors show a word picked from the comma-separated Units instead of a
            // number; numeric sensors use Units as a label and a suffix.
            if (Sensor.Boolean)
            {
                // Set sensor name as set on list...
                if (!String.IsNullOrEmpty(SensorList.Name))
                {
                    SensorUnits = SensorList.Name;
                }
                // or from sensor if not provided on list
                else
                {
                    SensorUnits = Sensor.Name;
                }

                if (!String.IsNullOrEmpty(Sensor.Units))
                {
                    // An empty Units string leaves SensorSpecial at its previous value.
                    string[] UnitsString = Sensor.Units.Split(',');
                    string SpecialValue = "";

                    // A bathroom counts its sub-sensors with a value above zero. Example: Units
                    // "A,B" with two of them above zero gives "2 B" and forces the
                    // out-of-tolerance color; with none it gives "A". The first case needs at
                    // least two entries in Units.
                    if (SensorList.SensorType == Sensors.SensorType.Bathroom)
                    {
                        int numBadSensors = 0;
                        foreach (var SensorType in SensorList.SensorTypes)
                        {
                            if (SensorType.CurrentValue > 0)
                            {
                                numBadSensors++;
                            }
                        }
                        if (numBadSensors > 0)
                        {
                            SpecialValue = string.Format("{0} {1}", numBadSensors, UnitsString[1]);
                            ForceOutTolerance = true;
                        }
                        else
                        {
                            SpecialValue = UnitsString[0] ?? "";
                        }
                    }
                    else
                    {
                        // The current value indexes the word list: value 1 with Units "A,B" gives
                        // "B". The value must lie within the number of entries.
                        SpecialValue = UnitsString[Sensor.CurrentValue];
                    }

                    SensorSpecial = SpecialValue;
                }

            }
            else
            {
                // First entry is the unit label, second a suffix appended to the number. Example:
                // Units "A,B" and value 21 show label "A" and text "21B"; with only "A" the suffix
                // is empty.
                if (!String.IsNullOrEmpty(Sensor.Units))
                {
                    string[] UnitsString = Sensor.Units.Split(',');
                    if (UnitsString.Length > 0)
                    {
                        SensorUnits = UnitsString[0];
                    }
                    SensorSpecial = "";
                    if (UnitsString.Length > 1)
                    {
                        SensorSpecial = UnitsString[1];
                    }
                }

            }
        }
    }

    /// <summary>
    /// Boolean sensors re-parse because their displayed word depends on the value; numeric ones
    /// keep the parsed label and suffix. Sensor must not be null here.
    /// </summary>
    void UpdateSensorCurrentValue(string eventFilter, object[] p)
    {
        if (Sensor.Boolean) ParseUnits();
        SetCurrentValue(Sensor.CurrentValue.ToString(), SensorSpecial);
        SetToleranceColor((int)SensorList.SensorType);
    }

    /// <summary>
    /// Recolors only; the value text is left as it is.
    /// </summary>
    void UpdateSensorTolerance(string eventFilter, object[] p)
    {
        bool State = Messenger.ParseParam<bool>(p, 0);
        SetToleranceColor((int)SensorList.SensorType);
    }

    /// <summary>
    /// Hides every icon and shows only the one at index, which must be within SensorIcons.
    /// </summary>
    void SetIcon(int index)
    {
        foreach (var SensorIcon in SensorIcons) SensorIcon.gameObject.SetActive(false);
        SensorIcons[index].gameObject.SetActive(true);
    }

    void SetUnits(string units)
    {
        Units.text = units;
    }

    /// <summary>
    /// Boolean sensors show only the parsed word; numeric ones show the value followed by the
    /// suffix.
    /// </summary>
    void SetCurrentValue(string value, string special)
    {
        if (Sensor.Boolean)
        {
            CurrentValue.text = special ?? "";
        }
        else
        {
            CurrentValue.text = value + special;
        }
    }

    /// <summary>
    /// Starts from the in-tolerance color and switches all four elements together. Bounds are
    /// exclusive: with lower 10 and upper 20, a value of 20 stays in tolerance and 21 does not.
    /// NoTolerance skips the check, including a forced out-of-tolerance state.
    /// </summary>
    void SetToleranceColor(int iconIndex)
    {
        Border.color = InTolerance;
        SensorIcons[iconIndex].color = InTolerance;
        Units.color = InTolerance;
        CurrentValue.color = InTolerance;

        if (Sensor.NoTolerance == false)
        {
            if (Sensor.CurrentValue > Sensor.ToleranceUpper || Sensor.CurrentValue < Sensor.ToleranceLower || ForceOutTolerance == true)
            {
                Border.color = OutTolerance;
                SensorIcons[iconIndex].color = OutTolerance;
                Units.color = OutTolerance;
                CurrentValue.color = OutTolerance;
            }
        }
    }

    /// <summary>
    /// Deactivating the object also stops Update from running.
    /// </summary>
    void ShowDescriptor(bool show)
    {
        gameObject.SetActive(show);
    }

    void DoorSensorDelete(string eventFilter, object[] p)
    {
        Destroy(gameObject);
    }

}
