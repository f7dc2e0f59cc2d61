/*
 * Mirrors a UIToggle: on shows the breadcrumb object and clears the animator's Minimize flag, off
 * hides it and sets Minimize.
 */
using Doozy.Runtime.UIManager.Components;
using DraraVel;
using UnityEngine;


public class LeftToolbar_Toggle : MonoBehaviour
{
    public Animator Animator;
    public GameObject BreadcrumActive;

    public void OnValueChange(UIToggle toggle)
    {
        BreadcrumActive.SetActive(toggle.isOn);
        Animator.SetBool("Minimize", !toggle.isOn);
    }
}
