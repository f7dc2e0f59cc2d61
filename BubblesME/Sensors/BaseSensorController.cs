/*
 * Turns a node into a sensor whose configuration and display settings live in its object
 * properties. For a new node, Init loads a default set of sensor models from a bundled resource;
 * otherwise it restores the saved JSON. Init then subscribes to messages keyed by the node's
 * UniqueId. The handlers switch the active sensor, re-save the model list, answer selection with
 * height-control data, and move the node vertically when its height changes. Two stored values,
 * SensorStates and DescriptorState, together decide which of two icons the show/hide handlers turn
 * on.
 */
using Wifi.Map;
using FendaTo.Framework;
using Newtonsoft.Json;
using UnityEngine;
using static WifiSettings;

namespace Sensors
{
    public class BaseSensorController : BaseNodeController
    {
        [Header("Sensor")]
        [SerializeField] private SensorType SensorType;

        [Header("Height Control")]
        [SerializeField] private bool CanAdjustHeight;
        /// <summary>
        /// Raw height field; the AccessPointHeight setter keeps it between AccessPointHeightMin and
        /// AccessPointHeightMax.
        /// </summary>
        [SerializeField] float accessPointHeight = 7f;
        [SerializeField] private float AccessPointHeightMin = 1f;
        [SerializeField] private float AccessPointHeightMax = 15f;

        public SensorModel    Sensor;

        public SensorModels   SensorList;

        /// <summary>
        /// The setter always clamps; with the default limits, 20 becomes 15 and 0.5 becomes 1. It
        /// saves the height and moves the node only when CanAdjustHeight is set; otherwise only the
        /// field changes.
        /// </summary>
        public float AccessPointHeight
        {
            get => accessPointHeight;
            set
            {
                accessPointHeight = Mathf.Clamp(value, AccessPointHeightMin, AccessPointHeightMax);
                if (CanAdjustHeight)
                {
                    SetObjectProperty<float>("AccessPointHeight", accessPointHeight);
                    UpdateAccessPointHeight();
                }
            }
        }

        /// <summary>
        /// Stored as an int under "SensorStates", defaulting to Selected. IconHideShow and
        /// SensorIconHideShow write it, and OnShowNodeDescriptors reads it.
        /// </summary>
        public int SensorStates
        {
            get => GetObjectProperty("SensorStates", (int)SensorStateIndicators.Selected);
            set => SetObjectProperty("SensorStates", value);
        }

        /// <summary>
        /// Defaults to true; while false, both icon handlers send false whatever state they
        /// receive.
        /// </summary>
        public bool DescriptorState
        {
            get => GetObjectProperty("DescriptorState", true);
            set => SetObjectProperty("DescriptorState", value);
        }

        public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
        {
            // Set before base.Init runs, so it is already in place during base initialisation.
            this.ControllerType = "Sensor";
            base.Init(factory, uniqueID, templateName, newNode);

            this.VerticalAligned = true;

            if (newNode)
            {
                SetSensorType();
            }
            else
            {
                // Existing node: restore the saved model list and the active sensor from the
                // "sensor" property.
                var sensorListJson = GetObjectProperty<string>("sensor");
                if (!string.IsNullOrEmpty(sensorListJson))
                {
                    SensorList = JsonConvert.DeserializeObject<SensorModels>(sensorListJson);
                    // CurrentSensor is an index into SensorTypes, so the saved index must lie
                    // within the saved list.
                    this.Sensor = SensorList.SensorTypes[SensorList.CurrentSensor];
                }
                else
                {
                    // No saved data, so the node is treated like a new one and gets the default
                    // models.
                    Debug.Log("No Property Id " + UniqueId);
                    SetSensorType();
                }
            }

            // These listeners are filtered by UniqueId, so each sensor handles only messages
            // addressed to it.
            Messenger.AddMessageListener(UpdateSensorTolerance,    "UpdateSensorTolerance",    UniqueId);
            Messenger.AddMessageListener(UpdateSensorCurrentValue, "UpdateSensorCurrentValue", UniqueId);
            Messenger.AddMessageListener(SetActiveSensor,          "SetActiveSensor",          UniqueId);
            Messenger.AddMessageListener(OnNodeSelection,          "ME_ASSET_NODE_SELECTED",   UniqueId);
            Messenger.AddMessageListener(OnNodeDeSelection,        "ME_ASSET_NODE_DESELECTED", UniqueId);

            Messenger.AddMessageListener(OnAccessPointAltitudeChanged, "AssetAltitudeChanged", UniqueId);

            // Goes through the setter, so a stored height is clamped and, when adjustable, saved
            // back and applied to the position; with no stored value, the current field value is
            // used.
            AccessPointHeight = GetObjectProperty("AccessPointHeight", AccessPointHeight);

            // These two listeners use empty strings instead of UniqueId for their filters.
            Messenger.AddMessageListener(IconHideShow, "IconHideShow", string.Empty, string.Empty);
            Messenger.AddMessageListener(SensorIconHideShow, "SensorIconHideShow", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnShowNodeDescriptors, "ShowNodeDescriptors", UniqueId);
        }

