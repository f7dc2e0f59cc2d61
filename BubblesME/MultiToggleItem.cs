/*
 * A toggle row that reports changes to a callback, passing itself as the argument. The first Init
 * makes a plain toggle 85 units tall; the second adds a free-text field, hides the label and makes
 * the row 200 tall. In that mode the callback also runs on every text change, and the field is
 * editable only while the toggle is on. GetInputFieldText returns the current text together with
 * the text from before the latest change.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiToggleItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI TextComponent;
    [SerializeField] private TMP_InputField AdditoinalInputField;
    [SerializeField] private Toggle ToggleComponent;
    [SerializeField] private GameObject LabelObject;
    public string ItemName { get; set; }
    public bool IsSelected => ToggleComponent.isOn;
    /// <summary>
    /// Text from before the latest edit; it is updated only after the callback has run.
    /// </summary>
    private string InputFieldPrevData;

    public void Init(string itemName, Action<MultiToggleItem> onToggleChangeCallback, bool defaultToggleStatus = false)
    {
        this.ItemName = itemName;
        TextComponent.text = this.ItemName;
        // isOn is set before the listeners are added, so the starting state does not trigger the
        // callback.
        ToggleComponent.isOn = defaultToggleStatus;
        AdditoinalInputField.gameObject.SetActive(false);

        // Change item size
        var myRectTransform = gameObject.GetComponent<RectTransform>();
        myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, 85);

        // Listeners are added, not replaced, so each further call to Init adds another callback
        // call per change.
        ToggleComponent.onValueChanged.AddListener(a => onToggleChangeCallback.Invoke(this));
    }

    public void Init(string itemName, string inputFieldText, string inputFieldTextPlaceholder, Action<MultiToggleItem> onToggleChangeCallback, bool defaultToggleStatus = false)
    {
        this.ItemName = itemName;
        TextComponent.text = itemName;
        ToggleComponent.isOn = defaultToggleStatus;
        AdditoinalInputField.gameObject.SetActive(true);
        LabelObject.SetActive(false);
        AdditoinalInputField.interactable = defaultToggleStatus;
        AdditoinalInputField.text = inputFieldText;
        InputFieldPrevData = inputFieldText;
        AdditoinalInputField.placeholder.GetComponent<TextMeshProUGUI>().text = inputFieldTextPlaceholder;

        // Change item size
        var myRectTransform = gameObject.GetComponent<RectTransform>();
        myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, 200);

        ToggleComponent.onValueChanged.AddListener(a => onToggleChangeCallback.Invoke(this));
        // The callback listener is added first, so it sees the field before SetInputField clears
        // or unlocks it.
        ToggleComponent.onValueChanged.AddListener(a => SetInputField());
        AdditoinalInputField.onValueChanged.AddListener(a => InputFieldOnEndEditHandle(onToggleChangeCallback));
    }
    private void InputFieldOnEndEditHandle(Action<MultiToggleItem> callback)
    {
        callback(this);
        // Updating after the callback means the callback sees (new, old), e.g. ("ab", "a") when b
        // is typed after a.
        InputFieldPrevData = AdditoinalInputField.text;
    }

    public (string, string) GetInputFieldText() => (AdditoinalInputField.text, InputFieldPrevData);

    public void SetInputField()
    {
        if (IsSelected)
        {
            AdditoinalInputField.interactable = true;
        }
        else
        {
            // Unchecking clears the typed text and locks the field.
            AdditoinalInputField.text = "";
            AdditoinalInputField.interactable = false;
        }
    }

}
