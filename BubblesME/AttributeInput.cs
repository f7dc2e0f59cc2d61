/*
 * Binds one keyed attribute field, either a text input or a dropdown, to the messenger. In Awake
 * it listens for label, option-list and (for non-properties fields) value messages filtered by
 * Key, so senders can address a single field by its key. Incoming values are shown in the field,
 * and user edits go out through the UpdateAttributeValue overloads, which pick the outgoing
 * message from PropertiesField or AttributeType. OnReset looks up the default id in EstimateData
 * and selects it in the dropdown.
 */
using FendaTo.Framework;
using Estimates;
using DraraVel.Eventing;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AttributeInput : MyMonoBehaviour
{
    [SerializeField] string Key;
    [SerializeField]TextMeshProUGUI KeyName;

    [SerializeField] TMP_InputField TextValue;
    [SerializeField] TMP_Dropdown Dropdown;
    [SerializeField] bool ExceptNullValue;
    [SerializeField] bool PropertiesField;
    [SerializeField] bool SkipSetAttribute = false;
    [SerializeField] eAttribureType AttributeType;
    [SerializeField] bool SkipFirstUpdate = false;

    public string MyKey { get { return Key; } }
    private void Awake()
    {
        // Every listener is registered with Key as the filter, so only messages sent for this key
        // reach this field.
        Messenger.AddMessageListener(InitKeyName, "InitKeyName", Key);
        Messenger.AddMessageListener(InitDropdown, "InitDropdown", Key);
        // Properties fields get no value listener; their text goes out as a node rename instead
        // (see UpdateAttributeValue).
        if (!PropertiesField)
        {
            Messenger.AddMessageListener(SetOpeningAttributeValue, "SetOpeningAttributeValue", Key);
        }
    }

    void InitKeyName(string filter, object[] p)
    {
        if (KeyName != null)
        {
            KeyName.text = Messenger.ParseParam<string>(p, 0);
        }
    }

    void InitDropdown(string filter, object[] p)
    {
        // The list is sorted in place, so the sender's own list is reordered too, even when no
        // dropdown is assigned.
        List<OptionDropdownData> options = Messenger.ParseParam<List<OptionDropdownData>>(p, 0);
        SortOptions(options);
        if (Dropdown != null)
        {
            Dropdown.ClearOptions();
            Dropdown.options.AddRange(options);
            // Index 0 is the option with the lowest order after sorting.
            Dropdown.value = 0;
            Dropdown.RefreshShownValue();
        }
    }

    private void SortOptions(List<OptionDropdownData> options)
    {
        options.Sort((OptionDropdownData a, OptionDropdownData b) =>
        {
            // Sorts ascending by OptionData.order; List.Sort is unstable, so options with equal
            // order may change places.
            return a.OptionData.order.CompareTo(b.OptionData.order);
        });
    }

    void SetOpeningAttributeValue(string filter, object[] p)
    {
        if (SkipSetAttribute) { return; }
        if (string.IsNullOrEmpty(Key)) { return; }
        string value = Messenger.ParseParam<string>(p, 0);
        if (TextValue != null)
        {
            // Clearing first means an empty or null value leaves the text blank unless
            // ExceptNullValue lets it through below.
            TextValue.text = "";
        }
        // ExceptNullValue lets an empty or null value through, so it is written as is to the text
        // or matched against the option ids.
        if (!string.IsNullOrEmpty(value) || ExceptNullValue)
        {
            if (TextValue != null)
            {
                TextValue.text = value;
            }
            else if (Dropdown != null)
            {
                int index = 0;

                if (Dropdown.options != null)
                {
                    // The loop does not break, so the last option with a matching id wins: with
                    // ids [a, b, a] and value a the index is 2. With no match the first option is
                    // selected.
                    for (int i = 0; i < Dropdown.options.Count; i++)
                    {
                        if (((OptionDropdownData)Dropdown.options[i]).OptionData.id == value)
                        {
                            index = i;
                        }
                    }
                }
                Dropdown.value = index;
            }
        }
    }

    public void UpdateAttributeValue(TMP_InputField input)
    {
        if (PropertiesField)
        {
            // For a properties field the text is sent as the node's new name rather than as an
            // opening attribute.
            Messenger.SendMessage("PropertiesSetNodeName", "", "", Key, input.text);
        }
        else
        {
            Messenger.SendMessage("OpeningSetAttribute", "", "", Key, input.text);
        }
    }

    public void UpdateAttributeValue(TMP_Dropdown dropdown)
    {
        // SkipFirstUpdate swallows exactly one change event and then clears itself, so the next
        // change is sent.
        if (SkipFirstUpdate) { SkipFirstUpdate = false; return; }
        // Reads the serialized Dropdown field, not the argument, and casts the option to
        // OptionDropdownData; an option of another type makes the cast throw.
        OptionDropdownData option = (OptionDropdownData)Dropdown.options[Dropdown.value];
        string value = option.OptionData.id;
        // Other and Active send the same message, Tabs sends only the tab id without the key, and
        // an AttributeType not listed here sends nothing.
        switch(AttributeType)
        {
            case eAttribureType.Other:
                Messenger.SendMessage("OpeningSetAttribute", "", "", Key, value);
                break;
            case eAttribureType.Tabs:
                Messenger.SendMessage("OnClickTab", "", "", option.OptionData.tabId);
                break;
            case eAttribureType.Mechanism:
                Messenger.SendMessage("OpeningSetMechanism", "", "", Key, value);
                break;
            case eAttribureType.Configuration:
                Messenger.SendMessage("OpeningSetConfiguration", "", "", Key, value);
                break;
            case eAttribureType.Handing:
                Messenger.SendMessage("OpeningSetHanding", "", "", Key, value);
                break;
            case eAttribureType.Active:
                Messenger.SendMessage("OpeningSetAttribute", "", "", Key, value);
                break;
            case eAttribureType.Keyed:
                Messenger.SendMessage("OpeningSetKeyed", "", "", Key, value, SkipFirstUpdate);    
                break;
        }
    }

    public void OnTextInputSelected()
    {
        // These two flags stay set while the user types and are put back by OnTextInputDeselected,
        // so the two handlers must be wired as a pair.
        PopupManager.AllowInputOverUI = false;
        PopupManager.NoDelete = true;
    }
    public void OnTextInputDeselected()
    {
        PopupManager.AllowInputOverUI = true;
        PopupManager.NoDelete = false;
    }

    public void OnEnterDropdown()
    {
        // Nothing in this class sets NoMouseZoom back to false.
        PopupManager.NoMouseZoom = true;
        Debug.Log($"On Enter Dropdown - NoMouseZoom {PopupManager.NoMouseZoom}");
    
    }

    public string OnReset()
    {
        // The default id is returned whether or not a dropdown is assigned.
        string value = EstimateData.GetOpeningAttributeDefaultId(Key);
        int index = 0;
        if (Dropdown != null)
        {
            // As in SetOpeningAttributeValue, the last matching option wins and no match selects
            // index 0.
            for (int i = 0; i < Dropdown.options.Count; i++)
            {
                if (((OptionDropdownData)Dropdown.options[i]).OptionData.id == value)
                {
                    index = i;
                }
            }
            Dropdown.value = index;
            Dropdown.RefreshShownValue();
        }
        return value;
    }
}
