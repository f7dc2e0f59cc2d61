using System;
using System.Collections.Generic;
using Bubbles;
using Doozy.Runtime.UIManager;
using Doozy.Runtime.UIManager.Components;
using DraraVel;
using DraraVel.Eventing;
using Doozy.Runtime.UIManager.Containers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Doozy.Runtime.UIManager.Animators;

/// <summary>
/// Popup controller component built on top of Doozy.
/// Applies to a UIView in charge of the presentation logic for
/// the UIPRefabs which appear in our game.  
/// 
/// This core component can be attached to IOS, Android, and Desktop versioning
/// for each version of Popup counterparts, which is why we have other
/// access to the GameObject -- to simply swap the objects in and out.
/// </summary>
[RequireComponent(typeof(UIView))]
[RequireComponent(typeof(UIContainerUIAnimator))]
public class UIPopup : MyMonoBehaviour
{
    /// <summary>
    /// The twin layout for the other orientation, set by PopupBase.
    /// </summary>
    public GameObject Other = null;

    public T GetOtherObject<T>()
    {
        T suspect = default(T);

        if (Other != null)
        {
            suspect = Other.GetComponent<T>();
        }

        return suspect;
    }

    /// <summary>
    /// The standard readily available popup parent controller
    /// </summary>
    public PopupBase PopupBase { get; set; }

    /// <summary>
    /// Indicates if our UIView should disappear when the animations are complete
    /// Destroying the unused components.
    /// </summary>
    public bool DestroyOnHide = true;

    /// <summary>
    /// The list is filled only when empty and only with two or more fields, since tabbing needs
    /// somewhere to go; child order decides tab order.
    /// </summary>
    void Start()
    {
        //add to tab navigation list
        if(NavigationList.Count == 0)
        {
            TMP_InputField[] inputFieldList = GetComponentsInChildren<TMP_InputField>();

            if (inputFieldList != null && inputFieldList.Length > 1)            
            {
                foreach (TMP_InputField pair in inputFieldList)
                {
                    // Stops the whole text being selected when a field gets focus through tabbing.
                    pair.onFocusSelectAll = false;
                    NavigationList.Add(pair);
                }
            }
        }
    }


    void Update()
    {
        // Skips the key checks on frames with no key held.
        if (Input.anyKey)   //avoid spend too much time to listen input when no key down
        {
            //tab with navigation
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                //check shift key for determining navigation direction (ascending / decrement)
                bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

                for (int i = 0; i < NavigationList.Count; i++)
                {
                    TMP_InputField input = NavigationList[i];
                    if (input.isFocused)
                    {
                        //Fixed tabbing issue to get out of a multilined section, Tab character will be removed and it will go to the next field
                        if (input.lineType == TMP_InputField.LineType.MultiLineNewline)
                        {
                            // A multi-line field takes the Tab as text, so it is removed before
                            // leaving the field.
                            input.text = input.text.Replace("\t", "");
                        }

                        SelectNextInput(NavigationList.Count, i, shift ? -1 : 1);
                        break;
                    }
                }
            }
            else if(Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.L))
            {
                // Left Shift with L asks to toggle the version number display.
                ODD_EventManager.SendMessage("ToggleShowVersionNumber::", true);
            }
        }
    }

    /// <summary>
    /// List of UIInputField in your popup provided during the Start() method of this UIPopopup object
    /// </summary>
    public List<TMP_InputField> NavigationList = new List<TMP_InputField>();


    /// <summary>
    /// Handles input tabbing by input index
    /// </summary>
    /// <param name="inputCount">number of input fields in the navigation list</param>
    /// <param name="currentInputIndex">index of the currently focused input field</param>
    /// <param name="increment">positive or negative value (eg: -1 or 1) - which direction should navigate to next or previous </param>
    public void SelectNextInput(int inputCount, int currentInputIndex, int increment = 1)
    {
        //loop through the input fields
        for (int i = currentInputIndex + increment; i <= inputCount; i += increment)
        {
            //make sure we wrap around, eg [4] means 0 when there are 4 fields
            if (i >= inputCount)    
            {
                i = 0;
            }
            else if(i < 0)
            {
                i = inputCount - 1;
            }

            //if the input field's game object is active and enabled
            if (NavigationList[i].isActiveAndEnabled)
            {
                //focus on that next input field
                NavigationList[i].Select();

                //Fixed tabbing issue to get out of a multilined section, Tab character will be removed and it will go to the next field
                if (NavigationList[i].lineType == TMP_InputField.LineType.MultiLineNewline)
                {
                    NavigationList[i].text = NavigationList[i].text.Replace("\t", "");
                }
                break;
            }
        }
    }

    public void CloseMe()
    {
        // Throws if PopupBase was never assigned.
        ODD_EventManager.SendMessage("HidePopup", new object[] { PopupBase.PopupName });
    }

    /// <summary>
    /// Utility class to sort input fields from top left corner to bottom right corner
    /// </summary>
    public class UIInputField : IComparable<UIPopup.UIInputField>
    {
        //Unity Object to get its position
        public RectTransform TransformPosition { get; set; }

        //game object with TMP_InputField component 
        public TMP_InputField InputField { get; set; }

        public UIInputField(TMP_InputField f)
        {
            InputField = f;
            TransformPosition = InputField.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Return 1 when this UIObject should go below the other UIObject in the array
        /// Return 0 when this UIObject should go next to the other UIObject in the array
        /// Return -1 when this UIObject should go above the other UIObject in the array
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(UIInputField other)
        {
            //no condition assume same
            int returnResult = 0;

            if (other != null)
            {
                //subtraction of vector 3.. Just piont from us to them
                Vector3 result = other.TransformPosition.position - TransformPosition.position;

                //the other object (higher Y value) is above us - return -1
                if (result.y > 0)
                {
                    returnResult = -1;
                }
                //the other object (lower Y value) is below us - return 1
                else if (result.y < 0)
                {
                    returnResult = 1;
                }
                //if y values are the same, then compare the x values for which object goes first left to right
                else
                {
                    //the result of the vector's X value is positive (to our right)
                    if (result.x > 0)
                    {
                        returnResult = -1;
                    }
                    //the result of the vector's X value is negative (to our left)
                    else if (result.x < 0)
                    {
                        returnResult = 1;
                    }
                }
            }

            return returnResult;
        }
    }
}
