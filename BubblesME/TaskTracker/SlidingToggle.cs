/*
 * Animates a two-sided sliding switch. When the Toggle changes, the selection marker slides to one
 * end over StepTime seconds, and each side's text and image fade to their on or off colors over
 * the same time. A message listener registered in Start lets other code lock or unlock the switch,
 * which also resets it to the on side and recolors the marker.
 */
using DG.Tweening;
using DraraVel;
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;

namespace TaskTracker
{
    public class SlidingToggle : MyMonoBehaviour
    {
        [SerializeField] private string Id;
        [SerializeField] private Toggle Toggle;
        [SerializeField] private RectTransform Selection;
        [SerializeField] private Image SelectionImage;
        [SerializeField] private Color SelectionInteractable;
        [SerializeField] private Color SelectionNotInteractable;
        [SerializeField] private SlidingToggleComponent LeftComponent;
        [SerializeField] private SlidingToggleComponent RightComponent;
        [SerializeField] private float SelectionLeftPosition;
        [SerializeField] private float SelectionRightPosition;
        [SerializeField] private float StepTime;
        private void Start()
        {
            // The listener is registered with this instance's Id as well as the message name.
            aja.AddMessageListener(SlidingToggleInteractable, "SlidingToggleInteractable", Id);
        }
        public void OnToggleChange(Toggle toggle)
        {
            // On means the left side: the marker moves to SelectionLeftPosition, the left side
            // takes OnColor and the right side OffColor. Off is the mirror image. The third
            // DOLocalMoveX argument turns on snapping, so the marker's x lands on whole units.
            if (toggle.isOn)
            {
                Selection.DOLocalMoveX(SelectionLeftPosition, StepTime, true);
                // Either side, or its Text or Image, may be left unassigned. Each one is checked,
                // so a one-sided switch still animates.
                if (LeftComponent != null)
                {
                    if (LeftComponent.Text != null)
                    {
                        LeftComponent.Text.DOBlendableColor(LeftComponent.OnColor, StepTime);
                    }
                    if (LeftComponent.Image != null)
                    {
                        LeftComponent.Image.DOBlendableColor(LeftComponent.OnColor, StepTime);
                    }
                }


                if (RightComponent != null)
                {
                    if (RightComponent.Text != null)
                    {
                        RightComponent.Text.DOBlendableColor(RightComponent.OffColor, StepTime);
                    }
                    if (RightComponent.Image != null)
                    {
                        RightComponent.Image.DOBlendableColor(RightComponent.OffColor, StepTime);
                    }
                }
            }
            else
            {
                Selection.DOLocalMoveX(SelectionRightPosition, StepTime, true);
                if (LeftComponent != null)
                {
                    if (LeftComponent.Text != null)
                    {
                        LeftComponent.Text.DOBlendableColor(LeftComponent.OffColor, StepTime);
                    }
                    if (LeftComponent.Image != null)
                    {
                        LeftComponent.Image.DOBlendableColor(LeftComponent.OffColor, StepTime);
                    }
                }


                if (RightComponent != null)
                {
                    if (RightComponent.Text != null)
                    {
                        RightComponent.Text.DOBlendableColor(RightComponent.OnColor, StepTime);
                    }
                    if (RightComponent.Image != null)
                    {
                        RightComponent.Image.DOBlendableColor(RightComponent.OnColor, StepTime);
                    }
                }
            }
        }
        public void SlidingToggleInteractable(string filter, object[] p)
        {
            // Parameter 0 must be a bool. True unlocks the switch and gives the marker
            // SelectionInteractable; false locks it and gives it SelectionNotInteractable.
            bool interactable = aja.ParseParam<bool>(p, 0);
            Toggle.interactable = interactable;
            // Whatever the flag, the switch is reset to on, which is the left side.
            Toggle.isOn = true;
            SelectionImage.color = interactable ? SelectionInteractable : SelectionNotInteractable;
        }
    }
}
