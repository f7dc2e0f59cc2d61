/*
 * Animates a two-sided toggle: a marker slides to the left or right position and the two
 * SlidingComponents fade between their on and off colours, with InvertToggle swapping the sides.
 * User changes arrive through OnToggleChange, which animates and then broadcasts the state on
 * ToggleEvent filtered by EventType. The same event coming from elsewhere is applied through
 * OnToggleEvent and SetToggle. A separate SlidingToggleInteractable message, filtered by Id, locks
 * or unlocks the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DraraVel.Eventing;

namespace Bubbles_ME.Wiring
{
        public class SlidingToggle : MyMonoBehaviour
        {
                [Header("SlidingToggle"), SerializeField] private string Id;
                [SerializeField] private string ToggleEvent;
                [SerializeField] private string EventType;
                [SerializeField] private Toggle Toggle;
                [SerializeField] private RectTransform Selection;
                [SerializeField] private Image SelectionImage;
                [SerializeField] private Color SelectionInteractable;
                [SerializeField] private Color SelectionNotInteractable;
                [SerializeField] private SlidingComponent LeftComponent;
                [SerializeField] private SlidingComponent RightComponent;
                [SerializeField] private float SelectionLeftPosition;
                [SerializeField] private float SelectionRightPosition;
                [SerializeField] private float StepTime;
                [SerializeField] private bool InvertToggle;

                /// <summary>
                /// Listeners are registered in Start, so messages sent before this object starts
                /// are not received.
                /// </summary>
                private void Start()
                {
                    ODD_MessengerManaged.AddMessageListener(SlidingToggleInteractable, "SlidingToggleInteractable", Id);
                    ODD_MessengerManaged.AddMessageListener(OnToggleEvent, ToggleEvent, EventType);
                }

                /// <summary>
                /// A state that already matches the toggle is ignored, so a message carrying the
                /// current state changes nothing.
                /// </summary>
                private void OnToggleEvent(string eventFilter, object[] p)
                {
                    bool val = ODD_MessengerManaged.ParseParam<bool>(p,0);
                    if(val != Toggle.isOn){
                        SetToggle(val);
                    }

                }

                /// <summary>
                /// Assigning isOn raises the Toggle's value-changed event only when the value
                /// changes. When the value already matches, the animation is played directly
                /// instead.
                /// </summary>
                public void SetToggle(bool on = true){
                    if(on != Toggle.isOn){
                        Toggle.isOn = on;
                    }else{

                        if(on){ToggleOn();}
                        else{ToggleOff();}
                    }
                }

                /// <summary>
                /// Whatever the variable names say, the component on the marker's side gets
                /// OnColor. When not inverted, the marker goes to SelectionLeftPosition,
                /// LeftComponent lights and RightComponent dims; when inverted, the marker goes
                /// right and RightComponent lights.
                /// </summary>
                protected void ToggleOff()
                {
                    SlidingComponent off = InvertToggle ? RightComponent : LeftComponent;
                    SlidingComponent on = InvertToggle ? LeftComponent : RightComponent;

                    float offPos = InvertToggle ? SelectionRightPosition : SelectionLeftPosition;
                    Selection.DOLocalMoveX(offPos, StepTime);

                    if (off != null)
                    {
                        if (off.Text != null)
                        {
                            off.Text.DOBlendableColor(off.OnColor, StepTime);
                        }

                        if (off.Image != null)
                        {
                            off.Image.DOBlendableColor(off.OnColor, StepTime);
                        }
                    }

                    if (on != null)
                    {
                        if (on.Text != null)
                        {
                            on.Text.DOBlendableColor(on.OffColor, StepTime);
                        }

                        if (on.Image != null)
                        {
                            on.Image.DOBlendableColor(on.OffColor, StepTime);
                        }
                    }
                }

                /// <summary>
                /// Mirror of ToggleOff. When not inverted, the marker moves to
                /// SelectionRightPosition, RightComponent takes OnColor and LeftComponent takes
                /// OffColor; when inverted, the sides swap.
                /// </summary>
                protected void ToggleOn()
                {


                    SlidingComponent off = InvertToggle ? LeftComponent : RightComponent;
                    SlidingComponent on = InvertToggle ? RightComponent : LeftComponent;

                    float onPos = InvertToggle ? SelectionLeftPosition : SelectionRightPosition;

                    Selection.DOLocalMoveX(onPos, StepTime);

                    if (on != null)
                    {
                        if (on.Text != null)
                        {
                            on.Text.DOBlendableColor(on.OffColor, StepTime);
                        }

                        if (on.Image != null)
                        {
                            on.Image.DOBlendableColor(on.OffColor, StepTime);
                        }
                    }

                    if (off != null)
                    {
                        if (off.Text != null)
                        {
                            off.Text.DOBlendableColor(off.OnColor, StepTime);
                        }

                        if (off.Image != null)
                        {
                            off.Image.DOBlendableColor(off.OnColor, StepTime);
                        }
                    }
                }

                /// <summary>
                /// Animates first, then broadcasts toggle.isOn on ToggleEvent, so other
                /// SlidingToggles listening on the same event and filter follow this one.
                /// </summary>
                public void OnToggleChange(Toggle toggle)
                {
                    if (toggle.isOn)
                    {
                        ToggleOn();
                    }
                    else
                    {
                        ToggleOff();
                    }

                    ODD_MessengerManaged.SendMessage(ToggleEvent, EventType, toggle.isOn);
                }



                /// <summary>
                /// Sets interactability from the first bool parameter and always switches the
                /// toggle on, which raises its value-changed event if it was off. The marker image
                /// takes the matching interactable or not-interactable colour.
                /// </summary>
                public void SlidingToggleInteractable(string filter, object[] p)
                {
                  bool b = ODD_MessengerManaged.ParseParam<bool>(p, 0);
                    Toggle.interactable = b;

                    Toggle.isOn = true;

                    SelectionImage.color = b ? SelectionInteractable : SelectionNotInteractable;
                }
        }
    }
