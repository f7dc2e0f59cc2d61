/*
 * Shows or hides its own GameObject as a descriptor icon of the BaseNodeController found in its
 * parents. Start caches that controller and its CollisionFX, subscribes to the global hide/show
 * messages and to ShowNodeDescriptors filtered by the controller's UniqueId, then applies the
 * stored IconHideShow layer state. Every path ends in ShowDescriptor, which keeps the icon hidden
 * whenever the controller's Descriptors flag is false.
 */
using UnityEngine;

using FendaTo;
using FendaTo.Framework;
using DraraVel.Eventing;
using UnityExtensionMethods;

public class IconAssset : MyMonoBehaviour
{
    [SerializeField]
    bool DeselectOnHide;

    BaseNodeController bnc;
    Bubbles_ME.CollisionEffects ce;

	void Start ()
    {
        bnc = gameObject.FindInParents<BaseNodeController>();
        ce = bnc.CollisionFX;
        Messenger.AddMessageListener(IconHideShow, "IconHideShow", "", "");
        Messenger.AddMessageListener(SensorIconHideShow, "SensorIconHideShow", "", "");
        Messenger.AddMessageListener(OnShowNodeDescriptors, "ShowNodeDescriptors", bnc.UniqueId, "");
        Messenger.SendMessage("OnIconAssetCreated");
        bool layerState = Layers.Layers.GetLayerState("IconHideShow", true);
        ShowDescriptor(layerState);
	}

    void OnShowNodeDescriptors(string eventFilter, object[] p)
    {
        bool show = Messenger.ParseParam<bool>(p, 0);
        // Per-node requests are also gated by the layer state, whereas an IconHideShow message
        // applies directly.
        show = show && Layers.Layers.GetLayerState("IconHideShow", true);        
        ShowDescriptor(show);
    }

    public void IconHideShow(string filter, object[] p)
    {
        bool show = Messenger.ParseParam<bool>(p, 0);
        ShowDescriptor(show);        
    }

    void SensorIconHideShow(string eventFilter, object[] p)
    {
        ShowDescriptor(false);  
    }

    void ShowDescriptor(bool show)
    {
        show = show && bnc.Descriptors;
        this.gameObject.SetActive(show);
        if (bnc.Descriptors && DeselectOnHide && !show)
            Messenger.SendMessage("ME_ASSET_NODE_DESELECTED", "", "", ce.gameObject, false, bnc);
    }
}
