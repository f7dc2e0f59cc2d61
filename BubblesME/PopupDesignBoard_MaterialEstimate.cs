/*
 * Opens and closes the material estimate section through the animator's Expand flag.
 */
using UnityEngine;

public class PopupDesignBoard_MaterialEstimate : MonoBehaviour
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
