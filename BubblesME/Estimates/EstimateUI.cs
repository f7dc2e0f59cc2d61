/*
 * Unity UI widgets for editing and showing estimate configuration. ConfigDropdown lists one
 * category's options and keeps the chosen option id in the "Settings" JSON of a set of walls
 * and/or a room. It reads every node to pick the shown value, and uses a "Multiple" or "Please
 * Select" placeholder when the nodes disagree or match nothing. On a pick it writes the id back
 * into each node, syncs it, and sends an UpdateAttributes message so dropdowns for other
 * categories take the new attributes. ConfigInput renames a room node and toggles CONTROL_LOCKOUT
 * while focused. ConfigSummary builds one row per option of a category, shading every second row.
 */
using FendaTo.Framework;
using Bubbles_ME;
using System.Collections.Generic;
using UnityEngine;

namespace Estimates
{
    /// <summary>
    /// SetBaseNodeWalls and SetRoom must come before Init, because Init reads the nodes at once to
    /// pick the shown value.
    /// </summary>
    public class ConfigDropdown : MyMonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI Name;
        [SerializeField] private TMPro.TMP_Dropdown Dropdown;

        /// <summary>
        /// This is the key this dropdown writes into estimate_config. It is also the id it ignores
        /// in UpdateAttributes messages.
        /// </summary>
        private string CategoryId;
        private CategoryData ConfigData;

        private Dictionary<string, BaseNodeController> BaseNodeWalls;
        private RoomController RoomCtrl;
        /// <summary>
        /// Null when no room controller is set, so all room handling is skipped and only the walls
        /// are edited.
        /// </summary>
        private RestIntegration.NodeModel Room { get { return RoomCtrl == null ? null : RoomCtrl.NodeSyncComponent.Node; } }
        
        /// <summary>
        /// Cached config reused across calls. VerifyAttributes and OnDropdownChange overwrite it
        /// from node JSON, and UpdateAttributes replaces it with another dropdown's copy.
        /// </summary>
        private EstimateAttributes Attributes;

        /// <summary>
        /// Set in InitDropdown. OnDropdownChange reads NoValue and MixedValues to know whether
        /// index 0 holds a placeholder.
        /// </summary>
        private bool NoValue;
        private bool MixedValues;
        /// <summary>
        /// False only while Init fills the dropdown, so OnDropdownChange ignores any value change
        /// made before setup ends.
        /// </summary>
        private bool IsReady;

        public void Init(string catId, CategoryData configData)
        {
            CategoryId = catId;
            this.ConfigData = configData;

            Name.text = this.ConfigData.name;

            NoValue = true;
            MixedValues = false;
            IsReady = false;

            InitDropdown(CategoryId);

            IsReady = true;
            aja.AddMessageListener(UpdateAttributes, "UpdateAttributes");
        }

        public void SetBaseNodeWalls(Dictionary<string, BaseNodeController> nodes)
        {
            BaseNodeWalls = nodes;
        }

        public void SetRoom(RoomController roomCtrl)
        {
            RoomCtrl = roomCtrl;
        }

        private void InitDropdown(string categoryId)
        {
            List<OptionDropdownData> dropdownData = EstimateData.GetCategoryDropdownOptions(categoryId);
            MixedValues = false;
            // MixedValues is reset before VerifyAttributes, which may set it again. The index is
            // -1 when the shown value matches no option.
            int index = VerifyAttributes(dropdownData);

            Dropdown.ClearOptions();

            // A placeholder at index 0 shifts every real option by one; OnDropdownChange maps a
            // pick of the placeholder to the first real option.
            if (MixedValues)
            {
                Dropdown.options.Insert(0, new TMPro.TMP_Dropdown.OptionData("Multiple"));
                index = 0;
            }
            else if (index < 0)
            {
                Dropdown.options.Insert(0, new TMPro.TMP_Dropdown.OptionData("Please Select"));
                NoValue = true;
                index = 0;
            }
            else
            {
                NoValue = false;
            }
            Dropdown.options.AddRange(dropdownData);
            // Options A, B, C with value B and no placeholder give index 1. With "Please Select",
            // the list is placeholder, A, B, C and the index is 0.
            Dropdown.value = index;
            Dropdown.RefreshShownValue();
        }

