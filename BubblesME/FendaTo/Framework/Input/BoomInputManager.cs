/*
 * Holds four named input actions in one UI group and turns them on or off together. The manager's
 * Enable and Disable only forward to the group, which enables or disables each action in turn.
 */
using UnityEngine.InputSystem;

/// <summary>
/// Actions of the BoomInput asset: its UI map holds the pointer position and the three mouse
/// buttons.
/// </summary>
public class BoomInputManager
{
    /// <summary>
    /// Built once per manager and never replaced, so Enable and Disable always act on the same four
    /// actions.
    /// </summary>
    public UIActions UI { get; } = new UIActions();

    public void Enable()
    {
        UI.Enable();
    }

    public void Disable()
    {
        UI.Disable();
    }

    public class UIActions
    {
        public InputAction Point { get; } = new InputAction("Point");
        public InputAction Click { get; } = new InputAction("Click");
        public InputAction RightClick { get; } = new InputAction("RightClick");
        public InputAction MiddleClick { get; } = new InputAction("MiddleClick");

        public void Enable()
        {
            Point.Enable();
            Click.Enable();
            RightClick.Enable();
            MiddleClick.Enable();
        }

        public void Disable()
        {
            Point.Disable();
            Click.Disable();
            RightClick.Disable();
            MiddleClick.Disable();
        }
    }
}
