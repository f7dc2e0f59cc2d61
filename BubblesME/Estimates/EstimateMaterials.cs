/*
 * Builds the materials estimate summary. For each category of the summary mode it adds one
 * MaterialGroup block, works out each option's quantity from the scene's wall, window and door
 * nodes and from room data through configurable formulas, and turns that quantity into material
 * and labor costs. Those costs come from the option's setting groups and the user's saved summary
 * configuration. Each cell is filled with formatted text and a grand total is shown. The same
 * quantity and cost steps also feed a bill-of-materials list built on demand. Awake must run
 * before any row is built, because the cost methods read the setting items it loads.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using FendaTo.Framework;
using Bubbles_ME;
using Bubbles_ME_Data;
using Newtonsoft.Json;
using UnityEngine;
using static Estimates.EstimateData;
using UnityExtensionMethods;

namespace Estimates
{
    /// <summary>
    /// Summary panel component: one instance owns the Content container and rebuilds every row
    /// inside it on refresh.
    /// </summary>
    public class EstimateMaterials : MyMonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI Name;
        /// <summary>
        /// Prefab instantiated once per summary category; its GetComponent&lt;MaterialGroup&gt;()
        /// result is used without a null check, so the prefab must carry that component.
        /// </summary>
        [SerializeField]
        GameObject MaterialGroup;
        [SerializeField]
        Transform Content;
        [SerializeField]
        TMP_Text TotalCostGUI;

        /// <summary>
        /// Setting-item descriptors looked up once in Awake; CalculateCost, GetQtyDistribution and
        /// GetOptionSettingsGroup read their ids, units, formulaId and parentIds, so they are null
        /// until Awake has run.
        /// </summary>
        SummaryOptionSettingItem _distSetting;
        SummaryOptionSettingItem _qtyLFSetting;
        SummaryOptionSettingItem _qtySQFTSetting;
        SummaryOptionSettingItem _qtyUnitsSetting;
        SummaryOptionSettingItem _materialPriceSetting;
        SummaryOptionSettingItem _laborCostSetting;
        SummaryOptionSettingItem _skuSetting;

        Dictionary<string, CategoryData> summaryCategories;
        /// <summary>
        /// Lazily resolved on first read and then kept for the component's lifetime, so a change of
        /// summary mode after that first read is not picked up by later refreshes.
        /// </summary>
        Dictionary<string, CategoryData> SummaryCategories
        {
            get
            {
                if (summaryCategories == null)
                {
                    string modeId = EstimateData.GetSummaryModeId();
                    summaryCategories = EstimateData.GetModeCategoriesById(modeId);
                }
                return summaryCategories;
            }
        }
        

        void Awake()
        {
            base.Awake();

            // Any "RefreshEstimationsSummaryPage" message rebuilds the whole panel through
            // RefreshEstimations.
            aja.AddMessageListener(RefreshEstimations, "RefreshEstimationsSummaryPage");

            _distSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Distribution);
            _qtyLFSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Qty_lf);
            _qtySQFTSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Qty_sqft);
            _qtyUnitsSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Qty_units);
            _materialPriceSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Materials_Price);
            _laborCostSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.Labor_Price);
            _skuSetting = EstimateData.GetSummaryOptionSettingItemData(eEstimateOptionSetting.SKU);
        }

        void Start()
        {
            // The panel heading shows the name of the user's current floor node.
            Name.text = RestIntegration.UserData.CurrentFloorNode.name;

            // Paired with OnClose, which sends the same message with true when the panel is
            // dismissed.
            aja.SendMessage("ShowVersionNumber", "", "", false);
            CreateRows();
        }

        void RefreshEstimations(string filter, params object[] p)
        {
            // Old rows are destroyed before rebuilding; without this each refresh would append a
            // second copy of every category block.
            UnityExtensionMethods.UnityExtensionMethods.DestroyAllChildren(Content);
            CreateRows();
        }

        /// <summary>
        /// Builds one block per category and one row per option, filling each attribute cell, then
        /// writes the sum of all option totals. Being async void, it yields while room quantities
        /// are awaited, and callers cannot await its completion.
        /// </summary>
        public async void CreateRows()
        {
            // Saved per-option summary settings; GetSettingValue tolerates a null result and falls
            // back to defaults.
            SummaryAttributes summaryAttributes = EstimateSummarySetting.LoadOptionSettings();
            float totalCost = 0;
            foreach(var summaryCategory in SummaryCategories)
            {
                GameObject go = Instantiate(MaterialGroup, Content);
                MaterialGroup groupFrame = go.GetComponent<MaterialGroup>();
                // Returned rows are keyed by option id and are filled in below by attribute.
                Dictionary<string, MaterialGroupItem> items = groupFrame.Init(summaryCategory.Value, summaryCategory.Value.name);

                Dictionary<string, OptionData> options = EstimateData.GetModeCategoryOptionById(summaryCategory.Key);
                // The attribute set decides which cells are computed for this category's options.
                Dictionary<string, SummaryCategoryAttribute> categoryAttributes = EstimateData.GetSummaryCategoryAttrubutesbyCategoryId(summaryCategory.Key);
                
                foreach(var option in options)
                {
                    // Reset for each option, so a cost never uses the quantity or subtotal of the
                    // previous option.
                    float totalQty = 0;
                    float optionTotalCost = 0;

                    foreach (var attribute in categoryAttributes)
                    {
                        float value = 0;
                        // Results depend on the enumeration order of categoryAttributes. Material
                        // and labor cost read totalQty, so if they come before Quantity they are
                        // computed from 0. TotalCost only shows the costs added earlier in the
                        // loop.
                        switch(EstimateData.GetOptionAttribute(attribute.Key))
                        {
                            case eEstimateSummaryOptionAttribute.Quantity:
                                totalQty = await CalculateAllCategoryQuantities(option.Value);
                                value = totalQty;
                                break;
                            // Any attribute without a case still gets a cell, showing zero.
                            default:
                                value = 0;
                                break;
                            case eEstimateSummaryOptionAttribute.Material_Cost:
                                float materialCost = CalculateMaterialCost(summaryCategory.Key, option.Key, totalQty, summaryAttributes);
                                value = materialCost;
                                optionTotalCost += materialCost;
                                break;
                            case eEstimateSummaryOptionAttribute.Labor_Cost:
                                float laborCost = CalculateLaborCost(summaryCategory.Key, option.Key, totalQty, summaryAttributes);
                                value = laborCost;
                                optionTotalCost += laborCost;
                                break;
                            case eEstimateSummaryOptionAttribute.TotalCost:
                                value = optionTotalCost;
                                break;
                        }

                        string stringValue;
                        // Currency attributes use the culture's currency format; otherwise two
                        // decimals, with the option's units appended when it has any, e.g. 12.5
                        // with units "lf" becomes "12.50 lf".
                        if (attribute.Value.isCurrency)
                        {
                            stringValue = value.ToString("C");
                        }
                        else if(!string.IsNullOrEmpty(option.Value.units))
                        {
                            stringValue = value.ToString("N2") + " " + option.Value.units;
                        }
                        else
                        {
                            stringValue = value.ToString("N2");
                        }
                        // MaterialGroup.CreateItems keys its rows with the same
                        // GetModeCategoryOptionById lookup; an option missing from items throws
                        // KeyNotFoundException.
                        items[option.Key].SetTextField(EstimateData.GetOptionAttribute(attribute.Key), stringValue);
                    }

                    // Only material and labor costs reach the grand total; the TotalCost cell is
                    // display only.
                    totalCost += optionTotalCost;
                }                
            }

            TotalCostGUI.text = totalCost.ToString("C");
        }

        /// <summary>
        /// Calculates the total qty for every valid node that uses the parameter option.
        /// </summary>
        /// <param name="option">The option that is being used to calculate the total qty.</param>
        /// <returns></returns>
        async Task<float> CalculateAllCategoryQuantities(OptionData option)
        {
            float totalQty = 0;
            // Both the parsed formula and its metadata (constants, variable categories) are shared
            // by every node evaluated for this option.
            Formula formula = EstimateData.GetFormula(option.formulaId);
            FormulaData formulaData = EstimateData.GetFormulaData(option.formulaId);
            // An option can belong to several categories, and each contributes its own quantity to
            // the sum.
            Dictionary<string, CategoryData> categories = EstimateData.GetAllCategoriesByOptionId(option.id);

            foreach (var category in categories)
            {
                // Categories without parent ids contribute nothing.
                if(category.Value.parentIds != null)
                {
                    foreach (string parentId in category.Value.parentIds)
                    {
                        // Only Walls and Room parents produce quantities; any other mode adds
                        // nothing. A category listing two Walls parents would count its walls
                        // twice.
                        eEstimateModes mode = EstimateData.GetMode(parentId);
                        switch (mode)
                        {
                            case eEstimateModes.Walls:
                                totalQty += CalculateWallRelatedQuantities(option.id, category.Key, formulaData, formula);
                                break;
                            case eEstimateModes.Room:
                                totalQty += await CalculateRoomRelatedQuantities(option.id, category.Key, formulaData, formula);
                                break;
                        }
                    }
                }
            }

            return totalQty;
        }

        /// <summary>
        /// Sums the formula over every wall, window and door node. Walls use their own saved
        /// settings; windows and doors use the settings of the wall they are snapped to.
        /// </summary>
        float CalculateWallRelatedQuantities(string optionId, string categoryId, FormulaData formulaData, Formula formula)
        {
            float totalQty = 0;

            // Reads the static BaseNodes collection, so the result reflects whatever nodes exist
            // in the scene when it runs.
            IEnumerable<BaseNodeController> wallEndNodes = BaseNodeController.BaseNodes.Where(x => x.TemplateName == "Wall" || x.TemplateName == "Window" || x.TemplateName == "Door");
            foreach (var asset in wallEndNodes)
            {
                float qty = 0;
                switch (asset.TemplateName)
                {
                    case "Wall":
                        {
                            // The "Settings" property holds JSON EstimateAttributes; an empty
                            // string leaves attributes null, which later means default options for
                            // every category.
                            string assetAttributeStr = asset.GetObjectProperty<string>("Settings");
                            EstimateAttributes attributes = null;
                            if (!string.IsNullOrEmpty(assetAttributeStr))
                            {
                                attributes = JsonConvert.DeserializeObject<EstimateAttributes>(assetAttributeStr);
                            }
                            qty = CalculateOptionFormulaWithWallData(optionId, categoryId, attributes, formulaData, formula, asset);
                            break;
                        }
                    case "Window":
                        {
                            // An opening not snapped to a wall has no wall settings to read;
                            // continue skips it for the whole foreach, not just the switch.
                            if (asset.SnappedParent == null)
                            {
                                continue;
                            }

                            BaseNodeController wall = asset.SnappedParent;

                            string wallAttributesStr = wall.GetObjectProperty<string>("Settings");
                            EstimateAttributes wallAttributes = null;
                            if (!string.IsNullOrEmpty(wallAttributesStr))
                            {
                                wallAttributes = JsonConvert.DeserializeObject<EstimateAttributes>(wallAttributesStr);
                            }

                            qty = CalculateOptionFormulaWithWindowOrDoorData(optionId, categoryId, wallAttributes, formulaData, formula, asset, wall);
                            break;
                        }
                    case "Door":
                        {
                            if (asset.SnappedParent == null)
                            {
                                continue;
                            }

                            BaseNodeController wall = asset.SnappedParent;

                            string wallAttributesStr = wall.GetObjectProperty<string>("Settings");
                            EstimateAttributes wallAttributes = null;
                            if (!string.IsNullOrEmpty(wallAttributesStr))
                            {
                                wallAttributes = JsonConvert.DeserializeObject<EstimateAttributes>(wallAttributesStr);
                            }

                            qty = CalculateOptionFormulaWithWindowOrDoorData(optionId, categoryId, wallAttributes, formulaData, formula, asset, wall);
                            break;
                        }
                }

                totalQty += qty;
            }

            return totalQty;
        }

        /// <summary>
        /// Recomputes room geometry, then sums the formula over every room whose selected option
        /// for this category is optionId.
        /// </summary>
        async Task<float> CalculateRoomRelatedQuantities(string optionId, string categoryId, FormulaData formulaData, Formula formula)
        {
            try
            {
                // Awaited on every call, so each option with a Room parent triggers its own room
                // update.
                await RoomsFactory.Instance.UpdateRooms();
            }
            catch(OperationCanceledException)
            {
                // A cancelled update counts as zero quantity instead of failing the summary; any
                // other exception propagates to the caller.
                Debug.LogWarning("Rooms update task cancelled.");
                return 0;
            }
            catch(Exception ex)
            {
                throw ex;
            }

            // With no Room entry there are no rooms to measure, so the quantity is zero.
            if (!RestIntegration.UserData.MENodes.ContainsKey(RestIntegration.NodeType.Room))
            {
                return 0;
            }

            float totalQty = 0;
            // ToList takes a snapshot so the loop reads a fixed set of room nodes.
            foreach(var asset in RestIntegration.UserData.MENodes[RestIntegration.NodeType.Room].Values.ToList())
            {
                EstimateAttributes attributes = null;
                if(!string.IsNullOrEmpty(asset.attributesString))
                {
                    attributes = JsonConvert.DeserializeObject<EstimateAttributes>(asset.attributesString);
                }

                // A room's saved estimate_config choice overrides the category default; rooms that
                // chose another option add nothing.
                string selectedId = EstimateData.GetDefaultOptionId(categoryId);
                if (attributes != null && attributes.estimate_config.ContainsKey(categoryId))
                {
                    selectedId = attributes.estimate_config[categoryId];
                }
                
                if(optionId != selectedId)
                {
                    continue;
                }

                float sqft = asset.RoomData.GetRoomAreaInFt();


                Dictionary<string, float> variables = GenerateVariablesDict(formulaData, attributes);
                // Dictionary.Add throws if a variable category or a constant already uses the name
                // room_area, and the same holds for every name added to these dictionaries below.
                variables.Add("room_area", sqft);

                if(formulaData.constants != null)
                {
                    foreach(var constant in formulaData.constants)
                    {
                        variables.Add(constant.Key, constant.Value);
                    }
                }

                // The formula receives the category variables, room_area from GetRoomAreaInFt and
                // the formula constants.
                float qty = formula.Solve(variables);

                totalQty += qty;
            }
            
            return totalQty;
        }

        /// <summary>
        /// Returns the formula result for one wall, or 0 when the wall's selected option for this
        /// category is not optionId.
        /// </summary>
        float CalculateOptionFormulaWithWallData(string optionId, string categoryId, EstimateAttributes attributes, FormulaData formulaData, Formula formula, BaseNodeController asset)
        {
            float qty = 0;
            string selectedOptionId = EstimateData.GetDefaultOptionId(categoryId);
            if (attributes != null && attributes.estimate_config.ContainsKey(categoryId))
            {
                selectedOptionId = attributes.estimate_config[categoryId];
            }

            if(selectedOptionId != optionId)
            {
                return 0;
            }

            Dictionary<string, float> variables = GenerateVariablesDict(formulaData, attributes);

            // localScale x and y are taken as the wall's length and height and passed through
            // MEData.ConvertMeterToInch.
            variables.Add("wall_length", MEData.ConvertMeterToInch(asset.transform.localScale.x));
            variables.Add("wall_height", MEData.ConvertMeterToInch(asset.transform.localScale.y));

            // The flags let one formula serve walls, doors and windows; exactly one of them is 1.
            variables.Add("is_wall", 1);
            variables.Add("is_door", 0);
            variables.Add("is_window", 0);

            if (formulaData.constants != null)
            {
                foreach (var constant in formulaData.constants)
                {
                    variables.Add(constant.Key, constant.Value);
                }
            }
            qty = formula.Solve(variables);
        
            return qty;
        }

        /// <summary>
        /// An opening matches optionId in two ways: as the header lumber chosen from its span, or
        /// through the snapped wall's selected option. Each way fills only its own variables, and
        /// the rest are zero.
        /// </summary>
        float CalculateOptionFormulaWithWindowOrDoorData(string optionId, string categoryId, EstimateAttributes attributes, FormulaData formulaData, Formula formula, BaseNodeController asset, BaseNodeController snappedWall)
        {
            float qty = 0;
            string selectedOptionId = EstimateData.GetDefaultOptionId(categoryId);
            if (attributes != null && attributes.estimate_config.ContainsKey(categoryId))
            {
                selectedOptionId = attributes.estimate_config[categoryId];
            }

            // Width comes from localScale.x; spanInInches2 keeps a copy that is used as
            // window_footer.
            float spanInInches = MEData.ConvertMeterToInch(asset.transform.localScale.x);
            float spanInInches2 = spanInInches;
            float headerSpanInInches;

            // The header lumber id depends only on span, with different thresholds for doors and
            // windows.
            string firstColLumberId = asset.TemplateName == "Door" ? GetDoorSpanHeaderLumberId(spanInInches) : GetWindowSpanHeaderLumberId(spanInInches);

            // The wall's selected option for this category, or the category default when the wall
            // has no saved choice.
            string secondColLumberId = selectedOptionId;

            // Neither way matches, so this opening adds no quantity for the option.
            if(firstColLumberId != optionId && secondColLumberId != optionId)
            {
                return 0;
            }

            float wallHeightInInches;
            // Only the wall-selection way contributes wall height.
            if (secondColLumberId == optionId)
            {
                wallHeightInInches = MEData.ConvertMeterToInch(snappedWall.transform.localScale.y);
            }
            else
            {
                wallHeightInInches = 0;
            }

            // Example: a window whose header is optionId but whose wall selects another option
            // gets wall_height 0 and window_span, window_header and window_footer equal to its
            // width. In the opposite case all three are 0.
            if(firstColLumberId == optionId)
            {
                headerSpanInInches = spanInInches;
            }
            else
            {
                spanInInches = 0;
                headerSpanInInches = 0;
                spanInInches2 = 0;
            }

            // Opening height is passed in every case, whichever way matched.
            float heightInInches = MEData.ConvertMeterToInch(asset.transform.localScale.y);

            Dictionary<string, float> variables = GenerateVariablesDict(formulaData, attributes);

            variables.Add("wall_height", wallHeightInInches);

            // Callers only pass Door or Window nodes, so one of these branches always adds the
            // opening variables and flags.
            if (asset.TemplateName == "Door")
            {
                variables.Add("door_span", spanInInches);
                variables.Add("door_height", heightInInches);
                variables.Add("door_header", headerSpanInInches);

                variables.Add("is_wall", 0);
                variables.Add("is_door", 1);
                variables.Add("is_window", 0);
            }
            else if (asset.TemplateName == "Window")
            {
                variables.Add("window_span", spanInInches);
                variables.Add("window_height", heightInInches);
                variables.Add("window_header", headerSpanInInches);
                variables.Add("window_footer", spanInInches2);

                variables.Add("is_wall", 0);
                variables.Add("is_door", 0);
                variables.Add("is_window", 1);
            }

            if (formulaData.constants != null)
            {
                foreach (var constant in formulaData.constants)
                {
                    variables.Add(constant.Key, constant.Value);
                }
            }
            qty = formula.Solve(variables);

            return qty;
        }
        
        /// <summary>
        /// Material cost uses the quantity-units setting formula together with the materials price
        /// setting.
        /// </summary>
        float CalculateMaterialCost(string categoryId, string optionId, float totalQty, SummaryAttributes summaryAttributes)
        {
            float price = CalculateCost(optionId, _qtyUnitsSetting, _materialPriceSetting, totalQty, summaryAttributes);

            return price;
        }

        /// <summary>
        /// Labor uses the linear-foot setting when its parentIds list the category, otherwise the
        /// square-foot setting. A category in neither gets no labor cost.
        /// </summary>
        float CalculateLaborCost(string categoryId, string optionId, float totalQty, SummaryAttributes summaryAttributes)
        {
            if (_qtyLFSetting.parentIds.Contains(categoryId))
            {
                return CalculateCost(optionId, _qtyLFSetting, _laborCostSetting, totalQty, summaryAttributes);
            }
            else if (_qtySQFTSetting.parentIds.Contains(categoryId))
            {
                return CalculateCost(optionId, _qtySQFTSetting, _laborCostSetting, totalQty, summaryAttributes);
            }

            return 0;
        }
        
        /// <summary>
        /// Sums units times price over the option's base setting groups, meaning those without
        /// customSettingItemChanges. Each group receives its percentage share of totalQty through
        /// the distribution setting.
        /// </summary>
        float CalculateCost(string optionId, SummaryOptionSettingItem settingItem, SummaryOptionSettingItem priceSettingData, float totalQty, SummaryAttributes summaryAttributes)
        {
            float totalCost = 0;
            Dictionary<string, SummaryOptionSettingGroup> settingGroups = EstimateData.GetSettingGroupbyOptionId(optionId);
            // contentType like "Decimal_0" sets decimalsInResult to 0, which makes
            // GetCostFromFormula round up. A missing suffix or no "Decimal" keeps 1, and a
            // non-numeric suffix makes int.Parse throw.
            int decimalsInResult = 1;

            if (settingItem.contentType.Contains("Decimal"))
            {
                string[] settingTypes = settingItem.contentType.Split('_');
                if (settingTypes.Length > 1 && !string.IsNullOrEmpty(settingTypes[1]))
                {
                    decimalsInResult = int.Parse(settingTypes[1]);
                }
            }
  
            // Counted first because the default even split in GetQtyDistribution needs the number
            // of base groups.
            int baseSettingGroupCount = 0;
            foreach (var settingGroup in settingGroups)
            {
                if (settingGroup.Value.customSettingItemChanges == null || settingGroup.Value.customSettingItemChanges.Count == 0)
                {
                    baseSettingGroupCount++;
                }
            }

            FormulaData formulaData = EstimateData.GetFormulaData(settingItem.formulaId);
            Formula formula = EstimateData.GetFormula(settingItem.formulaId);

            int currentIdx = 0;
            foreach (var settingGroup in settingGroups)
            {
                string settingData = GetSettingValue(summaryAttributes, optionId, settingGroup.Value, settingItem.id);
                settingData = EstimationsHelper.RemoveZeroWidthCharacters(settingData);

                if (!string.IsNullOrEmpty(settingItem.units))
                {
                    settingData = settingData.Replace(settingItem.units, "");
                }

                // Custom groups are skipped here and do not advance currentIdx, so the base groups
                // are indexed 0..baseSettingGroupCount-1.
                if (settingGroup.Value.customSettingItemChanges == null || settingGroup.Value.customSettingItemChanges.Count == 0)
                {
                    float qtyDist = GetQtyDistribution(currentIdx, baseSettingGroupCount, optionId, summaryAttributes, settingGroup.Value);
                    // Units for this group come from the setting's formula with the group's share,
                    // the total quantity and the group's unit size.
                    float productUnitCost = GetCostFromFormula(formulaData, formula, qtyDist, totalQty, settingGroup.Value.unitValue, decimalsInResult);
                    string materialPricestr = GetSettingValue(summaryAttributes, optionId, settingGroup.Value, priceSettingData.id);
                    materialPricestr = EstimationsHelper.RemoveZeroWidthCharacters(materialPricestr);
                    // float.Parse uses the current culture and throws on an empty or non-numeric
                    // stored price; the default price is "0".
                    float productMaterialPrice = float.Parse(materialPricestr);
                    totalCost += productUnitCost * productMaterialPrice;

                    currentIdx++;
                }
            }

            return totalCost;
        }

        /// <summary>
        /// Returns this group's percentage of the total quantity: the saved distribution value, or
        /// an even integer split across base groups.
        /// </summary>
        float GetQtyDistribution(int currentIdx, int baseSettingGroupCount, string optionId, SummaryAttributes summaryAttributes, SummaryOptionSettingGroup settingGroup)
        {
            string settingStr = GetSettingValue(summaryAttributes, optionId, settingGroup, _distSetting.id);

            float retVal;
            if (string.IsNullOrEmpty(settingStr))
            {
                // RoundToInt returns an int, so dividing by 100 truncates. Example with 3 groups:
                // 10000/3 rounds to 3333, which becomes 33.
                retVal = Mathf.RoundToInt(10000F / baseSettingGroupCount) / 100;
                if (currentIdx == baseSettingGroupCount - 1)
                {
                    // The last group absorbs the remainder so shares sum to 100. With 3 groups:
                    // 33, 33, 34. With 7: each 14, and the last gets 14 + 100 - 98 = 16.
                    retVal += 100 - retVal * baseSettingGroupCount;
                }
            }
            else
            {
                settingStr = EstimationsHelper.RemoveZeroWidthCharacters(settingStr);
                if (!string.IsNullOrEmpty(_distSetting.units))
                {
                    settingStr = settingStr.Replace(_distSetting.units, "");
                }

                // A saved value is parsed after zero-width characters and the setting's unit text
                // are stripped.
                retVal = float.Parse(settingStr);
            }

            return retVal;
        }

        /// <summary>
        /// Evaluates a setting formula over a group's share, the total quantity and the unit size,
        /// plus constants.
        /// </summary>
        float GetCostFromFormula(FormulaData formulaData, Formula formula, float qtyDist, float totalQty, float unitSize, int decimalsInResult)
        {
            Dictionary<string, float> variables = new Dictionary<string, float>
            {
                { "distribution", qtyDist},
                { "total_quantity", totalQty },
                { "unit_size", unitSize},
            };

            if (formulaData.constants != null)
            {
                foreach (var constant in formulaData.constants)
                {
                    variables.Add(constant.Key, constant.Value);
                }
            }

            float retVal = formula.Solve(variables);

            // Zero decimals rounds up to whole units, e.g. 12.2 becomes 13; any other value is
            // returned unrounded.
            if (decimalsInResult == 0)
            {
                retVal = Mathf.Ceil(retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Same contentType rule as in CalculateCost: "Decimal_N" gives N, anything else gives 1.
        /// </summary>
        int GetDecimalsInResult(SummaryOptionSettingItem settingItem)
        {
            int decimalsInResult = 1;
            if (settingItem.contentType.Contains("Decimal"))
            {
                string[] settingTypes = settingItem.contentType.Split('_');
                if (settingTypes.Length > 1 && !string.IsNullOrEmpty(settingTypes[1]))
                {
                    decimalsInResult = int.Parse(settingTypes[1]);
                }
            }

            return decimalsInResult;
        }

        /// <summary>
        /// Maps each formula variable name to the unitValue of the option chosen for its category,
        /// taken from saved attributes or else the category default.
        /// </summary>
        Dictionary<string, float> GenerateVariablesDict(FormulaData formulaData, EstimateAttributes savedAttributes)
        {
            Dictionary<string, float> variables = new Dictionary<string, float>();

            if(formulaData.variablesCategoryIds == null || formulaData.variablesCategoryIds.Count == 0)
            {
                return variables;
            }

            foreach(var category in formulaData.variablesCategoryIds)
            {
                string id;
                // Keys of variablesCategoryIds are variable names and values are category ids.
                if(savedAttributes == null || !savedAttributes.estimate_config.ContainsKey(category.Value))
                {
                    id = EstimateData.GetDefaultOptionId(category.Value);
                }
                else
                {
                    id = savedAttributes.estimate_config[category.Value];
                }
                
                float val = EstimateData.GetOptionData(id).unitValue;

                variables.Add(category.Key, val);
            }

            return variables;
        }

        /// <summary>
        /// Looks up SummaryConfig[optionId][groupId][settingItemId] and falls back to a per-setting
        /// default when any level is missing.
        /// </summary>
        string GetSettingValue(SummaryAttributes summaryAttributes, string optionId, SummaryOptionSettingGroup settingGroup, string settingItemId)
        {
            string data = "";

            Dictionary<string, Dictionary<string, string>> settingItemDict = null;
            // A null summaryAttributes or SummaryConfig is treated the same as an absent entry.
            if (summaryAttributes != null &&
                summaryAttributes.SummaryConfig != null && 
                summaryAttributes.SummaryConfig.ContainsKey(optionId))
            {
                settingItemDict = summaryAttributes.SummaryConfig[optionId];
            }

            if (settingItemDict != null && settingItemDict.ContainsKey(settingGroup.id) &&
                settingItemDict[settingGroup.id].ContainsKey(settingItemId))
            {
                data = settingItemDict[settingGroup.id][settingItemId];
            }
            else
            {
                // Fallbacks: material price "0", labor price the group's defaultLaborCost as text,
                // and an empty string for any other setting.
                eEstimateOptionSetting itemTarget = EstimateData.GetOptionSetting(settingItemId);
                switch (itemTarget)
                {
                    case eEstimateOptionSetting.Materials_Price:
                        data = "0";
                        break;
                    case eEstimateOptionSetting.Labor_Price:
                        // Formatted with the current culture, which is also what the later
                        // float.Parse uses.
                        data = settingGroup.defaultLaborCost.ToString();
                        break;
                    default:
                        data = "";
                        break;
                }
            }

            return data;
        }
        
        /// <summary>
        /// Closes the Materials popup and restores the version number hidden in Start.
        /// </summary>
        public void OnClose()
        {
            aja.SendMessage("HidePopup", "", "", "Materials");
            aja.SendMessage("ShowVersionNumber", "", "", true);
        }
        
        /// <summary>
        /// Computes the bill-of-materials rows and then opens the BillOfMaterials popup with them.
        /// </summary>
        public async void OpenBillOfMaterials()
        {
            List<BillOfMatsGroup.ItemGroupData> groupDataList = await GetGroupDataList();
            aja.SendMessage("ShowPopup", "BillOfMaterials", groupDataList);
        }
        
        /// <summary>
        /// Walks the same categories and options as CreateRows, recomputing quantities, and
        /// collects one row per setting group that yields a priced item.
        /// </summary>
        async Task<List<BillOfMatsGroup.ItemGroupData>> GetGroupDataList()
        {
            List<BillOfMatsGroup.ItemGroupData> retVal = new List<BillOfMatsGroup.ItemGroupData>();

            SummaryAttributes summaryAttributes = EstimateSummarySetting.LoadOptionSettings();
            foreach (var summaryCategory in SummaryCategories)
            {
                Dictionary<string, OptionData> options = EstimateData.GetModeCategoryOptionById(summaryCategory.Key);
                foreach (var option in options)
                {
                    // Awaits the same quantity calculation as the summary, including a room update
                    // for room-parented categories.
                    float totalQty = await CalculateAllCategoryQuantities(option.Value);
                                
                    Dictionary<string, SummaryOptionSettingGroup> settingGroups = EstimateData.GetSettingGroupbyOptionId(option.Key);

                    int baseSettingGroupCount = 0;
                    foreach (var settingGroup in settingGroups)
                    {
                        if (settingGroup.Value.customSettingItemChanges == null || settingGroup.Value.customSettingItemChanges.Count == 0)
                        {
                            baseSettingGroupCount++;
                        }
                    }

                    // currentIdx advances for every setting group here, not only base groups.
                    int currentIdx = 0;
                    foreach (var settingGroup in settingGroups)
                    {
                        BillOfMatsGroup.ItemGroupData itemGroupData = GetOptionSettingsGroup(currentIdx, baseSettingGroupCount, 
                            summaryCategory.Value, option.Key, totalQty, settingGroup.Value, summaryAttributes);

                        // Groups that return null produce no row.
                        if (itemGroupData != null)
                        {
                            retVal.Add(itemGroupData);
                        }

                        currentIdx++;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds one bill row for a base setting group with a SKU, or returns null when the group
        /// has no SKU, is custom, fits neither unit setting, has a zero share or has a zero
        /// material cost.
        /// </summary>
        BillOfMatsGroup.ItemGroupData GetOptionSettingsGroup(int currentIdx, int baseSettingGroupCount, CategoryData category, string optionId, float totalQty, 
            SummaryOptionSettingGroup settingGroup, SummaryAttributes summaryAttributes)
        {
            string skuId = GetSettingValue(summaryAttributes, optionId, settingGroup, _skuSetting.id);
            if (string.IsNullOrEmpty(skuId))
            {
                return null;   
            }
            if (settingGroup.customSettingItemChanges != null && settingGroup.customSettingItemChanges.Count != 0)
            {
                //adding extra check for custom settings for sanity sake
                return null;
            }

            SummaryOptionSettingItem unitSetting;            
            string unitLabel;
            // Linear-foot categories are counted in boards and square-foot categories in sheets.
            if (_qtyLFSetting.parentIds.Contains(category.id))
            {
                unitSetting = _qtyLFSetting;
                unitLabel = "boards";
            }
            else if (_qtySQFTSetting.parentIds.Contains(category.id))
            {
                unitSetting = _qtySQFTSetting;
                unitLabel = "sheets";
            }
            else
            {
                return null;
            }

            string settingDataStr = GetSettingValue(summaryAttributes, optionId, settingGroup, _qtyUnitsSetting.id);
            settingDataStr = EstimationsHelper.RemoveZeroWidthCharacters(settingDataStr);

            if (!string.IsNullOrEmpty(_qtyUnitsSetting.units))
            {
                settingDataStr = settingDataStr.Replace(_qtyUnitsSetting.units, "");
            }

            float qtyDist = GetQtyDistribution(currentIdx, baseSettingGroupCount, optionId, summaryAttributes, settingGroup);

            string qtyUnitsStr = GetSettingValue(summaryAttributes, optionId, settingGroup, _qtyUnitsSetting.id);
            qtyUnitsStr = EstimationsHelper.RemoveZeroWidthCharacters(qtyUnitsStr);
            if (!string.IsNullOrEmpty(_qtyUnitsSetting.units))
            {
                qtyUnitsStr = qtyUnitsStr.Replace(_qtyUnitsSetting.units, "");
            }
            float qtyUnits = GetQtyDistribution(currentIdx, baseSettingGroupCount, optionId, summaryAttributes, settingGroup);

            // A group with a zero share gets no row.
            if (qtyUnits == 0)
            {
                return null;
            }

            FormulaData qtyUnitsFormulaData = EstimateData.GetFormulaData(_qtyUnitsSetting.formulaId);
            Formula qtyUnitsFormula = EstimateData.GetFormula(_qtyUnitsSetting.formulaId);
            int qtyUnitsDecimalsInResult = GetDecimalsInResult(_qtyUnitsSetting);
            // The material count uses the quantity-units formula and its decimals rule, so
            // "Decimal_0" yields whole units.
            float material = GetCostFromFormula(qtyUnitsFormulaData, qtyUnitsFormula, qtyUnits, totalQty, settingGroup.unitValue, qtyUnitsDecimalsInResult);

            string materialPricestr = GetSettingValue(summaryAttributes, optionId, settingGroup, _materialPriceSetting.id);
            materialPricestr = EstimationsHelper.RemoveZeroWidthCharacters(materialPricestr);
            // Throws on an empty or non-numeric saved price, as in CalculateCost.
            float materialPrice = float.Parse(materialPricestr);
            float materialCost = material * materialPrice;

            FormulaData unitSettingFormulaData = EstimateData.GetFormulaData(unitSetting.formulaId);
            Formula unitSettingFormula = EstimateData.GetFormula(unitSetting.formulaId);
            int unitSettingDecimalsInResult = GetDecimalsInResult(unitSetting);
            // Labor quantity uses the linear-foot or square-foot formula chosen above with the
            // group's distribution.
            float labor = GetCostFromFormula(unitSettingFormulaData, unitSettingFormula, qtyDist, totalQty, settingGroup.unitValue, unitSettingDecimalsInResult);

            string laborCostStr = GetSettingValue(summaryAttributes, optionId, settingGroup, _laborCostSetting.id);
            laborCostStr = EstimationsHelper.RemoveZeroWidthCharacters(laborCostStr);
            float laborPrice = float.Parse(laborCostStr);
            float laborCost = labor * laborPrice;

            float totalCost = materialCost + laborCost;
            // Rows with no material cost are dropped even when they carry labor cost.
            if (materialCost == 0) 
            {
                return null;
            }

            SummaryModeAttributeSettingGroupSKU skuAttributes = EstimateData.GetSummaryModeAttributeSettingGroupSKUData(skuId);

            // Numeric fields are preformatted text: quantity without decimals and money values
            // with two decimals.
            return new BillOfMatsGroup.ItemGroupData
            {
                Category = category.name,
                SubCategory = settingGroup.name,
                SKU = skuAttributes.SKUId,
                Product = skuAttributes.name,
                Qty = material.ToString("N0"),
                QtyUnits = unitLabel,
                UnitCost = materialPrice.ToString("N2"),
                MaterialCost = materialCost.ToString("N2"),
                LaborCost = laborCost.ToString("N2"),
                TotalCost = totalCost.ToString("N2"),
            };
        }

        /// <summary>
        /// Window header by span in inches: up to 36 gives _2x4, above 36 up to 48 gives _2x6, and
        /// above 48 gives _2x8. For example, 40 inches selects _2x6.
        /// </summary>
        string GetWindowSpanHeaderLumberId(float span)
        {
            if(span > 36 && span <= 48)
            {
                return EstimateData.GetOptionId(eEstimateOption._2x6);
            }
            if(span > 48)
            {
                return EstimateData.GetOptionId(eEstimateOption._2x8);
            }
            else
            {
                return EstimateData.GetOptionId(eEstimateOption._2x4);
            }            
        }

        /// <summary>
        /// Door header by span in inches with wider bands than windows: up to 36, above 36 up to
        /// 60, and above 60. A 54-inch door stays in the middle band, while a 54-inch window goes
        /// to the top band.
        /// </summary>
        string GetDoorSpanHeaderLumberId(float span)
        {
            string id = "0fcf2471-02a2-4d31-8848-b64948868f3e";//2x4
            if (span > 36 && span <= 60)
            {
                //2X6
                id = "2ec8eee6-0a37-4080-9e67-c2d9acc6b94e";
            }
            else if (span > 60)
            {
                //2X8
                id = "a0c6d053-9726-4b61-beef-d87da701483f";
            }

            return id;
        }
    }
}