        private int VerifyAttributes(List<OptionDropdownData> categoryOptions)
        {
            int valIndex = -1;
            string val = "";
            // Walls are checked first. Each wall's value is its own entry for the category or,
            // lacking one, the category default, and the first wall sets val.
            string defaultValue = EstimateData.GetDefaultOptionId(CategoryId);

            if (BaseNodeWalls != null)
            {
                foreach(var node in BaseNodeWalls)
                {
                    if (!string.IsNullOrEmpty(node.Value.NodeSyncComponent.Node.attributesString))
                    {
                        string nodeAttriString = node.Value.GetObjectProperty<string>("Settings", "");
                        Attributes = Newtonsoft.Json.JsonConvert.DeserializeObject<EstimateAttributes>(nodeAttriString);
                    }
                    else
                    {
                        // A wall without its own settings takes the default, not the previous wall's values.
                        Attributes = null;
                    }
                    if (Attributes != null && Attributes.estimate_config != null && Attributes.estimate_config.ContainsKey(CategoryId))
                    {
                        // An empty val counts as unset. For walls holding B, B, C, val becomes B,
                        // stays B, then C differs, so MixedValues is set and the loop stops.
                        if (string.IsNullOrEmpty(val))
                        {
                            val = Attributes.estimate_config[CategoryId];
                        }
                        else if (Attributes.estimate_config[CategoryId] != val)
                        {
                            MixedValues = true;
                            break;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(val))
                        {
                            val = defaultValue;
                        }
                        else if (defaultValue != val)
                        {
                            MixedValues = true;
                            break;
                        }
                    }
                }
            }

            
            // A room overrides whatever the walls gave: its own entry, or the default when it has
            // none, becomes val. A MixedValues set by the walls is kept.
            if (Room != null)
            {
                if (!string.IsNullOrEmpty(Room.attributesString))
                {
                    // Runs before "Settings" is read, so a room whose attributesString is a JSON
                    // object has it copied into that property first.
                    MigrateOldRoomAttrData();
                    string attriString = RoomCtrl.GetObjectProperty<string>("Settings", "");
                    Attributes = Newtonsoft.Json.JsonConvert.DeserializeObject<EstimateAttributes>(attriString);
                }
                if (Attributes != null && Attributes.estimate_config != null && Attributes.estimate_config.ContainsKey(CategoryId))
                    val = Attributes.estimate_config[CategoryId];
                else
                    val = defaultValue;
            }

            // Returns the position of val among the options as listed, before any placeholder is
            // inserted, or -1 if none matches.
            for (int i = 0; i < categoryOptions.Count; i++)
            {
                if (categoryOptions[i].OptionData.id == val)
                {
                    return i;
                }
            }

            return valIndex;
        }

        public void OnDropdownChange(int index)
        {
            if (!IsReady)
                return;

            if (NoValue || MixedValues)
            {
                // The cast below needs an OptionDropdownData, which the placeholder at 0 is not.
                // With a placeholder shown, picks 0 and 1 both store the first real option's id.
                index = (index > 0) ? index : 1;
            }

            string val = ((OptionDropdownData)Dropdown.options[index]).OptionData.id;

            // The room's stored settings, migrated first, are the base for the change, so its
            // entries for other categories are kept.
            if (Room != null && !string.IsNullOrEmpty(Room.attributesString))
            {
                MigrateOldRoomAttrData();
                string attriString = RoomCtrl.GetObjectProperty<string>("Settings", "");
                Attributes = Newtonsoft.Json.JsonConvert.DeserializeObject<EstimateAttributes>(attriString);
            }

            // Without room settings, the cached attributes (from the last node read or another
            // dropdown's message) are edited in place.
            if (Attributes != null)
            {
                if (Attributes.estimate_config.ContainsKey(CategoryId))
                    Attributes.estimate_config[CategoryId] = val;
                else
                    Attributes.estimate_config.Add(CategoryId, val);
            }
            else
            {
                Attributes = new EstimateAttributes();
                Attributes.estimate_config = new Dictionary<string, string>();
                Attributes.estimate_config.Add(CategoryId, val);
            }
            // Serialized once here; this string is what the room receives below.
            string resultData = Newtonsoft.Json.JsonConvert.SerializeObject(Attributes);

            if (BaseNodeWalls != null)
            {
                foreach (var node in BaseNodeWalls)
                {
                    // Each wall's own settings take the option, so its values in the other
                    // categories are kept.
                    var wallAttributes = Newtonsoft.Json.JsonConvert.DeserializeObject<EstimateAttributes>(node.Value.GetObjectProperty<string>("Settings", ""));
                    if (wallAttributes == null || wallAttributes.estimate_config == null)
                        wallAttributes = new EstimateAttributes() { estimate_config = new Dictionary<string, string>() };
                    wallAttributes.estimate_config[CategoryId] = val;
                    node.Value.SetObjectProperty<string>("Settings", Newtonsoft.Json.JsonConvert.SerializeObject(wallAttributes), true);
                    // Only walls with a sync component are pushed and announce the change, with
                    // one message per such wall. CategoryId lets this dropdown skip its own
                    // message, and Attributes becomes the other dropdowns' cache.
                    if (node.Value.NodeSyncComponent != null)
                    {
                        node.Value.NodeSyncComponent.UpdateNodeData();
                        aja.SendMessage("UpdateAttributes", "", "", CategoryId, Attributes);
                    }
                }
            }

            if (Room != null)
            {
                RoomCtrl.SetObjectProperty<string>("Settings", resultData, true);
                // The room's stored attributes, as the properties panel writes a room's name.
                Room.attributesString = resultData;
                if (RoomCtrl.NodeSyncComponent != null)
                {
                    RoomCtrl.NodeSyncComponent.UpdateNodeData();
                }
            }

            if (NoValue || MixedValues)
            {
                // The nodes were just given val, so the rebuild can now find it, and the
                // placeholder is left out with the pick selected.
                InitDropdown(CategoryId);
            }
        }

