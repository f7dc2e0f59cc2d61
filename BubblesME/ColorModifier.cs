/*
 * Lets color buttons be edited through a shared HSV picker and keeps them in sync with color
 * messages. Opening the picker records the button index, copies that button's color into the
 * picker and announces this instance's id via "ColorModifierIDHook". When "ColorPickerClosed"
 * arrives for that id, the picked color is sent as ColorChangeMessage for the annotation's node.
 * The listener from Awake then paints the recorded button.
 */
using System;
using System.Linq;
using HSVPicker;
using UnityEngine;
using UnityEngine.UI;

public class ColorModifier : MyMonoBehaviour
{
    private int ColorHolderIndex = 0;
    
    public string Title;
    public ColorPicker Picker;
    public Button[] ColorHolders;
    public Annotations.PopupAnnotations Annotation;
    public string ColorChangeMessage;
    
    private String UniqueID;

    /// <summary>
    /// ColorUtility yields RRGGBBAA hex without a hash, so opaque orange becomes "#FF8000FF".
    /// </summary>
    public static String ToHtmlStringRGBA(Color color){
        return $"#{ColorUtility.ToHtmlStringRGBA(color)}";
    }

//Used to modify the color
    private void Awake()
    {
        if (!string.IsNullOrEmpty(ColorChangeMessage))
        {
            aja.AddMessageListener((OnSetAnnotationColor),
                ColorChangeMessage, Annotation.NodeId);
        }
    }



    private void Start()
    {
        // UniqueID stays null when Instance() returns null.
        UniqueID = DraraVel.Network.NetIDGen.Instance()?.nextId().ToString();

        //Turn off the picker at game start.
        Picker.gameObject.SetActive(false);

        if (Annotation != null)
        {
            aja.AddMessageListener(OnColorPickerClosed, "ColorPickerClosed", UniqueID);
        }
    }

    private void OnSetAnnotationColor(string eventFilter, object[] p)
    {
        var colorStr = aja.ParseParam<string>(p, 0);

        // A bare "FF0000" gets its hash here so it parses; unparseable strings leave the button
        // unchanged.
        if (!colorStr.Contains('#'))
        {
            colorStr = "#" + colorStr;
        }

        if (ColorUtility.TryParseHtmlString(colorStr, out var nameColor))
        {
            //Update the button color.
            var cblock = ColorHolders[ColorHolderIndex].colors;
            cblock.normalColor = nameColor;
            cblock.highlightedColor = nameColor;
            cblock.selectedColor = nameColor;
            cblock.pressedColor = nameColor;
            // ColorBlock is a struct, so the edited copy must be assigned back or nothing changes.
            ColorHolders[ColorHolderIndex].colors = cblock;
        }
    }

    private void OnColorPickerClosed(string eventFilter, object[] p)
    {
        //Send out a message.
        if (!string.IsNullOrEmpty(ColorChangeMessage))
        {
           
            aja.SendMessageImmediate(ColorChangeMessage, Annotation.NodeId,        ToHtmlStringRGBA(Picker.CurrentColor));

        }

        Picker.gameObject.SetActive(false);
    }

    public void OnOpenColorPicker(int colorIndex = 0)
    {
        aja.SendMessageImmediate("ColorModifierIDHook", UniqueID);
        
        //Get the current color from the button color
        var cblock = ColorHolders[colorIndex].colors;
        // The index is kept so the later color message repaints this button rather than index 0.
        ColorHolderIndex = colorIndex;
        //Update the values of the color picker
        Picker.CurrentColor = cblock.normalColor;
        Picker.Title = Title;
        //Turn on the picker   
        Picker.gameObject.SetActive(true);
    }
}
