/*
 * Positions and animates one sub-toolbar. Activate reads "category,x,y" and, for its own category,
 * moves there and sets Active when y is 0, or ActiveSub otherwise. It records which of the two it
 * set in SubMenu. Deactivate, for its own category or eME_UICategory.End, clears the same flag.
 */
using System;
using System.Globalization;
using DraraVel;
using UnityEngine;


public class ToolbarSub : MyMonoBehaviour
{
    public RectTransform RectTransform;

    public eME_UICategory Category;
    public Animator Animator;
    bool SubMenu;

    public override void Awake()
    {
        base.Awake();
    }

    public void Activate()
    {
        string[] split = CallbackObject.PassThruData.Split(',');
        eME_UICategory category = (eME_UICategory)Enum.Parse(typeof(eME_UICategory), split[0]);
        // Parsed with the invariant culture to match the '.' decimal point written by
        // ButtonSub.OnClick.
        float xPosition = float.Parse(split[1], CultureInfo.InvariantCulture);
        float yPosition = float.Parse(split[2], CultureInfo.InvariantCulture);
        if(category == Category)
        {
            RectTransform.position = new Vector3(xPosition, yPosition);
            SubMenu = false;
            if(yPosition == 0){
                Animator.SetBool("Active", true);
            }
            else
            {
                Animator.SetBool("ActiveSub", true);
                SubMenu = true;
            }
        }
    }

    public void Deactivate()
    {
        eME_UICategory category = (eME_UICategory)Enum.Parse(typeof(eME_UICategory), CallbackObject.PassThruData);
        if(category == Category || category == eME_UICategory.End)
        {
            if (SubMenu)
            {
                Animator.SetBool("ActiveSub", false);
            }
            else
            {
                Animator.SetBool("Active", false);
            }
        }
    }
}