        public void UpdateAttributes(string filter, object[] p)
        {
            // Param 0 is the sender's category id and param 1 its attributes. A dropdown ignores
            // messages from its own category.
            string excludeId = aja.ParseParam<string>(p, 0);
            if(excludeId != CategoryId)
                Attributes = aja.ParseParam<EstimateAttributes>(p, 1);
        }

        private void MigrateOldRoomAttrData()
        {
            if (Room == null)
            {
                return;
            }

            // Don't need to update values if we already support a new format
            if (string.IsNullOrEmpty(Room.attributesString))
            {
                return;
            }

            // Only a value that looks like a JSON object is migrated; anything else is left as it
            // is.
            if (!Room.attributesString.StartsWith('{') || !Room.attributesString.EndsWith('}'))
            {
                return;
            }

            // Can't be new format if we fail to serialize/deserialize
            EstimateAttributes attributes;

            try
            {
                attributes = Newtonsoft.Json.JsonConvert.DeserializeObject<EstimateAttributes>(Room.attributesString);
            }
            catch
            {
                return;
            }

            // Reserializing keeps only estimate_config, so other members of the old JSON are not
            // carried into "Settings".
            string resultData = Newtonsoft.Json.JsonConvert.SerializeObject(attributes);
            RoomCtrl.SetObjectProperty<string>("Settings", resultData, true);
            if (RoomCtrl.NodeSyncComponent != null)
            {
                RoomCtrl.NodeSyncComponent.UpdateNodeData();
            }
        }
    }

    public class ConfigInput : MyMonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI Name;
        [SerializeField] private TMPro.TMP_InputField InputField;

        private RestIntegration.NodeModel Node;
        RoomController CurrentRoomController;

        private void Start()
        {
        }

        public void Init(RestIntegration.NodeModel node, CategoryData configData)
        {
            this.Node = node;
            Name.text = configData.name;
            if (Node != null)
                CurrentRoomController = Node.NodeSync.GetComponent<RoomController>();
            InitInputField();
        }

        public void InitInputField()
        {
            InputField.text = Node == null ? "Room" : Node.Title;
        }

        /// <summary>
        /// An empty entry, or one with no room to name, is refused and the field goes back to the
        /// current title.
        /// </summary>
        public void OnInputChange()
        {
            if (Node != null && !string.IsNullOrEmpty(InputField.text))
            {
                Node.name = InputField.text;
                if (Node.NodeSync != null)
                {
                    CurrentRoomController.UpdateTitle();
                    Node.NodeSync.UpdateNodeData();
                }
            }
            else
            {
                InitInputField();
            }
        }

        public void OnEnter()
        {
            // OnEnter and OnExit send the same message with true and false, so they must stay
            // paired or the last value sent stays true.
            aja.SendMessage("CONTROL_LOCKOUT", "", "", true);
        }

        public void OnExit()
        {
            aja.SendMessage("CONTROL_LOCKOUT", "", "", false);
        }
    }

    public class ConfigSummary: MonoBehaviour
    {
        [SerializeField] private RectTransform Frame;
        [SerializeField] private TMPro.TextMeshProUGUI Name;
        [SerializeField] private GameObject SummaryItemPrefab;
        [SerializeField] private Transform Content;
        [SerializeField] private float HeightMod;

        private string CategoryId;
        private OptionData ConfigData;
        private Dictionary<string, OptionData> ConfigDataDict;

        public void Init(string catId, OptionData configData)
        {
            CategoryId = catId;
            this.ConfigData = configData;

            Name.text = this.ConfigData.name;

            InitSummaryItems(CategoryId);
        }

        private void InitSummaryItems(string categoryId)
        {
            ConfigDataDict = EstimateData.GetModeCategoryOptionById(categoryId);
            // Height grows from its current value by HeightMod per option: 100 with HeightMod 30
            // and 4 options becomes 220. Each Init adds to it again and builds another set of
            // rows.
            float y = Frame.sizeDelta.y + HeightMod * ConfigDataDict.Count;
            Frame.sizeDelta = new Vector2(Frame.sizeDelta.x, y);
            int count = 0;

            foreach( var item in ConfigDataDict)
            {
                var clone = GameObject.Instantiate(SummaryItemPrefab, Content);
                ConfigSummaryItem configSummaryItem = clone.GetComponent<ConfigSummaryItem>();
                // count runs 0, 1, 2, and so on, which ConfigSummaryItem uses to shade every
                // second row.
                configSummaryItem.Init(ConfigDataDict[item.Key], count++);
            }
        }
    }

    public class ConfigSummaryItem: MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI[] Info;
        [SerializeField] private UnityEngine.UI.Image Background;

        private OptionData ConfigData;

        public void Init( OptionData configData, int count)
        {
            this.ConfigData = configData;

            // Info needs at least one entry; only the first is filled.
            Info[0].text = this.ConfigData.name;

            int countMod = count % 2;
            // Odd rows get the background: rows 1, 3 and 5 are shaded, and rows 0, 2 and 4 are
            // plain.
            Background.enabled = (countMod == 1);
        }
    }
}