        /// <summary>
        /// Shows at most one of the two icons, chosen by SensorStates. NotSelected hides both.
        /// Selected shows the plain icon per the flag and hides the sensor icon. Enabled does the
        /// reverse. Any other value sends nothing. The flag is then stored as DescriptorState.
        /// </summary>
        private void OnShowNodeDescriptors(string eventFilter, object[] p)
        {
            var state = Messenger.ParseParam<bool>(p, 0);
            switch (SensorStates)
            {
                case (int)SensorStateIndicators.NotSelected:
                    Messenger.SendMessage("Sensor_IconHideShow", UniqueId, string.Empty, false);
                    Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, string.Empty, false);
                    break;
                case (int)SensorStateIndicators.Selected:
                    Messenger.SendMessage("Sensor_IconHideShow", UniqueId, string.Empty, state);
                    Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, string.Empty, false);
                    break;

                case (int)SensorStateIndicators.Enabled:
                    Messenger.SendMessage("Sensor_IconHideShow", UniqueId, string.Empty, false);
                    Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, string.Empty, state);
                    break;
            }
            DescriptorState = state;
        }

        private void IconHideShow(string eventFilter, object[] p)
        {
            var state = Messenger.ParseParam<bool>(p, 0);
            // true records Selected and false records NotSelected, so a later
            // OnShowNodeDescriptors knows which icon to show.
            SensorStates = state ? (int)SensorStateIndicators.Selected : (int)SensorStateIndicators.NotSelected;
            if (DescriptorState)
            {
                Messenger.SendMessage("Sensor_IconHideShow", UniqueId, string.Empty, state);
            }
            else
            {
                Messenger.SendMessage("Sensor_IconHideShow", UniqueId, string.Empty, false);
            }
        }

        private void SensorIconHideShow(string eventFilter, object[] p)
        {
            var state = Messenger.ParseParam<bool>(p, 0);
            // true records Enabled and false records NotSelected.
            SensorStates = state ? (int)SensorStateIndicators.Enabled : (int)SensorStateIndicators.NotSelected;
            if (DescriptorState)
            {
                Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, string.Empty, p);
            }
            else
            {
                Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, string.Empty, false);
            }
        }
        private void SetSensorType()
        {
            // Loads the "SensorList" text asset from Resources and takes the first entry whose
            // SensorType matches this controller's serialized SensorType. It selects that entry's
            // first model and saves the list into the node's properties.
            var sensorModelList = Resources.Load<TextAsset>("SensorList");
            var sensorList      = JsonConvert.DeserializeObject<SensorList>(sensorModelList.text);
            foreach (var entry in sensorList.SensorModels)
            {
                if (entry.SensorType == SensorType)
                {
                    SensorList = entry;
                    break;
                }
            }

            SensorList.CurrentSensor = 0;
            this.Sensor              = SensorList.SensorTypes[SensorList.CurrentSensor];
            SetProperty();
        }

        private void SetProperty()
        {
            // The whole SensorList is serialised to JSON and stored under "sensor", the key Init
            // reads back.
            var json = JsonConvert.SerializeObject(SensorList);
            SetObjectProperty("sensor", json);
        }

        /// <summary>
        /// Re-saves the whole list. Sensor refers to an element of SensorTypes, so changes made
        /// through Sensor are included.
        /// </summary>
        private void UpdateSensorTolerance(string eventFilter, object[] p)
        {
            SetProperty();
        }

        private void UpdateSensorCurrentValue(string eventFilter, object[] p)
        {
            SetProperty();
        }

        private void SetActiveSensor(string eventFilter, object[] p)
        {
            // The message's first parameter becomes the active index. Sensor is updated to that
            // element before "SetSensorController" is sent and the list is saved.
            this.SensorList.CurrentSensor = Messenger.ParseParam<int>(p, 0);
            this.Sensor                   = SensorList.SensorTypes[SensorList.CurrentSensor];
            Messenger.SendMessage("SetSensorController", UniqueId);
            SetProperty();
        }

        private void OnNodeSelection(string eventFilter, object[] p)
        {
            // The altitude widget is requested only for sensors whose height can be adjusted.
            var widgets = WifiSettingsControl.None;
            if (CanAdjustHeight)
            {
                widgets |= WifiSettingsControl.Altitude;
            }

            // SensorSelected is sent before the height values, each through SendMessageImmediate,
            // passing the current height together with its limits.
            Messenger.SendMessageImmediate("SensorSelected", this, widgets);
            Messenger.SendMessageImmediate("SetHeightControlValues", "Sensor", WifiSettingsControl.Altitude, accessPointHeight, AccessPointHeightMin, AccessPointHeightMax);
        }

        private void OnNodeDeSelection(string eventFilter, object[] p)
        {
            Messenger.SendMessageImmediate("SensorDeSelected", UniqueId, this);
        }

        public void UpdateAccessPointHeight()
        {
            // Only the local y changes, to the stored height passed through
            // MathUtils.FeetToMeters; x and z are kept. The change is then passed to
            // UpdateSyncData.
            var pos = transform.localPosition;
            var ap  = MathUtils.FeetToMeters(accessPointHeight);
            pos.y = ap;

            transform.localPosition = pos;
            UpdateSyncData(false);
        }

        private void OnAccessPointAltitudeChanged(string eventFilter, object[] p)
        {
            // Routed through the setter, so an incoming height is clamped and, when adjustable,
            // saved and applied.
            AccessPointHeight = Messenger.ParseParam<float>(p, 0);
        }
    }
}
