/*
 * Restores the saved properties toolbar option at start, checks the matching toggle, and keeps a
 * label in step with "PropertiesToolbarUpdate". Each ToolbarToggle sends that message and saves
 * its option when it is switched on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DraraVel;

namespace Properties
{
    public class Toolbar : MyMonoBehaviour
    {
        [SerializeField] TextMeshProUGUI OptionName;
        [SerializeField] Toggle[] Options;

        void Start()
        {
            Messenger.AddMessageListener(PropertiesToolbarUpdate, "PropertiesToolbarUpdate");

            // Uses 0 when nothing is saved; the enum's integer value indexes Options, so the array
            // order must match the enum order.
            eToolbarOptions option = (eToolbarOptions)PlayerPrefs.GetInt(Properties.ToolbarOptionKey, 0);
            OptionName.text = option.ToString();

            Options[(int)option].isOn = true;
        }

        void PropertiesToolbarUpdate(string filter, object[] p)
        {
            eToolbarOptions option = Messenger.ParseParam<eToolbarOptions>(p, 0);
            OptionName.text = option.ToString();
        }
    }

    public class ToolbarToggle : MyMonoBehaviour
    {
        [SerializeField] eToolbarOptions Option;

        public void OnToggleUpdate(Toggle toggle)
        {
            if (toggle.isOn)
            {
                Messenger.SendMessage("PropertiesToolbarUpdate", "", "", Option);
                // Saved under the key shared with Properties, so the next Toolbar Start restores
                // this choice.
                PlayerPrefs.SetInt(Properties.ToolbarOptionKey, (int)Option);
            }
        }
    }
}
