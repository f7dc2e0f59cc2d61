/*
 * Expanding context menu for a selected wall marker, offering wall, window and door creation, 90
 * and 180 degree snaps, and breaking a link. Init reads the marker controller, picks the visible
 * buttons and, from the marker's links, the usable snap buttons, then sets the animator's Expand
 * flag. Collapse clears that flag and hides the break button. A touch move, deselecting the node
 * with the stored id, or releasing on no marker collapses the menu. A button click sends a
 * messenger request built from the static selected controller, ends the object UI mode and
 * collapses.
 */
using FendaTo.Framework;
using Bubbles_ME_UI;
using DG.Tweening;
using DraraVel.Eventing;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WallTypeObjectWallUI : MyMonoBehaviour
{
    private string SelectedId;

    /// <summary>
    /// Static, so every instance shares one selected marker, and OnSelectObjectUp overwrites it on
    /// each release.
    /// </summary>
    public static BaseMorphMarkerNodeController SelectedMarkerController;

    public Button Snap90;
    public Button Snap180;
    public Button BreakConnection;

    public Button SingleWallButton;
    public Button WindowButton;
    public Button DoorButton;
    public Animator Animator;

    private Dictionary<Button, Color> OrgNormalColors = new Dictionary<Button, Color>();
    private Color SelectedColor = new Color(0.6477987f, 0.8810399f, 1f, 1f);

    /// <summary>
    /// Touch position from Init, forwarded with snap requests.
    /// </summary>
    private Vector3 InitialMenuTouchPosition = Vector3.zero;
    public override void Awake()
    {
        base.Awake();
    }
    // Start is called before the first frame update
    void Start()
    {
        Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED");
        Messenger.AddMessageListener(OnSelectObjectUp, "SELECT_OBJECT_UP");
        Messenger.AddMessageListener(OnMoved, "TOUCH_MOVING");
    }

    void OnMoved(string eventFilter, object[] p)
    {
        Collapse();
    }

    public void Init(string selectedId, GameObject markerController, Vector3 TouchPosition)
    {
        // A null object leaves the menu unchanged. A marker without the controller component
        // leaves the menu unexpanded and SelectedId unchanged, but sets the static controller to
        // null.
        if(markerController != null)
        {
            InitialMenuTouchPosition = TouchPosition;

            SelectedMarkerController = markerController.GetComponent<BaseMorphMarkerNodeController>();
            
            if (SelectedMarkerController != null)
            {
                // Path segment points hide the wall, window and door buttons, and other markers
                // show them. Both branches set the buttons' x and y scale to zero.
                if(!(SelectedMarkerController is BasePathSegmentPointController))
                {
                    
                    if (SingleWallButton != null)
                    {
                        SingleWallButton.gameObject.SetActive(true);
                        SingleWallButton.transform.localScale = new Vector3(0f, 0f, 1f);
                    }
                    if (WindowButton != null)
                    {
                        WindowButton.gameObject.SetActive(true);
                        WindowButton.transform.localScale = new Vector3(0f, 0f, 1f);
                    }
                    if (DoorButton != null)
                    {
                        DoorButton.transform.localScale = new Vector3(0f, 0f, 1f);
                        DoorButton.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (SingleWallButton != null)
                    {
                        SingleWallButton.gameObject.SetActive(false);
                        SingleWallButton.transform.localScale = new Vector3(0f, 0f, 1f);
                    }
                    if (WindowButton != null)
                    {
                        WindowButton.gameObject.SetActive(false);
                        WindowButton.transform.localScale = new Vector3(0f, 0f, 1f);
                    }
                    if (DoorButton != null)
                    {
                        DoorButton.gameObject.SetActive(false);
                        DoorButton.transform.localScale = new Vector3(0f, 0f, 1f);
                    }
                }
                // Starts at zero scale, like the create buttons.
                BreakConnection.transform.localScale = Vector3.zero;

                var LinkedMarkers = SelectedMarkerController.GetLinkedMarkers();
                int NumberConnections = LinkedMarkers.Count;

                // One link enables both snaps, while two or more leave Snap90 and Snap180 as they
                // were. Either way the break button appears.
                if (NumberConnections >= 1)
                {
                    if (NumberConnections == 1)
                    {
                        Snap90.interactable = true;
                        Snap180.interactable = true;
                    }
                    BreakConnection.gameObject.SetActive(true);
                }
                else
                {

                    // With no links, a snapped parent allows only the 90 degree snap; without one,
                    // neither snap is available.
                    if(SelectedMarkerController.SnappedParent != null)
                    {
                        Snap90.interactable = true;
                        Snap180.interactable = false;
                        BreakConnection.gameObject.SetActive(false);
                    }
                    else
                    {
                        Snap90.interactable = false;
                        Snap180.interactable = false;
                        BreakConnection.gameObject.SetActive(false);
                    }



                }

            SelectedId = selectedId;
                // The menu expands only once a marker controller has been found.
                Animator.SetBool("Expand", true);
            }
        }
    }

    /// <summary>
    /// Overload with a message-handler signature that ignores its arguments and collapses.
    /// </summary>
    void Collapse(string filter, object[] parameters)
    {
        Collapse();
    }

    void OnSelectObjectUp(string eventFilter, object[] p)
    {
        // The fifth parameter is read as the marker; releasing on anything else gives null and
        // collapses the menu.
        SelectedMarkerController = Messenger.ParseParam<BaseMorphMarkerNodeController>(p, 4);

        if(SelectedMarkerController == null)
        {
            Collapse();
        }
    }

    void OnNodeDeSelection(string eventFilter, object[] p)
    {
        // Only a deselection tagged with the id stored by Init collapses the menu.
        if (Messenger.ParseEventType(eventFilter) == SelectedId)
        {
            Collapse();
        }
    }

    public void OnBreackConnection()
    {
        // Sent immediately with the selected marker's id, before the menu collapses.
        Messenger.SendMessageImmediate("UnLinkSnappedMarkers", SelectedMarkerController.UniqueId);

        Collapse();
    }

    public void OnClickButton(int option)
    {
        // The int is cast to the enum. Create options send the parent node's id; snap options send
        // the marker's own id with the angle and the stored touch position.
        switch((eME_WallTyptObjectUI_Options)option)
        {
            case eME_WallTyptObjectUI_Options.SingWall:
                Messenger.SendMessage("SetTapCreateMode", SelectedMarkerController.ParentNode.UniqueId, UIManager.TapCreateMode.chainWall);
            break;
            case eME_WallTyptObjectUI_Options.Window:
                Messenger.SendMessage("SetTapCreateMode", SelectedMarkerController.ParentNode.UniqueId, UIManager.TapCreateMode.window);
            break;
            case eME_WallTyptObjectUI_Options.Door:
                Messenger.SendMessage("SetTapCreateMode", SelectedMarkerController.ParentNode.UniqueId, UIManager.TapCreateMode.door);
            break;
            case eME_WallTyptObjectUI_Options.NinetyDegree:
                Messenger.SendMessage("SnapDegree", SelectedMarkerController.UniqueId, 90, InitialMenuTouchPosition);
            break;
            case eME_WallTyptObjectUI_Options.OneEightyDegree:
                Messenger.SendMessage("SnapDegree", SelectedMarkerController.UniqueId, 180, InitialMenuTouchPosition);
            break;
            // Any value outside these cases requests quick-copy mode with no node id.
            default:
                Messenger.SendMessage("SetTapCreateMode", UIManager.TapCreateMode.quickCopy);
            break;
        }
        
        // Sent after every option, including the default.
        Messenger.SendMessage("ME_OBJECT_UI_DEACTIVATE_MODE");
        Collapse();
    }

    void Collapse()
    {
        Animator.SetBool("Expand", false);
        BreakConnection.gameObject.SetActive(false);
    }

    public void DelayedDisable()
    {
        // Deactivates the whole menu object and also ends the object UI mode.
        this.gameObject.SetActive(false);
        Messenger.SendMessage("ME_OBJECT_UI_DEACTIVATE_MODE");
    }
}
