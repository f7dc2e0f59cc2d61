using System;
using System.Collections.Generic;
using Bubbles;
using UnityEngine;
using DraraVel;
using DraraVel.Eventing;
using Doozy.Runtime.UIManager;
using Doozy.Runtime.UIManager.Animators;
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.Mody;
using TMPro;
using UnityEngine.Events;
using FendaTo.Framework;

/// <summary>
/// Root process that shows, hides, destroys a Popup prefab
/// 
/// Technologies used:
/// -- Doozy (UI Animation)
/// -- UnityEvents
/// -- Managed Events for Framework 1/1 inter-object communication
/// 
/// Furthermore, the PopupBase is typically intelligent
/// enough to present the correct popup by knowing the device's
/// current orientation, making the code intelligent while being
/// extremely portable.
/// </summary>
public class PopupBase : MyMonoBehaviour
{
    /// <summary>
    /// The prefabs associated with this controller.
    /// For example, on a device that rotated, element 0 would be portrait,
    /// element 1 would be landscape.
    /// </summary>
    public UIView[] Views;

    /// <summary>
    /// Canvas for the overlay
    /// </summary>
    Canvas[] ViewCanvas;
    Canvas CurrentViewCanvas;

    /// <summary>
    /// Current View
    /// This indicates which popup prefab is being shown / displayed
    /// </summary>
    [SerializeField] UIView CurrentView;

    /// <summary>
    /// Stored orientation
    /// This value, which appears in the editor, represents the 
    /// currently selected view prefab
    /// </summary>
    [SerializeField] public ScreenOrientation PreferredOrientation;

    /// <summary>
    /// Stored orientation
    /// This value is the current Unity orientation
    /// </summary>
    [SerializeField] private ScreenOrientation CurrentOrientation;

    public bool ShouldDestroyOnHide;

    // Internal state to prevent destroying popup on hide if we are actually re-assigning it to a different orientation
    private bool SupressDestroy = false;

    /// <summary>
    /// The name of this popup.
    /// Obtained via the GameObject's name
    /// Which is intentionally the same as the prefab's name
    /// </summary>
    public string PopupName;

    private ModyEvent OnPopupHiddenEvent = new ModyEvent("OnPopupHiddenEvent");
    private ModyEvent OnPopupVisibleEvent = new ModyEvent("OnPopupVisibleEvent");

    private float CloseCountDown = 0.0f;

    /// <summary>
    /// Reads the argument stored for this popup's name; returns default when there are none or the
    /// index is past the end, but a stored value of another type throws on the cast.
    /// </summary>
    public T GetPopupParameter<T>(int index)
    {
        var parameters = PopupManager.GetPopupParameters(PopupName, false);
        if (parameters != null && index < parameters.Length)
        {
            return (T)parameters[index];
        }

        return default;
    }

    /// <summary>
    /// Called when Unity starts the game.
    /// </summary>
    public override void Awake()
    {
        // The popup starts inactive so nothing shows until Show is called.
        base.Awake();

        //hide the popoup game object
        gameObject.SetActive(false);

        //If we wish to be notified when our rotation changes, we must indciate as such.
        AddMessageListener(OrientationChange, "ORIENTATION_CHANGE");

        //if two views provided, force call popup component
        if (Views.Length == 2 && Views[0] != null && Views[1] != null)
        {
            // Each layout's UIPopup is pointed at its twin and at this controller, so either
            // layout can reach the other and close through the shared name.
            if (Views[0].gameObject.TryGetComponent<UIPopup>(out UIPopup UIPopupComponent))
            {
                UIPopupComponent.Other = Views[1]?.gameObject;
                UIPopupComponent.PopupBase = this;
            }

            if (Views[1].gameObject.TryGetComponent<UIPopup>(out UIPopupComponent))
            {
                UIPopupComponent.Other = Views[0]?.gameObject;
                UIPopupComponent.PopupBase = this;
            }


            //ensure both popups are hidden
            Views[0]?.gameObject.SetActive(false);
            // Both layouts start hidden; Show or a rotation turns on the right one.
            Views[1]?.gameObject.SetActive(false);
        }

        //set list of views, when we awake so that
        //we can search for the appropriate one based on orientation requested
        //during show without having to search again and incurring overhead
        SetViewCanvasList();

        // These callbacks are handed to whichever view SetView selects, so hidden and visible
        // notices come back here for either layout.
        OnPopupHiddenEvent.Event = new UnityEvent();
        OnPopupHiddenEvent.Event.AddListener(OnPopupHidden);
        OnPopupHiddenEvent.Enabled = true;

        OnPopupVisibleEvent.Event = new UnityEvent();
        OnPopupVisibleEvent.Event.AddListener(OnPopupVisible);
        OnPopupVisibleEvent.Enabled = true;
    }

