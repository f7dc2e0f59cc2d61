/*
 * Drives a Wi-Fi access point node in the scene. It keeps a height and a signal radius, each
 * clamped to its serialized range, mirrors them into the node's object properties, and applies
 * them by moving the node vertically and scaling the SignalRadius transform. Init registers
 * messenger listeners, then loads the stored values through the property setters. Selection
 * publishes the enabled controls and their current values and ranges to the WifiSettings panel,
 * and edits come back through the altitude and range change messages. Whether the signal area is
 * visible is shared by every controller through the static ShowArea flag.
 */
using FendaTo.Framework;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static WifiSettings;

public class BaseWifiController : BaseNodeController
{
    public static string DefaultControllerType = "Wifi";

    /// <summary>
    /// Shared by all Wi-Fi controllers: ShowWifiArea sets it, OnShowNodeDescriptors reads it, and
    /// OnMEClosing resets it to false.
    /// </summary>
    public static bool ShowArea = false;
    #region Header - Wifi Settings

    /// <summary>
    /// When false, the height setter still clamps and stores the value, but it neither persists it
    /// nor moves the node, and selection leaves the height control out of the panel.
    /// </summary>
    [SerializeField] bool CanAdjustHeight = true;
    /// <summary>
    /// Same role for the radius: it gates persisting the value, rescaling SignalRadius and showing
    /// the radius control.
    /// </summary>
    [SerializeField] bool CanAdjustRadius = true;
    
    /// <summary>
    /// Treated as feet, since it goes through MathUtils.FeetToMeters before reaching the transform.
    /// </summary>
    [SerializeField] float accessPointHeight = 7; // Access point default height

    [SerializeField] float AccessPointHeightMin = 1;
    [SerializeField] float AccessPointHeightMax = 15;
  
    public float AccessPointHeight // Public accessor
    {
        get
        {
          return accessPointHeight;
        }
        set
        {
            // Clamping happens before the CanAdjustHeight check, e.g. with the default range 1..15
            // a value of 20 is stored as 15 and 0 as 1.
            accessPointHeight = Mathf.Clamp(value, AccessPointHeightMin, AccessPointHeightMax);
            if (CanAdjustHeight)
            {
                SetObjectProperty<float>("AccessPointHeight", accessPointHeight);
                UpdateAccessPointHeight();
            }
        }
    }
    /// <summary>
    /// Also in feet; UpdateAccessPointRadius doubles its meter value to get the SignalRadius scale.
    /// </summary>
    [SerializeField] float accessPointRadius = 7; // Access point default radius
    [SerializeField] float AccessPointRadiustMin = 1;
    [SerializeField] float AccessPointRadiustMax = 100;

    [Header("Wifi Settings")]
    [SerializeField] Transform SignalRadius;

    public float AccessPointRadius // Public accessor
    {
        get
        {
            return accessPointRadius;
        }
        set
        {
            // With the default 1..100 range, 150 becomes 100, whether or not the radius is
            // adjustable.
            accessPointRadius = Mathf.Clamp(value, AccessPointRadiustMin, AccessPointRadiustMax);
            if (CanAdjustRadius)
            {
                SetObjectProperty<float>("AccessPointRadius", accessPointRadius);
                UpdateAccessPointRadius();
            }
        }
    }
    #endregion

