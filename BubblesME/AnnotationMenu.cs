/*
 * Slides an annotation button frame in and out and rotates its buttons, driven by named messages
 * that Start registers on aja. Showing first sends "CloseTools"; hiding moves the frame down by
 * its own height.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public class AnnotationMenu : MyMonoBehaviour
{
    [SerializeField] private RectTransform MyRect;

    //The edges of the menu
    [SerializeField] private RectTransform ButtonFrame;

    //Properties that animate the menu
    [SerializeField] private float ShowYPosition;
    [SerializeField] private float StepTime;
    [SerializeField] private float NoTasksPosition;
    [SerializeField] private Transform ButtonParent;
    
    [SerializeField] private Toggle TextAnnomation;

    private float HideYPosition;

    // Start is called before the first frame update
    private void Start()
    {
        // The frame's height becomes the hide offset, so hiding a 120-unit-tall frame tweens its
        // local Y to -120, fully below its anchor.
        HideYPosition = ButtonFrame.sizeDelta.y; //Hide the Menu

        aja.AddMessageListener(OnShow, "AnnotationsMenuShow");
        aja.AddMessageListener(OnHide, "AnnotationsMenuHide");
        aja.AddMessageListener(ForceToggleAnnotation, "ForceToggleAnnotation");
        aja.AddMessageListener(SetToolbarOrientation, "SetToolbarOrientation");
    }
    
    void OnShow(String filter, object[] p)
    {
        aja.SendMessage("CloseTools");
        // DOTween moves local Y over StepTime seconds; the true flag snaps the tween to
        // whole-number positions.
        ButtonFrame.DOLocalMoveY(ShowYPosition, StepTime, true);
    }
    
    void OnHide(String filter, object[] p)
    {
        ButtonFrame.DOLocalMoveY(-HideYPosition, StepTime, true);
    }
    
    void ForceToggleAnnotation(String filter, object[] p)
    {
        TextAnnomation.isOn = true;
    }
    
    void SetToolbarOrientation(String filter, object[] p)
    {
        // The first parameter is the angle in degrees; only direct children of ButtonParent
        // receive it as their Z rotation, with X and Y kept.
        var ang = aja.ParseParam<float>(p,0);
        
        for (var i = 0; i < ButtonParent.childCount; i++)
        {
            FlipButton(ButtonParent.GetChild(i), ang);
        }
    }
    
    void FlipButton(Transform t, float z)
    {
        t.localEulerAngles = new Vector3(t.localEulerAngles.x,t.localEulerAngles.y,z);
    }
}
