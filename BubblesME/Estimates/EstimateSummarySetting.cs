/*
 * Builds an editable estimate summary table inside a popup for one option of a category, then
 * writes the user's edits back into the current floor node's JSON attributes. Start reads the
 * category, option and quantity from the popup parameters. Init then creates one heading row and
 * one row per setting group, placing one cell per category setting item at a fixed column
 * position. Each cell's starting value comes from GetSettingValue, which prefers values saved for
 * this option on the floor node and otherwise derives defaults such as an even distribution split,
 * the group's labor cost or a SKU list. Every control created is kept in SettingFields by group id
 * and item id, and later cells read that map, so summation, difference, formula and price cells
 * depend on cells built before them. SaveOptionSettings turns the editable controls back into
 * strings, replaces this option's saved entry, sends the floor patch and closes the popup.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using System;
using Newtonsoft.Json;
using RestIntegration;
using UnityEngine;
using static Estimates.EstimateData;
using UnityEngine.UI;

namespace Estimates
{
    /// <summary>
    /// Each table row is a ConfigSettingsGroup instance whose first child is its title cell; every
    /// later child is one setting column, kept in column order by sibling index.
    /// </summary>
    public class EstimateSummarySetting : MyMonoBehaviour
    {
        /// <summary>
        /// Instantiated once for the heading row and once for every setting group row; each copy
        /// builds its own cells.
        /// </summary>
        [SerializeField]
        GameObject ConfigSettingsGroupPrefab;
        /// <summary>
        /// Provides the popup parameters read in Start and is closed at the end of
        /// SaveOptionSettings.
        /// </summary>
        [SerializeField]
        UIPopup BasePopup;

        /// <summary>
        /// Maps setting group id (row) to setting item id (column) to the control shown in that
        /// cell: a TMP_InputField, TextMeshProUGUI, TMP_Dropdown or placeholder GameObject. Init
        /// reads it while building summation, difference and formula cells; GetSettingValue reads
        /// it for distribution defaults and SKU-driven prices; SaveOptionSettings turns it back
        /// into strings.
        /// </summary>
        Dictionary<string, Dictionary<string, object>> SettingFields = new Dictionary<string, Dictionary<string, object>>();

        CategoryData CategoryData;
        /// <summary>
        /// Kept after Start because SaveOptionSettings uses its id as the key of this option's
        /// entry in the saved configuration.
        /// </summary>
        OptionData OptionData;

        /// <summary>
        /// Popup parameter 1 is taken as the CategoryData, parameter 2 as the OptionData and
        /// parameter 3 as the option's total quantity. The quantity is later used as the target of
        /// quantity difference cells and as total_quantity in formula cells.
        /// </summary>
        void Start()
        {
            CategoryData = BasePopup.PopupBase.GetPopupParameter<CategoryData>(1);
            OptionData = BasePopup.PopupBase.GetPopupParameter<OptionData>(2);
            float optionQty = BasePopup.PopupBase.GetPopupParameter<float>(3);

            Init(CategoryData.id, OptionData, optionQty);
        }

        /// <summary>
        /// Rows are built in the order the setting group dictionary yields them, and cells within a
        /// row in the order of the category's setting items, so any cell that reads SettingFields
        /// sees only rows and columns created before it.
        /// </summary>
        void Init(string categoryId, OptionData option, float optionQty)
        {
            Dictionary<string, SummaryOptionSettingGroup> settingsGroups = EstimateData.GetSettingGroupbyOptionId(option.id);
            // Null when the floor node has no attributes; GetSettingValue checks for that before
            // reading saved values.
            SummaryAttributes loadedAttributes = LoadOptionSettings();
            List<RectTransform> titleRefs = new List<RectTransform>();
            // Widest guiWidth among the groups, used afterwards for every title cell. It stays 0
            // when the option has no setting groups.
            float maxTitleWidth = 0;

            ConfigSettingsGroup headingGroup = Instantiate(ConfigSettingsGroupPrefab, transform).GetComponent<ConfigSettingsGroup>();
            // This empty cell occupies the heading row's title column, so the header texts added
            // later line up above the value columns.
            RectTransform topLeftEmpty = headingGroup.CreateEmptyChildObject("EmptyObject").GetComponent<RectTransform>();
            titleRefs.Add(topLeftEmpty);
            // Holds setting item keys in first-seen order; an item's position in this list is its
            // column index, shared by every row.
            List<string> settingGroupIds = new List<string>();
            foreach (KeyValuePair<string, SummaryOptionSettingGroup> sg in settingsGroups)
            {
                ConfigSettingsGroup titleGroup = Instantiate(ConfigSettingsGroupPrefab, transform).GetComponent<ConfigSettingsGroup>();

                // Created before any setting cell, so the title is the row's first child (sibling
                // 0).
                RectTransform titleRef = titleGroup.CreateTextField(sg.Value.name).GetComponent<RectTransform>();
                titleRefs.Add(titleRef);
                if (sg.Value.guiWidth > maxTitleWidth) maxTitleWidth = sg.Value.guiWidth;

                // Every group row gets one cell for each setting item of the category, which keeps
                // all rows the same length as the heading row.
                foreach (KeyValuePair<string, SummaryOptionSettingItem> settingItem in EstimateData.GetSettingItembyCategoryId(categoryId))
                {
                    int settingIndex;
                    // A header cell is created only the first time a key appears, which happens
                    // during the first group row; later rows only look up the existing column
                    // index. With no groups, no headers are created at all.
                    if (!settingGroupIds.Contains(settingItem.Key))
                    {
                        settingGroupIds.Add(settingItem.Key);
                        settingIndex = settingGroupIds.Count - 1;
                        RectTransform headerRef = headingGroup.CreateTextField(settingItem.Value.name).GetComponent<RectTransform>();
                        SetGUIWidth(headerRef, settingItem.Value.guiWidth);
                    }
                    else settingIndex = settingGroupIds.IndexOf(settingItem.Key);

                    // customSetting carries this group's overrides and decides the control type,
                    // contentType and units of the cell. Widths are always taken from the
                    // category-level item, so every cell in a column matches its header's width.
                    SummaryOptionSettingItem customSetting = SetItemCustomValues(sg.Value, settingItem.Value);
                    // A null settingFieldObj means nothing is stored in SettingFields for this
                    // cell, while settingTransform alone is still moved into its column.
                    object settingFieldObj = null ;
                    Transform settingTransform = null;
                    switch (customSetting.type)
                    {
                        // Expects GetSettingValue to return a string or null, as it does for
                        // Distribution, Labor_Price and items handled by its default case.
                        case "InputField":
                            {
                                string inputValue = (string)GetSettingValue(loadedAttributes, option.id, sg.Value, customSetting, optionQty);
                                TMP_InputField inputField_units;
                                TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard;
                                // Any contentType containing "Decimal" switches the field to
                                // decimal input; every other value keeps the standard content
                                // type. contentType must be non-null for Contains to run.
                                if (customSetting.contentType.Contains("Decimal")) contentType = TMP_InputField.ContentType.DecimalNumber;
                                    inputField_units = titleGroup.CreateInputField(inputValue, customSetting.units, contentType);
                                RectTransform itemRef = inputField_units.transform.parent.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = inputField_units; settingTransform = inputField_units.transform;
                                break;
                            }
                        // GetSettingValue returns a Func only for the Materials_Price setting, and
                        // only when this row already holds a SKU control. The function is called
                        // once with null to get the starting text and is also handed to the field
                        // for later calls.
                        case "InputFieldByFunction":
                            {
                                Func<TMP_InputField, string> getFunction = (Func<TMP_InputField, string>)GetSettingValue(loadedAttributes, option.id, sg.Value, customSetting, optionQty); 
                                int roundTo = -1;
                                TMP_InputField inputField_units;
                                TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard;
                                if (customSetting.contentType.Contains("Decimal"))
                                {
                                    contentType = TMP_InputField.ContentType.DecimalNumber;
                                    // A contentType such as "Decimal_2" splits into "Decimal" and
                                    // "2", giving roundTo 2; plain "Decimal" leaves roundTo at -1.
                                    // A non-numeric suffix makes int.Parse throw FormatException.
                                    string[] splitType = customSetting.contentType.Split('_');
                                    if (splitType.Length > 1 && !string.IsNullOrEmpty(splitType[1]))
                                    {
                                        roundTo = int.Parse(splitType[1]);
                                    }
                                }
                                inputField_units = titleGroup.CreateInputFieldByFunction(getFunction(null), getFunction, customSetting.units, roundTo, contentType);
                                RectTransform itemRef = inputField_units.transform.parent.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = inputField_units; settingTransform = inputField_units.transform;
                                break;
                            }
                        case "Text":
                            {
                                // Looks up the value with the category-level item, so a group
                                // override here changes only the control type; settings without
                                // their own case in GetSettingValue show an empty string.
                                string textValue = (string)GetSettingValue(loadedAttributes, option.id, sg.Value, settingItem.Value, optionQty); 

                                TextMeshProUGUI itemText = titleGroup.CreateTextField(textValue, settingItem.Value.units);
                                RectTransform itemRef = itemText.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = itemText; settingTransform = itemText.transform;
                                break;
                            }
                        case "Dropdown":
                            {
                                (int v, List<TMP_Dropdown.OptionData> options) = ((int, List<TMP_Dropdown.OptionData>))GetSettingValue(loadedAttributes, option.id, sg.Value, settingItem.Value, optionQty);
                                TMP_Dropdown dropdown = titleGroup.CreateDropdown(options, v);
                                RectTransform itemRef = dropdown.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = dropdown; settingTransform = dropdown.transform;
                                break;
                            }
                        case "Summation":
                            {
                                // When the category-level item opts out of totals, the cell is
                                // only an empty spacer and is not stored in SettingFields.
                                if (!settingItem.Value.includeTotal)
                                {
                                    settingTransform = titleGroup.CreateEmptyChildObject("EmptyObject").transform;
                                    break;
                                }
                                List<TMP_Text> sumInputs = new List<TMP_Text>();
                                // Gathers this column's cells from the rows already stored in
                                // SettingFields, which are the rows created earlier in the group
                                // loop; the current row has no entry for this column yet, so the
                                // sum covers only earlier rows.
                                foreach (KeyValuePair<string, Dictionary<string, object>> fieldStore in SettingFields)
                                {

                                    SummaryOptionSettingGroup settingGroup = EstimateData.GetSettingGroupData(fieldStore.Key);
                                    // A row can leave the total through its own includeTotal
                                    // override for this item; the override value must be a boxed
                                    // bool for the cast to succeed.
                                    if (settingGroup.customSettingItemChanges != null && settingGroup.customSettingItemChanges.ContainsKey(settingItem.Key))
                                    {
                                        Dictionary<string, object> changedItem = settingGroup.customSettingItemChanges[settingItem.Key];
                                        if (changedItem.ContainsKey("includeTotal") && (bool)changedItem["includeTotal"] == false) continue;
                                    }

                                    if (fieldStore.Value.ContainsKey(settingItem.Key))
                                    {
                                        // Dropdowns and placeholder objects give null here and are
                                        // left out of the sum.
                                        TMP_Text textComponent = SettingObjToTextObj(fieldStore.Value[settingItem.Key]);
                                        if (textComponent != null) sumInputs.Add(textComponent);
                                    }
                                }

                                // One decimal place unless contentType carries a suffix, for
                                // example "Decimal_3" gives 3.
                                int decimalDigits = 1;
                                if (customSetting.contentType.Contains("Decimal"))
                                {
                                    string[] splitType = customSetting.contentType.Split('_');
                                    if (splitType.Length > 1 && !string.IsNullOrEmpty(splitType[1]))
                                    {
                                        decimalDigits = int.Parse(splitType[1]);
                                    }
                                }
                                TextMeshProUGUI sumInput = titleGroup.CreateSummationField(sumInputs, customSetting.units, decimalDigits);
                                RectTransform itemRef = sumInput.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = sumInput; settingTransform = sumInput.transform;
                                break;
                            }
                        case "SummationDifference":
                            {
                                // Same opt-out and row gathering as the Summation case; the
                                // difference field compares the gathered cells against a target
                                // total.
                                if (!settingItem.Value.includeTotal) { settingTransform = titleGroup.CreateEmptyChildObject("EmptyObject").transform; break; }
                                List<TMP_Text> sumInputs = new List<TMP_Text>();
                                foreach (KeyValuePair<string, Dictionary<string, object>> fieldStore in SettingFields)
                                {

                                    SummaryOptionSettingGroup settingGroup = EstimateData.GetSettingGroupData(fieldStore.Key);
                                    if (settingGroup.customSettingItemChanges != null && settingGroup.customSettingItemChanges.ContainsKey(settingItem.Key))
                                    {
                                        Dictionary<string, object> changedItem = settingGroup.customSettingItemChanges[settingItem.Key];
                                        if (changedItem.ContainsKey("includeTotal") && (bool)changedItem["includeTotal"] == false) continue;
                                    }

                                    if (fieldStore.Value.ContainsKey(settingItem.Key))
                                    {
                                        TMP_Text textComponent = SettingObjToTextObj(fieldStore.Value[settingItem.Key]);
                                        if (textComponent != null) sumInputs.Add(textComponent);
                                    }
                                }

                                float totalToDisplay;
                                eEstimateOptionSetting currentSettingName = EstimateData.GetOptionSetting(settingItem.Key);
                                // Quantity columns are measured against the option's quantity and
                                // every other column, such as distribution, against 100. For
                                // example, with optionQty 250 and a Qty_sqft column the target is
                                // 250; for a distribution column it is 100.
                                if (currentSettingName != eEstimateOptionSetting.Distribution
                                    && (currentSettingName == eEstimateOptionSetting.Qty_ea
                                    || currentSettingName == eEstimateOptionSetting.Qty_lf
                                    || currentSettingName == eEstimateOptionSetting.Qty_sqft))
                                {
                                    totalToDisplay = optionQty;
                                }
                                else totalToDisplay = 100;

                                int decimalDigits = 1;
                                if (customSetting.contentType.Contains("Decimal"))
                                {
                                    string[] splitType = customSetting.contentType.Split('_');
                                    if (splitType.Length > 1 && !string.IsNullOrEmpty(splitType[1]))
                                    {
                                        decimalDigits = int.Parse(splitType[1]);
                                    }
                                }

                                TextMeshProUGUI diffInput = titleGroup.CreateDiffField(sumInputs, customSetting.units, totalToDisplay, decimalDigits);
                                RectTransform itemRef = diffInput.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = diffInput; settingTransform = diffInput.transform;
                                break;
                            }
                        case "CustomFormula":
                            {
                                // The formula and its data are both looked up by the overridden
                                // item's formulaId.
                                FormulaData formulaData = EstimateData.GetFormulaData(customSetting.formulaId);
                                Formula formula = EstimateData.GetFormula(customSetting.formulaId);

                                Dictionary<string, TMP_Text> calcVars = new Dictionary<string, TMP_Text>();
                                Dictionary<string, string> units = new Dictionary<string, string>();

                                // The distribution cell of this row must already exist, because
                                // this lookup has no ContainsKey check and throws
                                // KeyNotFoundException otherwise, so the distribution column has
                                // to come before the formula column.
                                SummaryOptionSettingItem distributionSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Distribution);
                                TMP_Text distributionObject = SettingObjToTextObj(SettingFields[sg.Key][distributionSetting.id]);
                                // The keys "distribution", "qty_lf" and "qty_sqft" are the
                                // variable names the formula receives; units holds the unit text
                                // of each variable that was found.
                                if (distributionObject != null) { calcVars.Add("distribution", distributionObject); units.Add("distribution", distributionSetting.units); }

                                SummaryOptionSettingItem qtyLFSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Qty_lf);
                                // Unlike distribution, the linear-foot and square-foot quantities
                                // are optional and are simply left out of the variables when this
                                // row lacks them.
                                TMP_Text qtyLFObjet = (SettingFields.ContainsKey(sg.Key) && SettingFields[sg.Key].ContainsKey(qtyLFSetting.id)) ? SettingObjToTextObj(SettingFields[sg.Key][qtyLFSetting.id]) : null;
                                if (qtyLFObjet != null) { calcVars.Add("qty_lf", qtyLFObjet); units.Add("qty_lf", qtyLFSetting.units); }

                                SummaryOptionSettingItem qtySQFTSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Qty_sqft);
                                TMP_Text qtySQFTObjet = (SettingFields.ContainsKey(sg.Key) && SettingFields[sg.Key].ContainsKey(qtySQFTSetting.id)) ? SettingObjToTextObj(SettingFields[sg.Key][qtySQFTSetting.id]) : null;
                                if (qtySQFTObjet != null) { calcVars.Add("qty_sqft", qtySQFTObjet); units.Add("qty_sqft", qtySQFTSetting.units); }

                                // Fixed numeric inputs: total_quantity is the option quantity and
                                // unit_size is the group's unitValue. Formula constants are added
                                // after these, and Dictionary.Add throws ArgumentException if a
                                // constant is named total_quantity or unit_size.
                                Dictionary<string, float> settingsValues = new Dictionary<string, float>
                            {
                                {"total_quantity", optionQty },
                                {"unit_size", sg.Value.unitValue }
                            };
                                if (formulaData.constants != null)
                                {
                                    foreach (KeyValuePair<string, float> con in formulaData.constants)
                                    {
                                        settingsValues.Add(con.Key, con.Value);
                                    }
                                }

                                int decimalDigits = 1;
                                if (customSetting.contentType.Contains("Decimal"))
                                {
                                    string[] splitType = customSetting.contentType.Split('_');
                                    if (splitType.Length > 1 && !string.IsNullOrEmpty(splitType[1]))
                                    {
                                        decimalDigits = int.Parse(splitType[1]);
                                    }
                                }
                                // Variable cells are passed as live text components, while
                                // settingsValues are plain numbers fixed at build time;
                                // customSetting.units is the unit of the result.
                                TextMeshProUGUI diffInput = titleGroup.CreateCustomFormulaField(formula, calcVars, settingsValues, units, customSetting.units, decimalDigits);
                                RectTransform itemRef = diffInput.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = diffInput; settingTransform = diffInput.transform;
                                break;
                            }
                        case "Empty":
                        // Unknown types fall back to the same sized placeholder as "Empty". Unlike
                        // a summation opt-out, this placeholder is stored in SettingFields, but it
                        // adds nothing to totals and is not saved because its type is not
                        // editable.
                        default:
                            {
                                GameObject itemEmptyObj = titleGroup.CreateEmptyChildObject("EmptyObject");
                                RectTransform itemRef = itemEmptyObj.GetComponent<RectTransform>();
                                SetGUIWidth(itemRef, settingItem.Value.guiWidth);
                                settingFieldObj = itemEmptyObj; settingTransform = itemEmptyObj.transform;
                                break;
                            }
                    }
                    if (settingFieldObj != null)
                    {
                        if (SettingFields.ContainsKey(sg.Key))
                        {
                            // Replaces an existing entry instead of calling Add, so a repeated row
                            // or column key overwrites rather than throwing.
                            if (SettingFields[sg.Key].ContainsKey(settingItem.Key)) SettingFields[sg.Key][settingItem.Key] = settingFieldObj;
                            else SettingFields[sg.Key].Add(settingItem.Key, settingFieldObj);
                        }
                        else SettingFields.Add(sg.Key, new Dictionary<string, object> { { settingItem.Key, settingFieldObj } });
                    }
                    // The +1 skips the title cell at sibling 0, so column index 2 becomes sibling
                    // 3, keeping every row's cells under the matching header regardless of
                    // creation order.
                    if (settingTransform != null) settingTransform.SetSiblingIndex(settingIndex + 1);
                }
            }
            // Gives every title cell, including the empty corner of the heading row, the widest
            // group width so the first column lines up across rows.
            SetHeaderGUIWidths(titleRefs, maxTitleWidth);
        }

        void SetHeaderGUIWidths(List<RectTransform> titleRefs, float maxTitleWidth)
        {
            foreach (RectTransform titleRef in titleRefs)
            {
                SetGUIWidth(titleRef, maxTitleWidth);
            }
        }

        /// <summary>
        /// Changes only the width; the current height in sizeDelta is kept.
        /// </summary>
        void SetGUIWidth(RectTransform rectTransform, float newWidth)
        {
            rectTransform.sizeDelta = new Vector2(newWidth, rectTransform.sizeDelta.y);
        }

        /// <summary>
        /// Returns the text component a summation, difference or formula cell can read. An input
        /// field yields its textComponent, the text it displays. Type checks are exact, so a
        /// TMP_Text subclass other than TextMeshProUGUI, a dropdown or a GameObject gives null. A
        /// null argument would throw, but SettingFields never stores null because Init only stores
        /// non-null controls.
        /// </summary>
        TMP_Text SettingObjToTextObj(object settingObj)
        {
            if (settingObj.GetType() == typeof(TMP_InputField))
            {
                return ((TMP_InputField)settingObj).textComponent;
            }
            else if (settingObj.GetType() == typeof(TextMeshProUGUI) || settingObj.GetType() == typeof(TMP_Text))
            {
                return ((TMP_Text)settingObj);
            }
            return null;
        }

        /// <summary>
        /// Converts a stored control into the string written by SaveOptionSettings; placeholders
        /// and any other type give null.
        /// </summary>
        string SettingObjToString(object settingObj)
        {
            if (settingObj.GetType() == typeof(TMP_InputField))
            {
                return ((TMP_InputField)settingObj).text;
            }
            else if (settingObj.GetType() == typeof(TextMeshProUGUI) || settingObj.GetType() == typeof(TMP_Text))
            {
                return ((TMP_Text)settingObj).text;
            }
            else if (settingObj.GetType() == typeof(TMP_Dropdown))
            {
                TMP_Dropdown dd = (TMP_Dropdown)settingObj;

                // A dropdown with no options has no selection to save, so null is returned.
                if (dd.options == null || dd.options.Count == 0) return null;
                
                // For SKU options the saved value is the SKU id, which the SKU case of
                // GetSettingValue matches on reload to restore the selection; other options save
                // the selected index as text.
                TMP_Dropdown.OptionData opts = (TMP_Dropdown.OptionData)dd.options[dd.value];
                if (opts.GetType() == typeof(SKUOptionDropdownData))
                {
                    return ((SKUOptionDropdownData)opts).SKUData.id;
                }
                return dd.value.ToString();
            }

            return null;
        }

        /// <summary>
        /// The type of the result depends on the setting: a string or null for Distribution,
        /// Labor_Price and the default case, a Func&lt;TMP_InputField, string&gt; or null for
        /// Materials_Price, and a (selected index, options) tuple for SKU. Each case in Init casts
        /// to the type it expects. optionQty is not read here.
        /// </summary>
        object GetSettingValue(SummaryAttributes summaryAttributes, string optionId, SummaryOptionSettingGroup settingGroup, SummaryOptionSettingItem settingItem, float optionQty)
        {
            object returnObj = null;

            // Saved strings for this option, keyed by setting group id and then by setting item
            // id.
            Dictionary<string, Dictionary<string, string>> loadedOptionAttributes = null;
            if (summaryAttributes != null
                && summaryAttributes.SummaryConfig != null
                && summaryAttributes.SummaryConfig.ContainsKey(optionId))
            {
                loadedOptionAttributes = summaryAttributes.SummaryConfig[optionId];
            }

            switch (EstimateData.GetOptionSetting(settingItem.id))
            {
                case eEstimateOptionSetting.Distribution:
                    if (loadedOptionAttributes != null
                    && loadedOptionAttributes.ContainsKey(settingGroup.id)
                    && loadedOptionAttributes[settingGroup.id].ContainsKey(settingItem.id))
                    {
                        returnObj = loadedOptionAttributes[settingGroup.id][settingItem.id];
                    }
                    else if (settingItem.type == "InputField")//For now only input field distribution components can have an automatic distribution value
                    {
                        Dictionary<string, SummaryOptionSettingGroup> settings = EstimateData.GetSettingGroupbyOptionId(optionId);
                        int totalNoCustom = 0;
                        int filled = 0;
                        foreach (SummaryOptionSettingGroup grp in settings.Values)
                        {

                            if (SettingFields.ContainsKey(grp.id) && SettingFields[grp.id].ContainsKey(settingItem.id))
                            {
                                filled += 1;
                            }
                            if (grp.customSettingItemChanges == null || grp.customSettingItemChanges.Count == 0)
                            {
                                totalNoCustom += 1;
                            }
                        }
                        // Once filled reaches totalNoCustom, no default is produced and the result
                        // stays null.
                        if (filled < totalNoCustom)
                        {
                            // Splits 100 into equal shares rounded to two decimals. With 3 groups,
                            // 10000 / 3 = 3333.33 rounds to 3333, giving 33.33. The row reached
                            // when filled + 1 equals 3 adds 100 - 33.33 * 3 = 0.01, giving 33.34,
                            // so the three rows total 100 up to float rounding. With 4 groups each
                            // share is 25 and the correction is 0.
                            float newInitial = Mathf.RoundToInt(10000f / totalNoCustom) / 100f;
                            if ((filled + 1) == totalNoCustom)
                            {
                                newInitial += 100 - newInitial * totalNoCustom;
                            }
                            returnObj = newInitial.ToString();
                        }
                    }
                    break;
                // The price depends on the SKU column of the same row, so it works only if the SKU
                // cell was built earlier in this row. Without it, the result stays null.
                case eEstimateOptionSetting.Materials_Price:
                    {
                        //SKU Dropdown is in materials_Price
                        SummaryOptionSettingItem sku = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.SKU);

                        SummaryModeAttributeSettingGroupSKU skuData = null;
                        TMP_Dropdown dropdownObj = null;

                        if (SettingFields.ContainsKey(settingGroup.id)
                            && SettingFields[settingGroup.id].ContainsKey(sku.id))
                        {
                            if (SettingFields[settingGroup.id][sku.id].GetType() == typeof(TMP_Dropdown))
                            {
                                dropdownObj = (TMP_Dropdown)SettingFields[settingGroup.id][sku.id];
                                // The closure reads the dropdown's current selection each time it
                                // runs, so calling it again after the SKU changes yields the
                                // matching price.
                                returnObj = new Func<TMP_InputField, string>((TMP_InputField inputField) =>
                                {

                                    // Before any SKU option exists, the price reads as "0".
                                    if (dropdownObj == null || dropdownObj.options == null || dropdownObj.options.Count == 0) return "0";
                                    
                                    // This cast expects every option to be a
                                    // SKUOptionDropdownData, which is what the SKU case builds.
                                    SKUOptionDropdownData opts = (SKUOptionDropdownData)dropdownObj.options[dropdownObj.value];
                                    skuData = opts.SKUData;

                                    // A SKU named "custom" lets the user type a price. Typed text
                                    // is kept in the option's tempCustomCost, and "" is returned
                                    // while the field holds text. Because the value lives on the
                                    // dropdown option, it survives switching to another SKU and
                                    // back.
                                    if (skuData.name == "custom")
                                    {
                                        if (inputField != null)
                                        {
                                            inputField.interactable = true;
                                            if (!string.IsNullOrEmpty(inputField.text))
                                            {
                                                opts.tempCustomCost = inputField.text;
                                                return "";
                                            }
                                        }
                                        // The first time the custom SKU is shown, its cost comes
                                        // from the saved value, or "0" when nothing was saved.
                                        if (string.IsNullOrEmpty(opts.tempCustomCost))
                                        {

                                            if (loadedOptionAttributes != null && loadedOptionAttributes.ContainsKey(settingGroup.id) && loadedOptionAttributes[settingGroup.id].ContainsKey(settingItem.id))
                                            {
                                                opts.tempCustomCost = loadedOptionAttributes[settingGroup.id][settingItem.id];
                                            }
                                            else
                                            {
                                                opts.tempCustomCost = "0";
                                            }
                                        }
                                        
                                        return opts.tempCustomCost;

                                    }

                                    // A regular SKU locks the field and shows the SKU's own cost.
                                    if (inputField != null) inputField.interactable = false;
                                    return skuData.cost;
                                });

                            }
                            else
                            {
                                // When the SKU cell is not a dropdown, the price stays freely
                                // editable; the saved value is offered only while the field is
                                // empty.
                                returnObj = new Func<TMP_InputField, string>((TMP_InputField inputField) =>
                                {
                                    if (inputField != null)
                                    {
                                        inputField.interactable = true;
                                        if (!string.IsNullOrEmpty(inputField.text))
                                        {
                                            return "";
                                        }
                                    }
                                    if (loadedOptionAttributes != null
                                        && loadedOptionAttributes.ContainsKey(settingGroup.id)
                                        && loadedOptionAttributes[settingGroup.id].ContainsKey(settingItem.id))
                                    {
                                        return loadedOptionAttributes[settingGroup.id][settingItem.id];
                                    }
                                    return "";
                                });
                            }
                        }

                        break;
                    }
                // Uses the saved labor price when present, otherwise the group's defaultLaborCost
                // as text.
                case eEstimateOptionSetting.Labor_Price:
                    if (loadedOptionAttributes != null
                    && loadedOptionAttributes.ContainsKey(settingGroup.id)
                    && loadedOptionAttributes[settingGroup.id].ContainsKey(settingItem.id))
                    {
                        returnObj = loadedOptionAttributes[settingGroup.id][settingItem.id];
                    }
                    else
                    {
                        returnObj = settingGroup.defaultLaborCost.ToString();
                    }
                    break;
                // Builds one dropdown option per SKU of this group and selects the one matching
                // the saved id.
                case eEstimateOptionSetting.SKU:
                    {
                        string currentSKU = "";

                        if (loadedOptionAttributes != null && loadedOptionAttributes.ContainsKey(settingGroup.id) && loadedOptionAttributes[settingGroup.id].ContainsKey(settingItem.id))
                        {
                            currentSKU = loadedOptionAttributes[settingGroup.id][settingItem.id];
                        }

                        Dictionary<string, SummaryModeAttributeSettingGroupSKU> skus = EstimateData.GetSummaryModeAttributeSettingGroupSKUsbySettingGroupId(settingGroup.id);
                        // Here totalNoCustom is only the running position of each SKU in the
                        // options list.
                        int totalNoCustom = 0;
                        int selected = 0;

                        List<TMP_Dropdown.OptionData> skuOptions = new List<TMP_Dropdown.OptionData>();

                        foreach (SummaryModeAttributeSettingGroupSKU sku in skus.Values)
                        {
                            // With no saved id, or no SKU matching it, selected stays 0 and the
                            // first SKU is shown.
                            if (!string.IsNullOrEmpty(currentSKU) && sku.id == currentSKU)
                            {
                                selected = totalNoCustom;
                            }
                            skuOptions.Add(new SKUOptionDropdownData(sku));
                            totalNoCustom += 1;
                        }
                        returnObj = (selected, skuOptions);
                        break;
                    }
                default:
                    // Settings without their own case start as an empty string.
                    returnObj = "";
                    break;
            }

            return returnObj;

        }

        /// <summary>
        /// Returns a copy of the item with this group's overrides applied. The clone keeps the
        /// shared category-level item unchanged for the other rows.
        /// </summary>
        SummaryOptionSettingItem SetItemCustomValues(SummaryOptionSettingGroup settingGroupData, SummaryOptionSettingItem settingItem)
        {
            SummaryOptionSettingItem returnItem = settingItem.Clone();
            if (settingGroupData.customSettingItemChanges == null || settingGroupData.customSettingItemChanges.Count == 0)
            {
                return returnItem;
            }
            if (!settingGroupData.customSettingItemChanges.ContainsKey(settingItem.id))
            {
                return returnItem;
            }
            // Override keys are matched against the item's public field names; keys that name no
            // field are ignored. Each value is assigned as stored, so it must already be of the
            // field's type, or FieldInfo.SetValue throws ArgumentException.
            FieldInfo[] fields = settingItem.GetType().GetFields();
            foreach (FieldInfo item in fields)
            {
                if (settingGroupData.customSettingItemChanges[settingItem.id].ContainsKey(item.Name))
                {
                    item.SetValue(returnItem, settingGroupData.customSettingItemChanges[settingItem.id][item.Name]);
                }
            }

            return returnItem;
        }

        /// <summary>
        /// Returns null when the node's Attributes is null or empty; otherwise the JSON in
        /// attributesString is deserialized.
        /// </summary>
        public static SummaryAttributes LoadOptionSettings()
        {
            if (string.IsNullOrEmpty(UserData.CurrentFloorNode.Attributes))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SummaryAttributes>(UserData.CurrentFloorNode.attributesString);
        }

        /// <summary>
        /// Saves the current table for this option: each editable cell becomes a string under its
        /// group id and item id, and that map replaces the option's previous entry.
        /// </summary>
        public void SaveOptionSettings()
        {
            Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();
            foreach (KeyValuePair<string, Dictionary<string, object>> settingFields in SettingFields)
            {
                foreach (KeyValuePair<string, object> itemSettingFields in settingFields.Value)
                {
                    SummaryOptionSettingItem settingItem = EstimateData.GetSummaryOptionSettingItemData(itemSettingFields.Key);
                    // Keeps only input, dropdown and function-driven input cells, judged by the
                    // category-level item's type. Items whose data lookup returns null are kept as
                    // well.
                    if (settingItem != null && settingItem.type != "InputField" && settingItem.type != "Dropdown" && settingItem.type != "InputFieldByFunction") continue;

                    // Mirrors the two-level shape of SettingFields, overwriting duplicates instead
                    // of throwing.
                    if (settings.ContainsKey(settingFields.Key))
                    {
                        if (settings[settingFields.Key].ContainsKey(itemSettingFields.Key))
                        {
                            settings[settingFields.Key][itemSettingFields.Key] = SettingObjToString(itemSettingFields.Value);
                        }
                        else settings[settingFields.Key].Add(itemSettingFields.Key, SettingObjToString(itemSettingFields.Value));
                    }
                    else settings.Add(settingFields.Key, new Dictionary<string, string> { { itemSettingFields.Key, SettingObjToString(itemSettingFields.Value) } });
                }
            }
            SummaryAttributes nodeAttributes;
            // With no stored attributes, a new object holding only this option is created;
            // otherwise the existing attributes are parsed and only this option's entry is
            // replaced, so the saved settings of other options are kept.
            if (string.IsNullOrEmpty(UserData.CurrentFloorNode.attributesString))
            {
                nodeAttributes = new SummaryAttributes();
                nodeAttributes.SummaryConfig = new Dictionary<string, Dictionary<string, Dictionary<string, string>>> { { OptionData.id, settings } }; ;
            }
            else
            {
                nodeAttributes = JsonConvert.DeserializeObject<SummaryAttributes>(UserData.CurrentFloorNode.Attributes);
                if (nodeAttributes.SummaryConfig == null) nodeAttributes.SummaryConfig = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
                if (nodeAttributes.SummaryConfig.ContainsKey(OptionData.id))
                {
                    nodeAttributes.SummaryConfig[OptionData.id] = settings;
                }
                else
                {
                    nodeAttributes.SummaryConfig.Add(OptionData.id, settings);
                }
            }

            if (nodeAttributes != null)
            {
                // The serialized attributes are written back onto the floor node, which is then
                // passed to aja.SendMessage together with the names of RestAPI.PatchFloor and
                // RestCallback.PatchFloorResult.
                UserData.CurrentFloorNode.attributesString = JsonConvert.SerializeObject(nodeAttributes);
                aja.SendMessage(nameof(RestAPI.PatchFloor), UserData.CurrentFloorNode, nameof(RestCallback.PatchFloorResult));
            }

            // The summary page refresh message and the popup close always run after the patch
            // request is sent, without waiting for its result.
            aja.SendMessage("RefreshEstimationsSummaryPage");
            BasePopup.CloseMe();
        }
    }
}