    /// <summary>
    /// Sets ControllerType before base.Init, then registers listeners. All but WifiAreaShow are
    /// filtered by UniqueId, so only messages for this node arrive; WifiAreaShow is unfiltered and
    /// reaches every Wi-Fi controller.
    /// </summary>
    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false) 
    {
        ControllerType = "Wifi";

        base.Init(factory, uniqueID, templateName, newNode);

        Messenger.AddMessageListener(OnNodeForceSelect, "ME_NODE_FORCE_SELECT", UniqueId);
        Messenger.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED", UniqueId);
        Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED", UniqueId);
        Messenger.AddMessageListener(OnAccessPointAltitudeChanged, "AssetAltitudeChanged", UniqueId);
        Messenger.AddMessageListener(OnAccessPointRadiusChanged, "WifiSignal_RangeChanged", UniqueId);
        Messenger.AddMessageListener(OnWifiAreaShow, "WifiAreaShow");
        Messenger.AddMessageListener(OnObjectPropertiesUpdated, "ObjectPropertiesUpdated", UniqueId);

        Messenger.AddMessageListener(OnShowNodeDescriptors, "ShowNodeDescriptors", UniqueId);

        // Reads the stored values, falling back to the serialized defaults, and routes them
        // through the setters so they are clamped, written back and applied to position and scale.
        AccessPointHeight = GetObjectProperty("AccessPointHeight", accessPointHeight);
        AccessPointRadius = GetObjectProperty("AccessPointRadius", accessPointRadius);
        // The area starts hidden, and ShowWifiArea then reapplies the shared ShowArea flag
        // together with Descriptors.
        if(SignalRadius != null)
        {
            SignalRadius.gameObject.SetActive(false);
        }
        ShowWifiArea(ShowArea);

    }

    void OnShowNodeDescriptors(string eventFilter, object[] p)
    {
        bool value = Messenger.ParseParam<bool>(p, 0);

        // The area shows only when descriptors are switched on and ShowArea is set; descriptors on
        // with ShowArea false keeps it hidden.
        value = value && ShowArea;

        if (SignalRadius != null)
            SignalRadius.gameObject.SetActive(value);
    }

    /// <summary>
    /// callback from the node selection
    /// </summary>
    /// <param name="eventFilter"></param>
    /// <param name="p"></param>
    void OnNodeForceSelect(string eventFilter, object[] p)
    {
        // OnNodeSelection ignores its arguments, so a forced select replays the normal selection
        // path with empty ones.
        OnNodeSelection("", null);
    }

    void OnAccessPointAltitudeChanged(string eventFilter, object[] p)
    {
        AccessPointHeight = Messenger.ParseParam<float>(p, 0);
    }

  void OnAccessPointRadiusChanged(string eventFilter, object[] p)
  {
    AccessPointRadius = Messenger.ParseParam<float>(p, 0);
  }

  /// <summary>
  /// display the caption for the controller
  /// </summary>
  /// <param name="eventFilter"></param>
  /// <param name="p"></param>
  void OnNodeDeSelection(string eventFilter, object[] p)
    {
        // The UniqueId travels with the message so that WifiSettings can ignore the deselection of
        // a node it is not showing.
        Messenger.SendMessageImmediate("WifiDeSelected", UniqueId, this);
    }

    void OnNodeSelection(string eventFilter, object[] p)
    {
        // Builds the bitmask WifiSettings uses to show controls: with both flags on it is
        // Altitude|Radius = 3, and with only height it is 1.
        WifiSettingsControl c = WifiSettingsControl.None;
        if (CanAdjustHeight)
            c |= WifiSettingsControl.Altitude;

        if (CanAdjustRadius)
            c |= WifiSettingsControl.Radius;


        // Sent before the value messages, so the panel has bound its controls to this node by the
        // time ranges and values arrive.
        Messenger.SendMessageImmediate("WifiSelected", this, c);

        if (CanAdjustHeight)
        {
            // After the control, the values arrive in the order value, min, max, all in feet; the
            // panel converts them when it displays meters.
            Messenger.SendMessageImmediate("SetHeightControlValues", "Wifi",
             WifiSettingsControl.Altitude,
            // Those ae the parameters set on the each wifi controller.
            accessPointHeight,
             AccessPointHeightMin,
             AccessPointHeightMax
            );
        }

        if (CanAdjustRadius)
        {
            Messenger.SendMessageImmediate("SetControlValues", "WifiRange",
             WifiSettingsControl.Radius,
            // Those ae the parameters set on the each wifi controller.
            accessPointRadius,
             AccessPointRadiustMin,
             AccessPointRadiustMax
            );
        }
    }
    void OnWifiAreaShow(string eventFilter, object[] p)
    {
        if (SignalRadius != null)
        {
            bool value = Messenger.ParseParam<bool>(p, 0);
            ShowWifiArea(value);
        }
    }

    /// <summary>
    /// show or hide wifi area
    /// </summary>
    /// <param name="show"></param>
    protected void ShowWifiArea(bool show = true)
    {
        // ShowArea records the request even while descriptors are off, so a later descriptor
        // toggle can reveal the area. Nothing changes when SignalRadius is missing.
        if (SignalRadius != null)
        {
            ShowArea = show;
            show = show && Descriptors;
            SignalRadius.gameObject.SetActive(show);
        }
    }


    void OnObjectPropertiesUpdated(string eventFilter, object[] p)
    {
        SyncProperties();
    }

    /// <summary>
    /// Re-reads both properties after an external update, and the setters clamp and reapply them.
    /// </summary>
    void SyncProperties()
    {
        AccessPointHeight = GetObjectProperty("AccessPointHeight", accessPointHeight);
        AccessPointRadius = GetObjectProperty("AccessPointRadius", accessPointRadius);
    }
    void OnWifiRadiusShow(string eventFilter, object[] p)
    {
    }

    void UpdateAccessPoint()
    {
        if (CanAdjustHeight)
            UpdateAccessPointHeight();
    }

    public void UpdateAccessPointHeight()
    {
        // Only local y changes while x and z are kept, so the height becomes the node's vertical
        // offset in meters from its parent.
        Vector3 offset = transform.localPosition;

        var height = MathUtils.FeetToMeters(accessPointHeight);

        offset.y = height;

        // Sync data is refreshed only when the position actually moved, so reapplying the same
        // height causes no sync.
        if (transform.localPosition != offset)
        {
            transform.localPosition = offset;
            UpdateSyncData();
        }
    }

    public void UpdateAccessPointRadius()
    {
        if (SignalRadius != null)
        {
            // The converted radius is doubled and applied uniformly, so a radius r in meters gives
            // scale (2r, 2r, 2r).
            var radius = MathUtils.FeetToMeters(accessPointRadius) * 2;
            SignalRadius.localScale = new Vector3(radius, radius, radius);
        }

            // Runs even without a SignalRadius, so every radius change is synced.
            UpdateSyncData();
    }

    protected override void OnMEClosing(string eventFilter, object[] p)
    {
        // Clears the shared flag so the next editor session starts with areas hidden.
        ShowArea = false;
        base.OnMEClosing(eventFilter, p);
    }
}
