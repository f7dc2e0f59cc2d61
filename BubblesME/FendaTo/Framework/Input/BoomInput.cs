/*
 * Turns the raw state of three mouse buttons and the pointer position into per-frame states, as a
 * static query API like Unity's legacy Input. Awake creates the BoomInputManager action wrapper
 * and stores this component in the static Instance. OnEnable and OnDisable switch those actions on
 * and off. Each Update keeps the previous states, reads the pointer and each button's raw press,
 * and moves the button through Down on its first pressed frame, Held while it stays pressed, Up on
 * its first released frame, then None. GetMouseButton reads the actions directly, while
 * GetMouseButtonDown and GetMouseButtonUp return what the last Update stored, so their results
 * depend on whether the caller runs before or after this Update in the frame.
 */
namespace FendaTo.Framework.Input
{
    using UnityEngine;
    using UnityEngine.InputSystem;

    public class BoomInput : MonoBehaviour
    {
        private enum ButtonState
        {
            None,
            Down,
            Held,
            Up
        }

        /// <summary>
        /// Set in Awake; if a second BoomInput wakes, it replaces both this and BIM.
        /// </summary>
        private static BoomInput Instance;

        private ButtonState CurrentButtonState;
        private ButtonState LeftButton, CenterButton, RightButton;
        private ButtonState LastLeftButton, LastCenterButton, LastRightButton;

        private static BoomInputManager BIM;
        public static Vector2 mousePosition;

        /// <summary>
        /// Unity calls Awake before OnEnable, so BIM already exists here.
        /// </summary>
        private void OnEnable()
        {
            BIM.Enable();
        }

        private void OnDisable()
        {
            BIM.Disable();
        }

        private void Awake()
        {
            Instance = this;
            BIM = new BoomInputManager();
        }

        private void Update()
        {
            // The previous states are kept so that a release can be reported as Up only right
            // after a pressed frame.
            LastLeftButton = LeftButton;
            LastCenterButton = CenterButton;
            LastRightButton = RightButton;

            mousePosition = BIM.UI.Point.ReadValue<Vector2>();
            CurrentButtonState = GetMouseButton(0) ? ButtonState.Down : ButtonState.None;

            if (CurrentButtonState == ButtonState.Down)
            {
                // Trace for one press: pressed gives Down, still pressed gives Held, released
                // gives Up because the last state was Held, and still released gives None.
                if (LeftButton == ButtonState.Down || LeftButton == ButtonState.Held)
                {
                    LeftButton = ButtonState.Held;
                }
                else
                {
                    LeftButton = CurrentButtonState;
                }
            }
            else
            {
                if (LastLeftButton == ButtonState.Down || LastLeftButton == ButtonState.Held)
                {
                    LeftButton = ButtonState.Up;
                }
                else
                {
                    LeftButton = ButtonState.None;
                }
            }

            // Index 1 is the right button, checked with the same steps as the left.
            CurrentButtonState = GetMouseButton(1) ? ButtonState.Down : ButtonState.None;

            if (CurrentButtonState == ButtonState.Down)
            {
                if (RightButton == ButtonState.Down || RightButton == ButtonState.Held)
                {
                    RightButton = ButtonState.Held;
                }
                else
                {
                    RightButton = CurrentButtonState;
                }
            }
            else
            {
                if (LastRightButton == ButtonState.Down || LastRightButton == ButtonState.Held)
                {
                    RightButton = ButtonState.Up;
                }
                else
                {
                    RightButton = ButtonState.None;
                }
            }

            // Index 2 is the middle button and is stored in CenterButton.
            CurrentButtonState = GetMouseButton(2) ? ButtonState.Down : ButtonState.None;

            if (CurrentButtonState == ButtonState.Down)
            {
                if (CenterButton == ButtonState.Down || CenterButton == ButtonState.Held)
                {
                    CenterButton = ButtonState.Held;
                }
                else
                {
                    CenterButton = CurrentButtonState;
                }
            }
            else
            {
                if (LastCenterButton == ButtonState.Down || LastCenterButton == ButtonState.Held)
                {
                    CenterButton = ButtonState.Up;
                }
                else
                {
                    CenterButton = ButtonState.None;
                }
            }
        }

        /// <summary>
        /// A button counts as pressed when its action value is above zero; any index other than 0,
        /// 1 or 2 returns false.
        /// </summary>
        public static bool GetMouseButton(int index)
        {
            switch (index)
            {
                case 0:
                    return BIM.UI.Click.ReadValue<float>() > 0f;
                case 1:
                    return BIM.UI.RightClick.ReadValue<float>() > 0f;
                case 2:
                    return BIM.UI.MiddleClick.ReadValue<float>() > 0f;
            }

            return false;
        }

        /// <summary>
        /// True for a single Update only; this needs Awake to have set Instance.
        /// </summary>
        public static bool GetMouseButtonDown(int index)
        {
            switch (index)
            {
                case 0:
                    return Instance.LeftButton == ButtonState.Down;
                case 1:
                    return Instance.RightButton == ButtonState.Down;
                case 2:
                    return Instance.CenterButton == ButtonState.Down;
            }

            return false;
        }

        /// <summary>
        /// True only in the Update right after the button is released.
        /// </summary>
        public static bool GetMouseButtonUp(int index)
        {
            switch (index)
            {
                case 0:
                    return Instance.LeftButton == ButtonState.Up;
                case 1:
                    return Instance.RightButton == ButtonState.Up;
                case 2:
                    return Instance.CenterButton == ButtonState.Up;
            }

            return false;
        }
    }
}