    public void Start()
    {
        // Includes inactive children, so fields in the layout that is not shown are set up too.
        BubblesAppManager.InitAllTextInputFields(GetComponentsInChildren<TMP_InputField>(true));
    }

    public void Update()
    {
        //Internal close timer to prevent the closing and opening of an alert at the same time. (Lag-Configure) 
        if (CloseCountDown > 0)
        {
            // Counts down the half second set by Hide; when it ends the popup is treated as hidden
            // even if the view's callback never arrived.
            CloseCountDown -= Time.deltaTime;
            if (CloseCountDown <= 0)
            {
                CloseCountDown = 0;
                OnPopupHidden();
            }
        }
    }

    /// <summary>
    /// Indicates when the game's window has changed.
    /// We're going to close the current one and open the popup that the game is now in charge of.
    /// </summary>
    public void OrientationChange(string messageName, params object[] eventParams)
    {
        // The first message parameter is the orientation as an int.
        ScreenOrientation orientation = (ScreenOrientation)ODD_EventManager.ParseParam<int>(eventParams, 0);


        //only perform switch when closeCountdown is not engaged
        if (CloseCountDown <= 0)
        {
            // Rotation is ignored while a close is pending, so a closing popup is not brought back
            // in the other layout.
            if (CurrentView != null && !CurrentView.gameObject.activeSelf)
            {
                SetView(orientation);
            }
            else
            {
                SwapViews(orientation, true);
            }
        }
    }

    //pass information between parts in swap of views automatically based off UIPopupBase component
    private void PassInfo(GameObject soureObj, GameObject targetObj)
    {
        if (soureObj != null && targetObj != null)
        {
            // Data is copied component by component in index order, so both layouts must carry the
            // same MyMonoBehaviour components in the same order; a different count skips the copy.
            MyMonoBehaviour[] sourceClasses = soureObj.GetComponents<MyMonoBehaviour>();
            MyMonoBehaviour[] targetClasses = targetObj.GetComponents<MyMonoBehaviour>();

            if (sourceClasses.Length == targetClasses.Length)
            {
                //try to pass data between MyMonoBehaviour class
                for (int i = 0; i < sourceClasses.Length; i++)
                {
                    sourceClasses[i].PassDataBetweenFields(targetClasses[i]);
                }
            }
        }
    }

    /// <summary>
    /// Picks the layout for the given orientation and turns that one on; with either view
    /// missing only the current view is updated.
    /// </summary>
    private void SwapViews(ScreenOrientation orientation, bool instant = false)
    {
        //update the current value
        SetView(orientation);


        //avoid doing stuff on systems that don't requireorientation
        //it should be fine since both are same view
        if (Views.Length < 2 || Views[0] == null || Views[1] == null)
        {
            return;
        }

        switch (CurrentView == Views[1] ? 1 : CurrentView == Views[0] ? 0 : GetOrientationIndex())
        {
            case 0: //portral
                if (instant)
                {
                    Views[1]?.gameObject.SetActive(false);
                    Views[0]?.gameObject.SetActive(true);
                }
                else
                {
                    Views[1].Hide();
                    Views[0].Show();
                }

                //pass information between views
                PassInfo(Views[1]?.gameObject, Views[0]?.gameObject);

                // Only the portrait branch logs the switch.
                Debug.Log("Switching views from " + Views[1]?.gameObject.name + " to " + Views[0]?.gameObject.name);

                break;
            case 1: //landscape
                if (instant)
                {
                    Views[0]?.gameObject.SetActive(false);
                    Views[1]?.gameObject.SetActive(true);
                }
                else
                {
                    Views[0].Hide();
                    Views[1].Show();
                }

                //pass information between views
                PassInfo(Views[0]?.gameObject, Views[1]?.gameObject);

                break;
            default:
                break;
        }
    }

    public void Show(string overrideName = "", bool instant = false)
    {
        //Just in case we're calling Show on an object that got hidden
        if (gameObject != null)
        {
            gameObject.SetActive(true);
            // Uses the last stored orientation, which stays at its serialized value until SetView
            // runs.
            Show(CurrentOrientation, overrideName, instant);
        }
    }

