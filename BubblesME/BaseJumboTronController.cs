/*
 * Keeps a node's access point height, in feet, clamped to a range and mirrors it as an object
 * property and as the node's local Y position in meters. Init registers message listeners keyed by
 * UniqueId and then loads the stored height through the property setter. Altitude-change and
 * property-update messages also feed that setter. Selection broadcasts which height control
 * applies and its current value and range.
 */
using FendaTo.Framework;
using UnityEngine;

public class BaseJumboTronController : BaseNodeController
{
    [Header("JumboTron Settings")]
    [SerializeField] bool CanAdjustHeight = true;
    [SerializeField] float accessPointHeight = 7.0f;
    [SerializeField] float AccessPointHeightMin = 1f;
    [SerializeField] float AccessPointHeightMax = 15f;
    [SerializeField] float accessPointRadius = 7.0f;
    [SerializeField] float AccessPointRadiustMin = 1f;
    [SerializeField] float AccessPointRadiustMax = 100f;

    public static string DefaultControllerType = "JumboTron";

    public float AccessPointHeight
    {
        get => accessPointHeight;
        set
        {
            // The clamp runs even when CanAdjustHeight is false, so the field can change without
            // being stored or moved; for example, 20 becomes 15.
            accessPointHeight = Mathf.Clamp(value, AccessPointHeightMin, AccessPointHeightMax);
            if (CanAdjustHeight)
            {
                this.SetObjectProperty("AccessPointHeight", accessPointHeight, true);
                UpdateAccessPointHeight();
            }
        }
    }

    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
    {
        ControllerType = "JumboTron";

        base.Init(factory, uniqueID, templateName, newNode);

        // These are registered after base.Init, and each is keyed by UniqueId.
        Messenger.AddMessageListener(OnNodeForceSelect, "ME_NODE_FORCE_SELECT", UniqueId);
        Messenger.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED", UniqueId);
        Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED", UniqueId);
        Messenger.AddMessageListener(OnAccessPointAltitudeChanged, "AssetAltitudeChanged", UniqueId);
        Messenger.AddMessageListener(OnObjectPropertiesUpdated, "ObjectPropertiesUpdated", UniqueId);

        // Falls back to the current field value when nothing is stored, and goes through the
        // setter so the value is clamped and applied.
        AccessPointHeight = this.GetObjectProperty("AccessPointHeight", accessPointHeight);
    }

    void OnNodeForceSelect(string eventFilter, object[] p) => OnNodeSelection();

    void OnAccessPointAltitudeChanged(string eventFilter, object[] p)
    {
        // The message's first parameter is read as the new height in feet.
        AccessPointHeight = Messenger.ParseParam<float>(p, 0);
    }

    void OnNodeDeSelection(string eventFilter, object[] p)
    {
        Messenger.SendMessageImmediate("JumboTronDeSelected", UniqueId, this);
    }

    void OnNodeSelection(string eventFilter = "", object[] p = null)
    {
        WifiSettings.WifiSettingsControl wifiSettingsControl = WifiSettings.WifiSettingsControl.None;

        // The flags start as None and gain Altitude only for adjustable nodes.
        if (CanAdjustHeight) wifiSettingsControl |= WifiSettings.WifiSettingsControl.Altitude;

        Messenger.SendMessageImmediate("JumboTronSelected", this, wifiSettingsControl);

        // Sends the current height with its min and max.
        if (CanAdjustHeight) Messenger.SendMessageImmediate("SetHeightControlValues", "JumboTron", WifiSettings.WifiSettingsControl.Altitude,
                                                            accessPointHeight, AccessPointHeightMin, AccessPointHeightMax);
    }

    void OnObjectPropertiesUpdated(string eventFilter, object[] p)
    {
        SyncProperties();
    }
    void SyncProperties()
    {
        AccessPointHeight = this.GetObjectProperty("AccessPointHeight", accessPointHeight);
    }

    public void UpdateAccessPointHeight()
    {
        var pos = transform.localPosition;
        // For example, 7 feet gives about 2.13 m.
        float height = MathUtils.FeetToMeters(accessPointHeight);

        pos.y = height;

        // UpdateSyncData runs only when the position actually changes, so repeated equal heights
        // trigger nothing.
        if (transform.localPosition != pos)
        {
            transform.localPosition = pos;

            UpdateSyncData();
        }
    }
}
