/*
 * Shows one boolean setting as a row, copying its name into the label and its flag into the
 * toggle.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class AssetSetting : MonoBehaviour
{
    public Toggle ToggleSetting;
    public TextMeshProUGUI TMPName;
    public void Init(SettingBool setting){
        TMPName.text = setting.Name;
        ToggleSetting.isOn = setting.Enabled;
    }
}
