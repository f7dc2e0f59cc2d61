/*
 * Drives the opening property tabs for the selected door. Start caches the door and registers
 * handlers. InitTabs then loads the attribute catalogue from EstimateData, sends each attribute's
 * name and dropdown options to the inputs, pushes current or default values, and opens the default
 * tab found during that pass. Later enables push the values again for the current Properties node,
 * and attribute messages are written back to the door, with keyed-door settings derived as in
 * OpeningMechanism. Closing syncs the door and clears PopupManager.NoDelete, while the tab enter
 * and exit handlers toggle PopupManager.NoMouseZoom.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FendaTo.Framework;
using System;
using DraraVel.Eventing;
using TMPro;
using DraraVel;
using System.Linq;
using Estimates;
using FendaTo;
using Taxonomy;

using static Taxonomy.TaxonomyHelper;

namespace Properties
{
    public class Openings : MyMonoBehaviour

    {
        [SerializeField]
        Properties Properties;

        [SerializeField]
        TabbedUI[] TabUIs;

        [SerializeField]
        Handing Handing;

        /// <summary>
        /// Set while parsing the attribute whose key is Door_OpeningTabId; InitTabs opens this tab
        /// once parsing ends.
        /// </summary>
        private string DefaultTabId = "";

        BaseDoorController Node;

        /// <summary>
        /// Attribute catalogue keyed by attribute id; it stays null until InitTabs runs from Start.
        /// </summary>
        Dictionary<string, CategoryData> AttributesData;

        public bool Once = false;

        /// <summary>
        /// Records whether the pointer entered over a dropdown, so that OnExitTab can leave zoom
        /// disabled.
        /// </summary>
        private bool OverDropdown = false;
        private void Start()
        {
            Node = (BaseDoorController)Properties.Node;
            // OnClickTab is registered before the messages below are sent. The opening tab is
            // shown first, then replaced by the default tab after InitTabs has parsed the
            // attributes.
            aja.AddMessageListener(OpeningSetAttribute, "OpeningSetAttribute");
            aja.AddMessageListener(OnFloorSelected, "OnFloorSelected");
            aja.AddMessageListener(OnClose, "OpeningOnClose");
            aja.AddMessageListener(OnClickTab, "OnClickTab");
            aja.SendMessage("OnClickTab", "", "", TaxonomyHelper.Door_OpeningTabId);
            InitTabs();
        }

        private void OnEnable()
        {
            // Unity calls OnEnable before Start, so the first enable skips this block. Later
            // enables reread Properties.Node and push every value again.
            if (AttributesData != null)
            {
                Node = (BaseDoorController)Properties.Node;
                ParseAttributesValues();
            }
        }

        private void OnFloorSelected(string filter = "", object[] p = null)
        {
            Once = false;
        }

        void InitTabs()
        {
            AttributesData = EstimateData.GetOpeningAttributes();
            ParseAttributes();
            aja.SendMessage("OnClickTab", "", "", DefaultTabId);
        }

        void ParseAttributes()
        {
            foreach (var item in AttributesData)
            {
                var key = item.Key;
                // Each key gets its label first; dropdown keys also get their option list, but
                // only when it is not empty.
                aja.SendMessage("InitKeyName", key, "", item.Value.name);
                if (item.Value.type == "Dropdown")
                {
                    var options = EstimateData.GetOpeningAttributeDropdownOptions(key);
                    if (options != null && options.Count > 0)
                    {
                        aja.SendMessage("InitDropdown", key, "", options);
                    }
                }
                ParseAttributesValues(key, item.Value);
            }
            // Handing is marked ready and told to reselect the door after every attribute has been
            // pushed.
            Handing.IsReady = true;
            Handing.OpeningSetDoor();
        }

        void ParseAttributesValues()
        {
            Debug.Log($"<color=white>Opening - Parse Attribute Values</color>");
            // Unlike ParseAttributes, this refreshes Handing before the values are pushed.
            Handing.IsReady = true;
            Handing.OpeningSetDoor();

            foreach (var item in AttributesData)
            {
                var key = item.Key;
                ParseAttributesValues(key, item.Value);
            }
        }


        /// <summary>
        /// Sends one attribute's value. With a defaultId, TextInput looks its default up through
        /// GetOpeningAttributeDefaultValue, Dropdown uses the id itself, and any other type sends
        /// nothing; for example, a type of Toggle with a defaultId sends no value. Without a
        /// defaultId, the node's stored value is sent with an empty fallback.
        /// </summary>
        void ParseAttributesValues(string key, CategoryData data)
        {
            bool useDefault = false;
            string defaultValue = "";

            if (!string.IsNullOrEmpty(data.defaultId))
            {
                useDefault = true;
                switch (data.type)
                {
                    case "TextInput":
                        defaultValue = EstimateData.GetOpeningAttributeDefaultValue(data.defaultId);
                        break;

                    case "Dropdown":
                        defaultValue = data.defaultId;
                        break;

                    default:
                        useDefault = false;
                        break;
                }
            }
            else if (Node != null)
            {
                string value = Node.GetObjectProperty<string>(key, defaultValue, false);
                aja.SendMessage("SetOpeningAttributeValue", key, "", value);
            }
            if (Node != null && useDefault)
            {
                string value = Node.GetObjectProperty<string>(key, defaultValue, false);
                aja.SendMessage("SetOpeningAttributeValue", key, "", value);
            }

            // The default tab comes from this attribute's defaultId, not from the node's stored
            // value.
            if (key == TaxonomyHelper.Door_OpeningTabId)
            {
                DefaultTabId = EstimateData.GetOpeningDefaultTabId(data.defaultId);
            }
        }

        /// <summary>
        /// Shows only the TabUIs whose Key equals the id, so an unmatched id hides them all.
        /// </summary>
        public void OnClickTab(string filter, object[] p)
        {
            string id = aja.ParseParam<string>(p, 0);
            foreach (var tabUI in TabUIs)
            {
                tabUI.gameObject.SetActive(tabUI.Key == id);
            }
        }

        void OpeningSetAttribute(string filter, object[] p)
        {
            string mechanismId = aja.ParseParam<string>(p, 0);
            string attributeValue = aja.ParseParam<string>(p, 1);
            // Every id is stored first; only the keyed handing ids also update KeyedDoor below.
            Node.SetObjectProperty<string>(mechanismId, attributeValue);

            if (mechanismId == Door_HandingSingleKeyedId)
            {
                string configurationType = Node.GetObjectProperty<string>(Door_ConfigurationId_HingedMechanisms, Door_ConfigurationAttributeIds[0], false);
                if (Node.Opening == BaseDoorController.DoorOpening.Single)
                {
                    Node.KeyedDoor = MapDoorHandingKeyedIdToDoorHandingKeyed(configurationType, attributeValue, "", "");
                }
            }
            // Double-door keyed ids are combined with the other leaf's stored value, the same way
            // OpeningMechanism.OpeningSetKeyed does it.
            if (mechanismId == Door_HandingDoubledKeyedLeftId || mechanismId == Door_HandingDoubledKeyedRightId)
            {
                string configurationType = Node.GetObjectProperty<string>(Door_ConfigurationId_HingedMechanisms, Door_ConfigurationAttributeIds[0], false);
                if (Node.Opening != BaseDoorController.DoorOpening.Single)
                {
                    if (mechanismId == Door_HandingDoubledKeyedLeftId)
                    {
                        //old value
                        string rightValue = Node.GetObjectProperty<string>(Door_HandingDoubledKeyedRightId, Door_HandingKeyedAttributeIds[0], false);
                        Node.KeyedDoor = MapDoorHandingKeyedIdToDoorHandingKeyed(configurationType, "", attributeValue, rightValue);
                    }
                    else if (mechanismId == Door_HandingDoubledKeyedRightId)
                    {
                        //old value
                        string leftValue = Node.GetObjectProperty<string>(Door_HandingDoubledKeyedLeftId, Door_HandingKeyedAttributeIds[0], false);
                        Node.KeyedDoor = MapDoorHandingKeyedIdToDoorHandingKeyed(configurationType, "", leftValue, attributeValue);
                    }
                }
            }
        }

        void OnClose(string filter, object[] p)
        {
            OnClose();
        }

        /// <summary>
        /// Pushes the door's sync data when a door is cached, and clears PopupManager.NoDelete in
        /// every case.
        /// </summary>
        public void OnClose()
        {
            if (Node != null)
            {
                Node.UpdateSyncData();
            }
            PopupManager.NoDelete = false;
        }

        /// <summary>
        /// Entering a tab disables mouse zoom in every case.
        /// </summary>
        public void OnEnterTab(bool overDropdown)
        {
            OverDropdown = overDropdown;
            PopupManager.NoMouseZoom = true;
            Debug.Log($"On Enter Tab - OverDropdown {OverDropdown}, NoMouseZoom {PopupManager.NoMouseZoom}");
        }

        /// <summary>
        /// Zoom comes back only if the entry was not over a dropdown. For example, OnEnterTab(true)
        /// followed by OnExitTab() leaves NoMouseZoom true.
        /// </summary>
        public void OnExitTab()
        {
            if (!OverDropdown)
            {
                PopupManager.NoMouseZoom = false;
            }

            Debug.Log($"On Exit Tab - NoMouseZoom {PopupManager.NoMouseZoom}");
        }
    }
}
