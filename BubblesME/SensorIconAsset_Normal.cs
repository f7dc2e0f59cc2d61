/*
 * Shows the icon sprite that matches its parent sensor controller's sensor type and toggles its
 * own visibility. It starts hidden and becomes visible only when the IconHideShow layer is on
 * (default true) and the controller's DescriptorState is true. Later, Sensor_IconHideShow messages
 * filtered by that controller's id show or hide it. Without a controller it stays hidden.
 */
using DraraVel.Eventing;
using DraraVel;
using Sensors;
using UnityEngine;
using UnityExtensionMethods;

public class SensorIconAsset_Normal : ODD_Behaviour
{
    #region Header - Sensor
    [SerializeField] bool DeselectOnHide;
    #endregion
    [SerializeField] SpriteRenderer[] NormalIcons;
    BaseSensorController BaseSensorController;

    private void Start()
    {
        BaseSensorController = gameObject.FindInParents<BaseSensorController>();
        ShowDescriptor(false);

        bool iconState = true;
        if (BaseSensorController != null)
        {
            Messenger.AddMessageListener(IconHideShow, "Sensor_IconHideShow", BaseSensorController.UniqueId);
            if (BaseSensorController.SensorList != null)
            {
                SetIcon((int)BaseSensorController.SensorList.SensorType);
            }
            else
            {
                Debug.Log("Missing SensorList - ID " + BaseSensorController.UniqueId);
            }
            iconState = BaseSensorController.DescriptorState;

            bool isVisible = Layers.Layers.GetLayerState("IconHideShow", true);
            ShowDescriptor(isVisible && iconState);
        }
    }
    void IconHideShow(string eventFilter, object[] p)
    {
        bool value = Messenger.ParseParam<bool>(p, 0);
        ShowDescriptor(value);
    }
    void SetIcon(int index)
    {
        foreach (var i in NormalIcons)
        {
            i.gameObject.SetActive(false);
        }

        // The sensor type's integer value is the array index; for example, type value 2 shows the
        // third sprite after all of them are hidden.
        NormalIcons[index].gameObject.SetActive(true);
    }

    void ShowDescriptor(bool show)
    {
        this.gameObject.SetActive(show);
    }
}
