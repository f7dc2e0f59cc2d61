/*
 * Highlights one toolbar button as selected and shows only the frame linked to it. On Start every
 * entry gets the default look, or the first entry is marked selected when the flag is set. After
 * that, UpdateToolbar is called with the pressed button and restyles each entry by comparing
 * references. ChangeButtonState is the one place where colors and frame visibility are applied.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ButtonToolbar : MonoBehaviour
{
    [Serializable]
    private class ToolbarButton
    {
        public Button Button;
        public TMPro.TextMeshProUGUI ButtonText;
        /// <summary>
        /// Optional frame that is active only while its button is selected.
        /// </summary>
        public GameObject RelatedFrame;
    }

    [SerializeField] private ToolbarButton[] ToolbarButtons;

    [SerializeField] private Color DefaultBackgroundColor;
    [SerializeField] private Color DefaultTextColor;
    [SerializeField] private Color SelectedBackgroundColor;
    [SerializeField] private Color SelectedTextColor;

    /// <summary>
    /// When false, Start gives every button the default colors and hides every linked frame.
    /// </summary>
    [SerializeField] private bool SelectedFirstElementOnInit;

    private void Start()
    {
        if (ToolbarButtons == null)
        {
            return;
        }
        for (int i = 0; i < ToolbarButtons.Length; i++)
        {
            bool isFirstElement = SelectedFirstElementOnInit && i == 0;
            ChangeButtonState(ToolbarButtons[i], isFirstElement);
        }
    }

    public void UpdateToolbar(Button selectedButton)
    {
        if (ToolbarButtons == null)
        {
            return;
        }
        if (selectedButton == null)
        {
            return;
        }
        foreach (ToolbarButton toolbar in ToolbarButtons)
        {
            if (toolbar.Button == null)
            {
                continue;
            }
            if (toolbar.ButtonText == null)
            {
                continue;
            }

            // Selection is decided by reference equality, so passing a button that is not in the
            // array deselects every entry.
            bool isSelected = toolbar.Button == selectedButton;
            ChangeButtonState(toolbar, isSelected);
        }
    }

    /// <summary>
    /// An entry without a Button or ButtonText is left untouched, including its frame.
    /// </summary>
    private void ChangeButtonState(ToolbarButton toolbarButton, bool isSelected)
    {
        if (toolbarButton == null)
        {
            return;
        }
        if (toolbarButton.Button == null)
        {
            return;
        }
        if (toolbarButton.ButtonText == null)
        {
            return;
        }

        if (toolbarButton.RelatedFrame != null)
        {
            toolbarButton.RelatedFrame.SetActive(isSelected);
        }

        if (isSelected)
        {
            toolbarButton.ButtonText.color = SelectedTextColor;
            toolbarButton.Button.targetGraphic.color = SelectedBackgroundColor;
            return;
        }
        toolbarButton.ButtonText.color = DefaultTextColor;
        toolbarButton.Button.targetGraphic.color = DefaultBackgroundColor;
    }
}
