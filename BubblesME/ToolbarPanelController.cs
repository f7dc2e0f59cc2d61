/*
 * Opens and closes a toolbar through the Animator's IsToolbarOpen flag. Start must run before the
 * other methods, and it keeps the animator state when the object is disabled.
 */
using UnityEngine;

public class ToolbarPanelController : MonoBehaviour
{
    Animator Animator;

    void Start()
    {
        Animator = GetComponent<Animator>();
        Animator.keepAnimatorStateOnDisable = true;
    }

    public void OpenToolbarWindow()
    {
        Animator.SetBool("IsToolbarOpen", true);
    }

    public void CloseToolbarWindow()
    {
        Animator.SetBool("IsToolbarOpen", false);
    }

    public bool GetIsOpen()
    {
        return Animator.GetBool("IsToolbarOpen");
    }
}
