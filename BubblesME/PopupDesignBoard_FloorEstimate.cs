/*
 * Opens and closes the floor estimate section through the animator's Expand flag.
 */
using UnityEngine;

public class PopupDesignBoard_FloorEstimate : MonoBehaviour
{
    public Animator Animator;

    public void Expand()
    {
        Animator.SetBool("Expand", true);
    }

    public void Collapse()
    {
        Animator.SetBool("Expand", false);
    }
}
