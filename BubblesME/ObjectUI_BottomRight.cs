/*
 * Controls the bottom-right object options panel, reachable through the static Instance set in
 * Awake. Expand opens either the full options set or only the delete set, depending on the
 * scalable flag. Delete and Collapse close whichever set was opened. Move and Scale swap which of
 * their buttons is interactable and send selection messages through BasicContext.
 */
using Doozy.Runtime.UIManager.Containers;
using DraraVel;
using DraraVel.Context;
using UnityEngine;
using UnityEngine.UI;


public class ObjectUI_BottomRight : MonoBehaviour
{
    public static ObjectUI_BottomRight Instance;

    public Animator Animator;
    public UnityEngine.UI.Button ButtonMove;
    public UnityEngine.UI.Button ButtonScale;

    bool Scalable, Create;
    public bool Clicked;

    private void Awake()
    {
        Instance = this;
    }

    public void Expand(bool type, bool create)
    {
        Scalable = type;
        Create = create;

        if (Scalable)
        {
            Animator.SetBool("Expand_Options", true);
            ButtonMove.interactable = false;
            ButtonScale.interactable = true;
        }
        else
        {
            Animator.SetBool("Expand_Delete", true);
        }
    }

    public void OnClickButton(int option, bool on)
    {
        Clicked = true;

        // option is cast to eME_ObjectUI_Options; Rotate, Edit and any unlisted value only set
        // Clicked.
        switch ((eME_ObjectUI_Options)option)
        {
            case eME_ObjectUI_Options.Delete:
                if (Scalable)
                {
                    Animator.SetBool("Expand_Options", false);
                }
                else
                {
                    Animator.SetBool("Expand_Delete", false);
                }
                break;
            case eME_ObjectUI_Options.Move:
                ButtonMove.interactable = false;
                ButtonScale.interactable = true;

                BasicContext.SendMessage("ME_SELECTED_OBJECT");
                BasicContext.SendMessage("ME_SELECTED_OBJECT_ROTATE");
                break;
            case eME_ObjectUI_Options.Rotate:
            case eME_ObjectUI_Options.Edit:
                break;
            case eME_ObjectUI_Options.Scale:
                ButtonMove.interactable = true;
                ButtonScale.interactable = false;
                // on is passed as the message's parameter.
                BasicContext.SendMessage("ME_SELECTED_OBJECT_SCALE", "", "", on);
                break;
        }
    }

    public void Collapse()
    {
        // The first Collapse after an Expand with create set is swallowed: it only clears Create
        // and leaves the panel open, so a later Collapse is needed to close it.
        if (Create)
        {
            Create = false;
            return;
        }

        if (Scalable)
        {
            Animator.SetBool("Expand_Options", false);
        }
        else
        {
            Animator.SetBool("Expand_Delete", false);
        }
    }
}
