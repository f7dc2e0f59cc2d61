/*
 * Lets the user pick their roles from a toggle list built from the UserRole enum, and saves each
 * change back to the user record. Awake deserializes the stored attributes JSON. It creates a
 * checked or unchecked toggle for each enum name except Other, then adds a final Other toggle with
 * a free-text field. Every toggle or text change calls UpdateUserRole. That method edits the
 * shared Attributes object, writes it back as JSON, saves the record, sends PatchUser and
 * refreshes the Finish button state.
 */
using Newtonsoft.Json;
using DraraVel.L10N;
using RestIntegration;
using RestService;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AboutMe : MyMonoBehaviour
{
    [SerializeField] private GameObject MultiToggleItemPrefab;
    [SerializeField] private GameObject MultiToggleItemParent;
    private List<MultiToggleItem> UserRolesToggleList;
    /// <summary>
    /// Deserialized user attributes; null until a stored JSON string exists or the first toggle is
    /// checked.
    /// </summary>
    private UserAttributes Attributes;
    
    private void Awake()
    {
        UserRolesToggleList = new();

        string[] menuItems = Enum.GetNames(typeof(UserRole));
        var list = new List<string>();
        Attributes = null;
        // An empty or missing attributes string leaves Attributes null, so every role starts
        // unchecked.
        if (!string.IsNullOrEmpty(RestIntegration.UserData.User.attributesString))
        {
            Attributes = JsonConvert.DeserializeObject<UserAttributes>(RestIntegration.UserData.User.attributesString);
        }
        if (Attributes != null && Attributes.roles != null)
        {
            list = new(Attributes.roles);
        }
        for (int i = 0; i < menuItems.Length; i++)
        {
            // The loop index is compared with the numeric value of Other, so that name is skipped
            // here and given its own item with an input field after the loop.
            if (i == (int)UserRole.Other)
                continue;

            GameObject childCloneInstance = Instantiate(MultiToggleItemPrefab, MultiToggleItemParent.transform);

            if (childCloneInstance.TryGetComponent(out MultiToggleItem multiToggleItemScript))
            {
                // Underscores in enum names become spaces for display, e.g. A_B shows as "A B";
                // UpdateUserRole turns the spaces back into underscores to parse the name.
                string displayName = menuItems[i].Replace('_', ' ');
                // A role starts checked when the stored list holds its raw enum name, underscores
                // included.
                bool defaultState = list != null && list.Contains(menuItems[i]);
                multiToggleItemScript.Init(displayName
                                               , UpdateUserRole
                                               , defaultToggleStatus: defaultState);
                UserRolesToggleList.Add(multiToggleItemScript);
            }
        }
        {
            GameObject childCloneInstance = Instantiate(MultiToggleItemPrefab, MultiToggleItemParent.transform);

            if (!childCloneInstance.TryGetComponent(out MultiToggleItem multiToggleItemScript))
                return;

            string existingInputFieldText = "";
            bool defaultState = false;
            // Other starts checked and pre-filled only when a non-empty otherRole was stored.
            if (!string.IsNullOrEmpty(Attributes?.otherRole))
            {
                existingInputFieldText = Attributes.otherRole;
                defaultState = true;
            }
            string inputFieldText = "Other...";
            multiToggleItemScript.Init(UserRole.Other.ToString()
                                           , existingInputFieldText
                                           , inputFieldText
                                           , UpdateUserRole
                                           , defaultToggleStatus: defaultState);
        }
    }

    void Start()
    {
        if (Attributes?.roles != null)
            aja.SendMessage("ActivateFinishButton", "", Attributes.roles.Count > 0 || !string.IsNullOrEmpty(Attributes.otherRole));
    }

    public void UpdateUserRole(MultiToggleItem toggleItem)
    {
        // A change made while Return is pressed this frame is ignored and nothing is saved.
        if (Input.anyKey && Input.GetKeyDown(KeyCode.Return))
            return;

        string role = toggleItem.ItemName.Replace(' ', '_');
        // Items created in Awake carry enum names, so Parse succeeds; a name outside UserRole
        // would throw.
        UserRole parsedRole = (UserRole)Enum.Parse(typeof(UserRole), role);
        if (toggleItem.IsSelected)
        {
            if(Attributes == null)
                Attributes = new UserAttributes();
            Attributes.roles ??= new List<string>();
            if (parsedRole == UserRole.Other)
            {
                // The Other item also calls this on every text change, so otherRole follows the
                // typed text while it is checked.
                var (itemInputField_Text, itemInputField_TextPrev) = toggleItem.GetInputFieldText();
                Attributes.otherRole = itemInputField_Text;
            }
            else
            {
                if (!Attributes.roles.Contains(role))
                    Attributes.roles.Add(role);
            }
        }
        else
        {
            // Unchecking with no stored attributes or roles list returns without saving anything.
            if (Attributes == null || Attributes.roles == null)
                return;
            if (parsedRole == UserRole.Other)
            {
                string itemInputField_Text = toggleItem.GetInputFieldText().Item1;
                Attributes.otherRole = "";
            }
            else
            {
                if (Attributes.roles.Contains(role))
                    Attributes.roles.Remove(role);
            }
        }
        // Both branches leave Attributes and its roles list non-null here, so the serialization
        // and the Count check below never see null.
        RestIntegration.UserData.User.attributesString = JsonConvert.SerializeObject(Attributes);
        RestIntegration.UserData.SetUserRecord();

        aja.SendMessage("PatchUser", "", "", RestIntegration.UserData.User, "PatchUserResult");

        aja.SendMessage("ActivateFinishButton", "", Attributes.roles.Count > 0 || !string.IsNullOrEmpty(Attributes.otherRole));
    }
}
