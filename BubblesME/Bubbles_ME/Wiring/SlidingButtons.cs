/*
 * Runs a tab strip: a selection marker slides under the clicked button while each SlidingComponent
 * fades between its on and off colours, and the search panel for that tab is shown.
 * SelectionPositions and SlidingComponents are indexed by button index, and PathRunsSearch is
 * offset by one because index 0 has no search panel. Each click broadcasts the index on
 * ButtonEvent filtered by EventType, and switching to tab 1 or 2 also sends WiringShowSubUI.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using DraraVel;
using DraraVel.Eventing;

namespace Bubbles_ME.Wiring
{
    public class SlidingButtons : ODD_Behaviour
    {
        [Header("SlidingButtons"), SerializeField] private string ButtonEvent;
        [SerializeField] private string EventType;
        [SerializeField] private RectTransform Selection;
        [SerializeField] private SlidingComponent[] SlidingComponents;
        [SerializeField] private float[] SelectionPositions;
        [SerializeField] private float StepTime;
        [SerializeField] private int DefaultSelectionIndex;
        [SerializeField] private GameObject[] PathRunsSearch;
        /// <summary>
        /// The tab that last took its on colour; OnButtonClick fades it to off when a different tab
        /// is clicked.
        /// </summary>
        private SlidingComponent CurrentComponent;

        /// <summary>
        /// Sets the default state without animation: every component off, the default one on, and
        /// the marker moved with a zero-length tween.
        /// </summary>
        private void Start()
        {
            CurrentComponent = SlidingComponents[DefaultSelectionIndex];
            foreach (SlidingComponent Component in SlidingComponents)
            {
                if (Component.Text != null)
                {
                    Component.Text.color = Component.OffColor;
                }

                if (Component.Image != null)
                {
                    Component.Image.color = Component.OffColor;
                }
            }

            if (CurrentComponent.Text != null)
            {
                CurrentComponent.Text.color = CurrentComponent.OnColor;
            }

            if (CurrentComponent.Image != null)
            {
                CurrentComponent.Image.color = CurrentComponent.OnColor;
            }

            float selectionPos = SelectionPositions[DefaultSelectionIndex];
            Selection.DOLocalMoveX(selectionPos, 0);

            ShowPathRunSearch(DefaultSelectionIndex);

        }

        /// <summary>
        /// Clicking the tab that is already current skips the fade-off and the sub-UI message, but
        /// still moves the marker and sends ButtonEvent.
        /// </summary>
        public void OnButtonClick(int index)
        {
            float selectionPos = SelectionPositions[index];
            Selection.DOLocalMoveX(selectionPos, StepTime);
            SlidingComponent newComponent = SlidingComponents[index];


            if (CurrentComponent != null && CurrentComponent != newComponent)
            {
                if (CurrentComponent.Text != null)
                {
                    CurrentComponent.Text.DOBlendableColor(CurrentComponent.OffColor, StepTime);
                }

                if (CurrentComponent.Image != null)
                {
                    CurrentComponent.Image.DOBlendableColor(CurrentComponent.OffColor, StepTime);
                }
            }

            CurrentComponent = SlidingComponents[index];
            if (CurrentComponent != null)
            {
                // The colour is read before the fade below starts, so the sub-UI message is only
                // sent when switching to a different tab. Text is read, or Image when Text is
                // null.
                if ((CurrentComponent.Text != null ? CurrentComponent.Text.color : CurrentComponent.Image != null ? CurrentComponent.Image.color : CurrentComponent.OnColor) != CurrentComponent.OnColor)
                {
                    // Tab 1 shows Paths and hides Runs, and tab 2 does the reverse; any other
                    // index sends nothing here.
                    if (index == 1)
                    {
                        Messenger.SendMessage("WiringShowSubUI", "", "", eSubUI.Paths, eSubUI.Runs, "Paths");
                    }
                    else if (index == 2)
                    {
                        Messenger.SendMessage("WiringShowSubUI", "", "", eSubUI.Runs, eSubUI.Paths, "Runs");
                    }
                }

                if (CurrentComponent.Text != null)
                {
                    CurrentComponent.Text.DOBlendableColor(CurrentComponent.OnColor, StepTime);
                }

                if (CurrentComponent.Image != null)
                {
                    CurrentComponent.Image.DOBlendableColor(CurrentComponent.OnColor, StepTime);
                }
            }

            ShowPathRunSearch(index);
            Messenger.SendMessage(ButtonEvent, EventType, index);
        }

        /// <summary>
        /// Hides every search panel, then shows PathRunsSearch[index - 1] when index is above 0.
        /// Index 2 shows element 1, and index 0 leaves them all hidden.
        /// </summary>
        public void ShowPathRunSearch(int index)
        {
            foreach (GameObject RunPathSearch in PathRunsSearch)
            {
                RunPathSearch.SetActive(false);
            }

            if (index > 0)
            {
                PathRunsSearch[index - 1].SetActive(true);
            }
        }
    }

    /// <summary>
    /// A colour pair for one button's text and image. Either reference may be null, and
    /// SlidingToggle uses the same type.
    /// </summary>
    [Serializable]
    public class SlidingComponent
    {
        public Image Image;
        public TextMeshProUGUI Text;
        public Color OnColor;
        public Color OffColor;
    }
}