    /// <summary>
    /// Call to show popup
    /// </summary>
    /// <param name="orientation"></param>
    public void Show(ScreenOrientation orientation, string nameOverride = "", bool instant = false)
    {
        // The name is set first; it is the key used for parameters and hide messages.
        PopupName = !string.IsNullOrEmpty(nameOverride) ? nameOverride : gameObject.name;

        // A show cancels a pending close, so the timer does not hide the popup just shown.
        CloseCountDown = 0;

        //Just in case we're calling Show on an object that got hidden
        if (gameObject != null)
        {
            gameObject.SetActive(true);

            //Handles spawning us if we have NEVER spawned
            if (CurrentView == null)
            {
                // The first show turns on the matching layout instantly and hides the other.
                SwapViews(orientation, true);
            }

            //and of course, update the current view and its position and size
            SetView(orientation);

            //show the ui container if its not null
            if (CurrentView != null)
            {
                //Just in case we're calling Show on an object that got hidden
                if (!CurrentView.isActiveAndEnabled)
                {
                    CurrentView.gameObject.SetActive(true);
                }

                //supports instant or animation (if doozy animation supported)
                if (instant)
                {
                    CurrentView.InstantShow();
                }
                else
                {
                    CurrentView.Show();
                }
            }
        }
    }

    /// <summary>
    /// Indicate we simply want to hide, not destroy, the popup
    /// </summary>
    /// <param name="instant"></param>
    public void Hide(bool instant = false, bool forceDestroy = false)
    {
        // Starts the fallback timer that finishes hiding after half a second and blocks rotation
        // swaps until then.
        CloseCountDown = 0.5f;

        //hide the ui container
        if (instant)
        {
            CurrentView?.InstantHide();
        }
        else
        {
            CurrentView?.Hide();
        }

        if (gameObject != null)
        {
            // Any popup whose name contains "LogIn" or "Login" is destroyed at once, without
            // waiting for the hide animation or the timer.
            if (gameObject.name.Contains("LogIn") || gameObject.name.Contains("Login"))
            {
                GameObject.Destroy(gameObject);
            }
        }
    }

    private void OnPopupHidden()
    {
        // Only the current layout is turned off; the popup object itself stays active unless
        // destroyed.
        CurrentView?.gameObject.SetActive(false);

        if (ShouldDestroyOnHide)
        {
            if (!SupressDestroy)
            {
                GameObject.Destroy(gameObject);
            }
        }

        // The suppress flag covers only one hide and is cleared each time.
        SupressDestroy = false;

        CloseCountDown = 0;
        // Sent whether or not the object was destroyed, so listeners always learn the popup is
        // gone.
        ODD_EventManager.SendMessageImmediate("PopupHidden", PopupName);
    }

    private void OnPopupVisible()
    {
        ODD_EventManager.SendMessageImmediate("PopupVisible", PopupName);
    }

    /// <summary>
    /// Selects the current view and canvas for the given orientation
    /// </summary>
    /// <param name="orientation"></param>
    public void SetView(ScreenOrientation orientation)
    {
        // Any other orientation, such as AutoRotation or Unknown, keeps the previous view and
        // canvas.
        CurrentOrientation = orientation;

        switch (orientation)
        {
            case ScreenOrientation.Portrait:
            case ScreenOrientation.PortraitUpsideDown:
                // Indexes 0 and 1 assume at least two views; a single-view popup throws here on
                // landscape.
                CurrentView = Views?[0];
                CurrentViewCanvas = ViewCanvas?[0];
                break;
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
                CurrentView = Views?[1];
                CurrentViewCanvas = ViewCanvas?[1];
                break;
        }

        if (CurrentView != null)
        {
            CurrentView.OnHiddenCallback = OnPopupHiddenEvent;
            CurrentView.OnVisibleCallback = OnPopupVisibleEvent;
        }
    }

    int GetOrientationIndex()
    {
        // Anything not portrait, including Unknown, counts as landscape.
        return ((BubblesAppManager.CurrentOrientation == ScreenOrientation.Portrait ||
             BubblesAppManager.CurrentOrientation == ScreenOrientation.PortraitUpsideDown) ? 0 : 1);
    }

    public int SetViewList(UIView[] views)
    {
        // Copies the array so later changes to the caller's array do not change the views; returns
        // the new view count, or 0 for null.
        Views = views != null ? new UIView[views.Length] : null;
        views?.CopyTo(Views, 0);

        SetViewCanvasList();

        if (Views == null)
        {
            return 0;
        }

        return Views.Length;
    }

    //Caches the canvas of each view
    private int SetViewCanvasList()
    {
        // The canvas array is kept once made, so a later longer view list overruns it; every view
        // must be non-null.
        if (Views != null && Views.Length > 0)
        {
            if (ViewCanvas == null)
            {
                ViewCanvas = new Canvas[Views.Length];
            }

            for (int i = 0; i < Views.Length; ++i)
            {
                var viewGameObject = Views[i].gameObject;
                var canvas = viewGameObject.GetComponent<Canvas>();

                ViewCanvas[i] = canvas;
            }
        }

        if (ViewCanvas == null)
        {
            return 0;
        }

        return ViewCanvas.Length;
    }
}
