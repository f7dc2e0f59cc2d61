/*
 * Recolors a Toggle's target graphic and any listed text fields whenever its value changes, using
 * the selected color when on and the default color when off. The listener is registered in Awake
 * only if a Toggle sits on the same GameObject.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ChangeToggleColorOnSelection : MonoBehaviour
{
    private Toggle toggle;
    private Image toggleImage;

    [Header("Default Toggle Colors")]
    [SerializeField] private Color defaultColor;

    [Header("Selected Toggle Colors")]
    [SerializeField] private Color selectedColor;

    [Header("Additional Text Fields That Change Color")]
    [SerializeField] TextMeshProUGUI[] colorChangingTextFields;

    void Awake()
    {
        if (TryGetComponent(out toggle))
        {
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }
    }

    private void OnToggleValueChanged(bool isOn)
    {
        if (toggle == null)
        {
            return;
        }
        // Colors change only when the value changes, so until then the graphic keeps its color
        // from the scene.
        toggle.targetGraphic.color = isOn ? selectedColor : defaultColor;

        if (colorChangingTextFields == null)
        {
            return;
        }
        foreach (TextMeshProUGUI textField in colorChangingTextFields)
        {
            textField.color = isOn ? selectedColor : defaultColor;
        }
    }
}
