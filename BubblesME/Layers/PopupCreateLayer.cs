/*
 * Popup for naming a new layer. On init it reads an optional BaseNodeController from popup
 * parameter 1 and disables properties and input over UI. The create button is enabled only for a
 * non-empty name, and creating passes the name and the controller's UniqueId to Layer.CreateLayer,
 * using an empty id when there is no controller. It then closes the popup.
 */
using UnityEngine;
using DraraVel;
using FendaTo.Framework;
using TMPro;
using UnityEngine.UI;

namespace Layers
{
    public class PopupCreateLayer : ODD_Behaviour
    {
        [SerializeField]
        private TMP_InputField LayerName;
        [SerializeField]
        private Button CreateLayerButton;
        [SerializeField]
        private UIPopup UIPopup;

        private BaseNodeController BaseController;
        protected override void SystemInitComplete()
        {
            base.SystemInitComplete();
            BaseController = UIPopup.PopupBase.GetPopupParameter<BaseNodeController>(1);
            PopupManager.PropertiesEnabled = false;
            PopupManager.AllowInputOverUI = false;
        }

        /// <summary>
        /// Closing always turns both flags back on, whatever they were before the popup opened.
        /// </summary>
        public void OnClose()
        {
            UIPopup.CloseMe();
            PopupManager.PropertiesEnabled = true;
            PopupManager.AllowInputOverUI = true;
        }

        public void OnLayerNameChange()
        {
            if(CreateLayerButton != null)
            {
                CreateLayerButton.interactable = !string.IsNullOrEmpty(LayerName.text);
            }
        }

        public void OnCreateLayer()
        {
            if (LayerName != null && LayerName.text != "")
            {
                var baseControllerId = "";
                if (BaseController != null)
                {
                    baseControllerId = BaseController.UniqueId;
                }
                Layer.CreateLayer(LayerName.text, baseControllerId);
                OnClose();
            }
        }
    }
}
