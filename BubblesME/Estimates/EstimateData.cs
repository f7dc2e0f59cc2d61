/*
 * Holds estimate metadata and the current wall and room selection as static state, and translates
 * between metadata id strings and the enums declared at the end of the class. Init turns a
 * MetadataTable into one shared EstimateModels instance of id-keyed dictionaries, builds a Formula
 * for each formula entry and records each category's default option id. The properties, asset
 * type, openings and cable converters add their dictionaries to that same instance, creating and
 * storing it if none exists yet. The getters then read those dictionaries by direct key, by
 * matching a parent id in each entry's parentIds, or through fixed tables that map known ids to
 * enum values. Init must run before any method that uses BaseNodeWalls, DefaultCategoryOptions or
 * Formulas, since those start null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using Bubbles_ME;
using RestIntegration.Metadata;

namespace Estimates
{
    /// <summary>
    /// Every member is static, so all callers share one metadata set and one wall and room
    /// selection.
    /// </summary>
    public static class EstimateData
    {
        /// <summary>
        /// Shared by Init and the properties, asset type, openings and cable converters; it stays
        /// null until one of them runs, and most getters read it without a null check.
        /// </summary>
        private static EstimateModels EstimateModelData;
        /// <summary>
        /// Selected walls keyed by node id, so each node appears at most once; Init replaces it
        /// with an empty dictionary each time it runs.
        /// </summary>
        private static Dictionary<string, BaseNodeController> BaseNodeWalls;
        private static BaseNodeController CurrentDoor;
        private static RoomController RoomController;
        /// <summary>
        /// Set by SetBaseNodeWall; when true, the next ClearSelectedWalls keeps BaseNodeWalls and
        /// only resets this flag to false.
        /// </summary>
        private static bool WallCreated;
        /// <summary>
        /// Reset to false whenever a room is set or cleared; only SetNoRoomDetected can make it
        /// true.
        /// </summary>
        private static bool NoRoomDetected;
        /// <summary>
        /// Category id to that category's non-empty defaultId, filled in Init; categories without a
        /// default are absent, and GetDefaultOptionId then returns an empty string.
        /// </summary>
        private static Dictionary<string, string> DefaultCategoryOptions;
        /// <summary>
        /// Formula id to the Formula built from its full formula text in Init, so GetFormula
        /// returns the same instance on every call.
        /// </summary>
        private static Dictionary<string, Formula> Formulas;
        
        /// <summary>
        /// Fixed map from metadata category ids to enum values; GetCategory indexes it directly and
        /// throws KeyNotFoundException for any other id, because eEstimateCategory has no None
        /// member to fall back to.
        /// </summary>
        private static readonly Dictionary<string, eEstimateCategory> CategoryIds = new Dictionary<string, eEstimateCategory>()
        {
            { "e3ee11ec-f32a-4865-9317-ee9677576930", eEstimateCategory.Lumber },
            { "9fd92d01-4425-422c-82ac-3fcd32f8824b", eEstimateCategory.Drywall },
        };

        /// <summary>
        /// GetMode, like GetOption, GetOptionSetting and GetOptionSettingGroup for their tables,
        /// returns None for an id missing from this fixed table instead of throwing.
        /// </summary>
        private static readonly Dictionary<string, eEstimateModes> ModeIds = new Dictionary<string, eEstimateModes>
        {
        { "20747d4e-5846-4c48-a0a2-b4fac40867ca", eEstimateModes.Walls },
        { "7bdaa990-b65c-4b02-bfd1-79db245b2f44", eEstimateModes.Room },
        { "4037f977-ded6-4175-9320-959760bb5428", eEstimateModes.Summary },
        };

        private static readonly Dictionary<string, eEstimateOption> OptionIds = new Dictionary<string, eEstimateOption>
        {
            { "0fcf2471-02a2-4d31-8848-b64948868f3e", eEstimateOption._2x4 },
            { "2ec8eee6-0a37-4080-9e67-c2d9acc6b94e", eEstimateOption._2x6 },
            { "a0c6d053-9726-4b61-beef-d87da701483f", eEstimateOption._2x8 },
        };

        /// <summary>
        /// GetOptionAttribute indexes this table directly, so an id not listed here throws
        /// KeyNotFoundException rather than giving None.
        /// </summary>
        private static readonly Dictionary<string, eEstimateSummaryOptionAttribute> OptionSummaryAttributeIds =
            new Dictionary<string, eEstimateSummaryOptionAttribute>
            {
                { "d89fb753-67c6-4e7d-b2fd-f7a591243b6d", eEstimateSummaryOptionAttribute.Quantity },
                { "60350f74-16fb-4a8d-87dc-95a60dd5b559", eEstimateSummaryOptionAttribute.Material_Cost },
                { "42846380-c6fa-4513-8ce0-9b76ff937949", eEstimateSummaryOptionAttribute.Labor_Cost },
                { "fd71df1f-6196-4029-bcb8-21d0d726a41e", eEstimateSummaryOptionAttribute.TotalCost },
            };
        
        /// <summary>
        /// GetOptionSettingId searches this table by value; Qty_ea has the same value as Qty_units,
        /// so both resolve to the Qty_units id.
        /// </summary>
        private static readonly Dictionary<string, eEstimateOptionSetting> OptionSettingIds = new Dictionary<string, eEstimateOptionSetting>
        {
            { "b239277b-9ec4-4a06-9ee0-1fb6f3fda30a", eEstimateOptionSetting.Distribution },
            { "fbecb9ee-257a-481e-975c-6a153738b65c", eEstimateOptionSetting.Qty_lf },
            { "95917da5-e488-4fe4-9943-946f69360433", eEstimateOptionSetting.Qty_sqft },
            { "a5df1cbc-b476-4959-937f-0e5275833545", eEstimateOptionSetting.Qty_units },
            { "9cd841b1-f713-44a5-a467-f84d38c3e332", eEstimateOptionSetting.SKU },
            { "19a5c7d8-bae3-4ed8-94fe-27dc1f52d17b", eEstimateOptionSetting.Materials_Price },
            { "03fe7bf8-b1d9-4c0d-a5d3-af6b4191665d", eEstimateOptionSetting.Labor_Price },
        };

        private static readonly Dictionary<string, eEstimateOptionSettingGroup> OptionSettingGroupIds =
            new Dictionary<string, eEstimateOptionSettingGroup>
            {
                {"3e58b57c-8b26-4726-906f-1949f41ac040", eEstimateOptionSettingGroup.Unallocated},
            };

        /// <summary>
        /// Loads the estimate dictionaries and derives the formula and default-option caches from
        /// them; calling it again empties the wall selection but leaves RoomController, WallCreated
        /// and NoRoomDetected as they were.
        /// </summary>
        public static void Init(MetadataTable metaData)
        {
            // The converter reuses an existing shared instance, so dictionaries added earlier by
            // the properties, asset type, openings or cable converters survive this call.
            EstimateModelData = ConvertEstimatesMetadataToDicts(metaData);
            BaseNodeWalls = new Dictionary<string, BaseNodeController>();
            DefaultCategoryOptions = new Dictionary<string, string>();
            Formulas = new Dictionary<string, Formula>();

            if (EstimateModelData?.MaterialEstimationFormulas != null)
            {
                foreach (var formula in EstimateModelData.MaterialEstimationFormulas)
                {
                    // Formulas with an empty id are skipped, so GetFormula on such an id later
                    // throws KeyNotFoundException.
                    if (!string.IsNullOrEmpty(formula.Key))
                    {
                        // Each Formula is created once here and then handed out by GetFormula.
                        // Keys come from a dictionary, so Add never meets a duplicate.
                        var fullformula = formula.Value.GetFullFormula();
                        Formulas.Add(formula.Key, new Formula(fullformula));
                    }
                }
            }

            // Relies on the converter having just filled SettingsModeAttribute; only attributes
            // with a non-empty defaultId become entries.
            foreach (var settingModeAttribute in EstimateModelData.SettingsModeAttribute)
            {
                if (!string.IsNullOrEmpty(settingModeAttribute.Value.defaultId))
                {
                    DefaultCategoryOptions.Add(settingModeAttribute.Key, settingModeAttribute.Value.defaultId);
                }
            }
        }

        /// <summary>
        /// Builds the estimate dictionaries keyed by each item's id, writing into the shared
        /// instance when one exists and into a new one otherwise; Init stores the returned object.
        /// </summary>
        private static EstimateModels ConvertEstimatesMetadataToDicts(MetadataTable metaData)
        {
            EstimateModels temp = null;
        
            if (EstimateModelData == null)
            {
                temp = new EstimateModels();
            }
            else
            {
                temp = EstimateModelData;
            }
        
            // ToDictionary throws ArgumentException when two items share an id and
            // ArgumentNullException when a source list or an id is null; on a reused instance,
            // assignments made before the throw stay in place.
            temp.SettingsMode = metaData.SettingsMode.ToDictionary(item => item.id, item => item);
            temp.SettingsModeAttribute = metaData.SettingsModeAttribute.ToDictionary(item => item.id, item => item);
            temp.SettingsModeAttributeOption = metaData.SettingsModeAttributeOption.ToDictionary(item => item.id, item => item);
            temp.SummaryMode = metaData.SummaryMode.ToDictionary(item => item.id, item => item);
            temp.MaterialEstimationFormulas = metaData.MaterialEstimationFormulas.ToDictionary(item => item.id, item => item);
            temp.SummaryModeAttributeSettingGroup = metaData.SummaryModeAttributeSettingGroup.ToDictionary(item => item.id, item => item);
            temp.SummaryModeAttributeSettingItem = metaData.SummaryModeAttributeSettingItem.ToDictionary(item => item.id, item => item);
            temp.SummaryModeCategoryAttributes = metaData.SummaryModeCategoryAttributes.ToDictionary(item => item.id, item => item);
            temp.SummaryModeAttributeSettingGroupSKUs = metaData.SummaryModeAttributeSettingGroupSKUs.ToDictionary(item => item.id, item => item);

            return temp;
        }

        public static void InitLocalMeta(MetadataLocalTable metaData)
        {
        }

        /// <summary>
        /// Adds the properties dictionaries to the shared instance, creating and storing it first
        /// if nothing has yet; other dictionaries on it are left untouched.
        /// </summary>
        public static EstimateModels ConvertPropertiesTaxonomyToDicts(MetadataTable metaData)
        {
            EstimateModels temp = null;
        
            if (EstimateModelData == null)
            {
                EstimateModelData = new EstimateModels();
                temp = EstimateModelData;
            }
            else
            {
                temp = EstimateModelData;
            }
        
            temp.PropertiesAttributes = metaData.PropertiesModeAttribute.ToDictionary(item => item.id, item => item);
            temp.PropertiesModeAttributeOption = metaData.PropertiesModeAttributeOption.ToDictionary(item => item.id, item => item);
            return temp;
        }

        /// <summary>
        /// Same pattern as the properties converter, setting only AssetTypesAttributes.
        /// </summary>
        public static EstimateModels ConvertAssetTypesTaxonomyToDicts(MetadataTable metaData)
        {
            EstimateModels temp = null;

            if (EstimateModelData == null)
            {
                EstimateModelData = new EstimateModels();
                temp = EstimateModelData;
            }
            else
            {
                temp = EstimateModelData;
            }

            temp.AssetTypesAttributes = metaData.AssetTypeModeAttribute.ToDictionary(item => item.id, item => item);
            return temp;
        }

        /// <summary>
        /// Makes the same assignments as ConvertEstimatesMetadataToDicts; when no shared instance
        /// exists, the new object is only returned to the caller and EstimateModelData stays null.
        /// </summary>
        public static EstimateModels ConvertEstimatesTaxonomyToDicts(MetadataTable metaData)
        {
            EstimateModels temp = null;

            if (EstimateModelData == null)
            {
                temp = new EstimateModels();
            }
            else
            {
                temp = EstimateModelData;
            }
        
            temp.SettingsMode = metaData.SettingsMode.ToDictionary(item => item.id, item => item);
            temp.SettingsModeAttribute = metaData.SettingsModeAttribute.ToDictionary(item => item.id, item => item);
            temp.SettingsModeAttributeOption = metaData.SettingsModeAttributeOption.ToDictionary(item => item.id, item => item);
            temp.SummaryMode = metaData.SummaryMode.ToDictionary(item => item.id, item => item);
            temp.MaterialEstimationFormulas = metaData.MaterialEstimationFormulas.ToDictionary(item => item.id, item => item);
            temp.SummaryModeAttributeSettingGroup = metaData.SummaryModeAttributeSettingGroup.ToDictionary(item => item.id, item => item);
            temp.SummaryModeAttributeSettingItem = metaData.SummaryModeAttributeSettingItem.ToDictionary(item => item.id, item => item);
            temp.SummaryModeCategoryAttributes = metaData.SummaryModeCategoryAttributes.ToDictionary(item => item.id, item => item);
            temp.SummaryModeAttributeSettingGroupSKUs = metaData.SummaryModeAttributeSettingGroupSKUs.ToDictionary(item => item.id, item => item);
        
            return temp;
        }

        /// <summary>
        /// Sets the opening attribute and option dictionaries that the GetOpening methods below
        /// read, creating and storing the shared instance if needed.
        /// </summary>
        public static EstimateModels ConvertOpeningsTaxonomyToDicts(MetadataTable metaData)
        {
            EstimateModels temp = null;

            if (EstimateModelData == null)
            {
                EstimateModelData = new EstimateModels();
                temp = EstimateModelData;
            }
            else
            {
                temp = EstimateModelData;
            }
            
            temp.OpeningsModeAttribute = metaData.OpeningsModeAttribute.ToDictionary(item => item.id, item => item);
            temp.OpeningsModeAttributeOption = metaData.OpeningsModeAttributeOption.ToDictionary(item => item.id, item => item);
            
            return temp;
        }
        /// <summary>
        /// Sets CableAttributes on the shared instance, creating and storing it if needed.
        /// </summary>
        public static EstimateModels ConvertCableTaxonomyToDicts(MetadataTable metaData)
        {
            EstimateModels temp = null;

            if (EstimateModelData == null)
            {
                EstimateModelData = new EstimateModels();
                temp = EstimateModelData;
            }
            else
            {
                temp = EstimateModelData;
            }

            temp.CableAttributes = metaData.CableModeAttribute.ToDictionary(item => item.id, item => item);

            return temp;
        }

        /// <summary>
        /// One dropdown entry per settings mode in the dictionary's enumeration order; GetModeId(i)
        /// walks the same dictionary, so list position i maps back to that mode's id. A null
        /// SettingsMode gives an empty list.
        /// </summary>
        public static List<ModeDropdownData> GetConfigModeDropdownOptions()
        {
            var result = new List<ModeDropdownData>();
            if (EstimateModelData.SettingsMode != null)
            {
                foreach (var item in EstimateModelData.SettingsMode)
                {
                    var dropdownData = new ModeDropdownData(item.Value);
                    result.Add(dropdownData);
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps options whose parentIds include categoryId, so an option listed under several
        /// categories shows in each of their lists; every option's parentIds must be non-null here.
        /// </summary>
        public static List<OptionDropdownData> GetCategoryDropdownOptions(string categoryId)
        {
            var result = new List<OptionDropdownData>();
            if (EstimateModelData.SettingsModeAttributeOption != null)
            {
                foreach (var item in EstimateModelData.SettingsModeAttributeOption)
                {
                    if (item.Value.parentIds.Contains(categoryId))
                    {
                        var dropdownData = new OptionDropdownData(item.Value);
                        result.Add(dropdownData);
                    }
                }
            }
            return result;
        }

        public static string GetSummaryModeName()
        {
            // The ?. only guards a null SummaryMode; an empty dictionary makes First throw
            // InvalidOperationException. The first entry in enumeration order is treated as the
            // summary mode.
            return EstimateModelData.SummaryMode?.First().Value.name;
        }

        public static string GetSummaryModeId()
        {
            // Key of the same first entry, so this id and GetSummaryModeName describe the same
            // mode.
            return EstimateModelData.SummaryMode?.First().Key;
        }

        /// <summary>
        /// modeIndex counts entries in enumeration order; ElementAt throws
        /// ArgumentOutOfRangeException outside 0 to Count - 1. Example: with three modes, index 2
        /// gives the last mode's id and index 3 throws.
        /// </summary>
        public static string GetModeId(int modeIndex)
        {
            return EstimateModelData.SettingsMode.ElementAt(modeIndex).Key;
        }

        public static string GetDefaultOptionId(string categoryId)
        {
            return DefaultCategoryOptions.ContainsKey(categoryId) ? DefaultCategoryOptions[categoryId] : "";
        }

        public static OptionData GetOptionData(string optionId)
        {
            // This and the direct getters below use the dictionary indexer, so an unknown id
            // throws KeyNotFoundException and a null id ArgumentNullException.
            return EstimateModelData.SettingsModeAttributeOption[optionId];
        }

        public static FormulaData GetFormulaData(string formulaId)
        {
            return EstimateModelData.MaterialEstimationFormulas[formulaId];
        }
        
        public static Formula GetFormula(string formulaId)
        {
            // Only ids that Init kept exist here; the returned Formula is the shared cached
            // instance, not a new one.
            return Formulas[formulaId];
        }

        public static CategoryData GetCategoryData(string categoryId)
        {
            return EstimateModelData.SettingsModeAttribute[categoryId];
        }

        public static SummaryOptionSettingGroup GetSettingGroupData(string settingGroupId)
        {
            return EstimateModelData.SummaryModeAttributeSettingGroup[settingGroupId];
        }
        public static SummaryOptionSettingItem GetSummaryOptionSettingItemData(string settingId)
        {
            return EstimateModelData.SummaryModeAttributeSettingItem[settingId];
        }

        public static SummaryModeAttributeSettingGroupSKU GetSummaryModeAttributeSettingGroupSKUData(string skuId)
        {
            return EstimateModelData.SummaryModeAttributeSettingGroupSKUs[skuId];
        }
        
        public static SummaryOptionSettingItem GetSummaryOptionSettingItemData(eEstimateOptionSetting optionSetting)
        {
            // The enum is first mapped back to its id; for None that id is null, and the indexer
            // then throws ArgumentNullException.
            return GetSummaryOptionSettingItemData(GetOptionSettingId(optionSetting));
        }
        
        public static eEstimateCategory GetCategory(string categoryId)
        {
            return CategoryIds[categoryId];
        }
        
        public static eEstimateModes GetMode(string modeId)
        {
            // Unknown ids give None, which is value 0 and also the enum's default.
            if (!ModeIds.ContainsKey(modeId))
                return eEstimateModes.None;
            
            return ModeIds[modeId];
        }

        public static eEstimateOption GetOption(string optionId)
        {
            if (!OptionIds.ContainsKey(optionId))
                return eEstimateOption.None;
            
            return OptionIds[optionId];
        }

        public static eEstimateSummaryOptionAttribute GetOptionAttribute(string optionId)
        {
            return OptionSummaryAttributeIds[optionId];
        }

        public static eEstimateOptionSettingGroup GetOptionSettingGroup(string optionSettingGroupId)
        {
            if (!OptionSettingGroupIds.ContainsKey(optionSettingGroupId))
                return eEstimateOptionSettingGroup.None;
            
            return OptionSettingGroupIds[optionSettingGroupId];
        }
        
        public static eEstimateOptionSetting GetOptionSetting(string optionSettingId)
        {
            if (!OptionSettingIds.ContainsKey(optionSettingId))
                return eEstimateOptionSetting.None;
            
            return OptionSettingIds[optionSettingId];
        }

        public static string GetOptionId(eEstimateOption option)
        {
            // Reverse lookup by a linear scan; returns null for None or any value without an id.
            // Each enum value appears once in the table, so the match is unique.
            foreach (var item in OptionIds)
            {
                if (item.Value == option)
                    return item.Key;
            }
            return null;
        }
        
        public static string GetOptionSettingId(eEstimateOptionSetting optionSetting)
        {
            // For Qty_ea the scan matches the Qty_units entry, because both are value 4.
            foreach (var item in OptionSettingIds)
            {
                if (item.Value == optionSetting)
                    return item.Key;
            }
            return null;
        }

        /// <summary>
        /// Returns the categories named in the option's parentIds, or an empty dictionary when the
        /// id is empty, unknown or has no parents.
        /// </summary>
        public static Dictionary<string, CategoryData> GetAllCategoriesByOptionId(string optionId)
        {
            var result = new Dictionary<string, CategoryData>();
            if (string.IsNullOrEmpty(optionId)
                || EstimateModelData.SettingsModeAttributeOption == null
                || !EstimateModelData.SettingsModeAttributeOption.ContainsKey(optionId)
                || EstimateModelData.SettingsModeAttributeOption[optionId].parentIds == null
                )
            {
                return result;
            }

            var parents = EstimateModelData.SettingsModeAttributeOption[optionId].parentIds;
            foreach (var item in parents)
            {
                // Parent ids with no matching category are skipped; a parent id listed twice would
                // make Add throw ArgumentException.
                if (EstimateModelData.SettingsModeAttribute.ContainsKey(item))
                {
                    var categoryData = EstimateModelData.SettingsModeAttribute[item];
                    result.Add(item, categoryData);
                }
            }

            return result;
        }

        /// <summary>
        /// Scans every category and keeps those whose parentIds include modeId; result keys are
        /// category ids.
        /// </summary>
        public static Dictionary<string, CategoryData> GetModeCategoriesById(string modeId)
        {
            var result = new Dictionary<string, CategoryData>();
            foreach (var item in EstimateModelData.SettingsModeAttribute)
            {
                foreach (var parents in item.Value.parentIds)
                {
                    if (parents == modeId)
                    {
                        result.Add(item.Key, item.Value);
                        // The break stops after the first match, so a category listing modeId more
                        // than once is added once instead of making Add throw on a duplicate key.
                        // The scans below use the same pattern.
                        break;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Same parent-matching scan over options, keeping those that list catId as a parent.
        /// </summary>
        public static Dictionary<string, OptionData> GetModeCategoryOptionById(string catId)
        {
            var result = new Dictionary<string, OptionData>();
            foreach (var item in EstimateModelData.SettingsModeAttributeOption)
            {
                foreach (var parents in item.Value.parentIds)
                {
                    if (parents == catId)
                    {
                        result.Add(item.Key, item.Value);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same scan over summary category attributes; the argument named optionId is matched
        /// against each attribute's parent ids.
        /// </summary>
        public static Dictionary<string, SummaryCategoryAttribute> GetSummaryCategoryAttrubutesbyCategoryId(string optionId)
        {
            var result = new Dictionary<string, SummaryCategoryAttribute>();
            foreach (var item in EstimateModelData.SummaryModeCategoryAttributes)
            {
                foreach (var parents in item.Value.parentIds)
                {
                    if (parents == optionId)
                    {
                        result.Add(item.Key, item.Value);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same scan over setting groups whose parentIds include optionId.
        /// </summary>
        public static Dictionary<string, SummaryOptionSettingGroup> GetSettingGroupbyOptionId(string optionId)
        {
            var result = new Dictionary<string, SummaryOptionSettingGroup>();
            foreach (var item in EstimateModelData.SummaryModeAttributeSettingGroup)
            {
                foreach (var parents in item.Value.parentIds)
                {
                    if (parents == optionId)
                    {
                        result.Add(item.Key, item.Value);
                        break;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Same scan over setting items whose parentIds include categoryId.
        /// </summary>
        public static Dictionary<string, SummaryOptionSettingItem> GetSettingItembyCategoryId(string categoryId)
        {
            var result = new Dictionary<string, SummaryOptionSettingItem>();
            foreach (var item in EstimateModelData.SummaryModeAttributeSettingItem)
            {
                foreach (var parents in item.Value.parentIds)
                {
                    if (parents == categoryId)
                    {
                        result.Add(item.Key, item.Value);
                        break;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Same scan over SKUs that list settingGroupId as a parent.
        /// </summary>
        public static Dictionary<string, SummaryModeAttributeSettingGroupSKU> GetSummaryModeAttributeSettingGroupSKUsbySettingGroupId(string settingGroupId)
        {
            var result = new Dictionary<string, SummaryModeAttributeSettingGroupSKU>();
            foreach (var item in EstimateModelData.SummaryModeAttributeSettingGroupSKUs)
            {
                foreach (var parents in item.Value.parentIds)
                {
                    if (parents == settingGroupId)
                    {
                        result.Add(item.Key, item.Value);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when mode 0 has no stored walls or mode 1 has no room, and for every other
        /// mode. Example: mode 0 with one wall stored gives false. Init must have run, since
        /// BaseNodeWalls is null before it.
        /// </summary>
        public static bool EstimateModeAssetSet(int mode)
        {
            switch (mode)
            {
                case 0:
                    // check if wall list is empty
                    return BaseNodeWalls.Count == 0;
                case 1:
                    // check if room selector is empty
                    return RoomController == null;
                default:
                    break;
                    
            }

            // default to true
            return true;
        }
        
        /// <summary>
        /// Walls are keyed by node id; a controller whose node id is already stored is ignored and
        /// the earlier controller is kept.
        /// </summary>
        public static void SetBaseNodeWall(BaseNodeController wall, bool wallCreated = false)
        {
            if (!BaseNodeWalls.ContainsKey(wall.NodeSyncComponent.Node.id))
            {
                BaseNodeWalls.Add(wall.NodeSyncComponent.Node.id, wall);
            }

            // The flag is overwritten on every call, even when the wall was already present.
            // Example: SetBaseNodeWall(a, true) then SetBaseNodeWall(b) leaves WallCreated false,
            // so the next clear empties the list.
            WallCreated = wallCreated;
        }

        /// <summary>
        /// Removal is by node id, so any controller for the same node removes the stored one; an id
        /// not stored is ignored.
        /// </summary>
        public static void RemoveBaseNodeWall(BaseNodeController wall)
        {
            if (BaseNodeWalls.ContainsKey(wall.NodeSyncComponent.Node.id))
            {
                BaseNodeWalls.Remove(wall.NodeSyncComponent.Node.id);
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it alter the stored
        /// selection.
        /// </summary>
        public static Dictionary<string, BaseNodeController> GetBaseNodeWalls()
        {
            return BaseNodeWalls;
        }

        /// <summary>
        /// Setting a room also resets the no-room flag.
        /// </summary>
        public static void SetRoom(RoomController roomController)
        {
            RoomController = roomController;
            SetNoRoomDetected(false);
        }

        public static RoomController GetRoomController()
        {
            return RoomController;
        }

        public static void SetNoRoomDetected(bool noRoomDetected)
        {
            NoRoomDetected = noRoomDetected;
        }

        public static bool GetNoRoomDetected()
        {
            return NoRoomDetected;
        }

        /// <summary>
        /// When WallCreated is set, this call keeps the walls and only resets the flag. Example:
        /// SetBaseNodeWall(w, true), then ClearSelectedWalls() keeps w, and a second
        /// ClearSelectedWalls() empties the list.
        /// </summary>
        public static void ClearSelectedWalls()
        {
            if (!WallCreated)
            {
                BaseNodeWalls.Clear();    
            }
            
            WallCreated = false;
        }

        /// <summary>
        /// Clears the room and the no-room flag together, as SetRoom does on assignment.
        /// </summary>
        public static void ClearSelectedRoom()
        {
            RoomController = null;
            SetNoRoomDetected(false);
        }

        public static Dictionary<string, CategoryData> GetPropertiesAttributes()
        {
            return EstimateModelData.PropertiesAttributes;
        }

        /// <summary>
        /// Returns the option's name from the dictionary set by ConvertPropertiesTaxonomyToDicts,
        /// or an empty string for an unknown id.
        /// </summary>
        public static string GetPropertiesAttributeDefaultValue(string id)
        {
            var result = "";
            if (EstimateModelData.PropertiesModeAttributeOption.ContainsKey(id))
            {
                result = EstimateModelData.PropertiesModeAttributeOption[id].name;
            }
            return result;
        }
        
        public static Dictionary<string, CategoryData> GetAssetTypesAttributes()
        {
            return EstimateModelData.AssetTypesAttributes;
        }
        
        public static Dictionary<string, CategoryData> GetOpeningAttributes()
        {
            return EstimateModelData.OpeningsModeAttribute;
        }

        // Gets default id for undefined option
        public static string GetOpeningAttributeDefaultId(string id)
        {
            // Reads the attribute's own defaultId; an unknown attribute id gives an empty string.
            var result = "";
            if (EstimateModelData.OpeningsModeAttribute.ContainsKey(id))
            {
                result = EstimateModelData.OpeningsModeAttribute[id].defaultId;
            }
            return result;
        }
        
        // Gets all generic estimate tags values by main tag id (material, light, cable, etc)
        public static List<OptionDropdownData> GetOpeningAttributeDropdownOptions(string attribute)
        {
            // Includes each option whose parentIds contain attribute, in the dictionary's
            // enumeration order.
            var result = new List<OptionDropdownData>();
            if (EstimateModelData.OpeningsModeAttributeOption != null)
            {
                foreach (var item in EstimateModelData.OpeningsModeAttributeOption)
                {
                    if (item.Value.parentIds.Contains(attribute))
                    {
                        var dropdownData = new OptionDropdownData(item.Value);
                        result.Add(dropdownData);
                    }
                }
            }
            return result;
        }
        
        // gets all openings options in a specific order.
        public static List<OptionDropdownData> GetOpeningAttributeOrderedDropdownOptions(string attribute, string[] orderedList)
        {
            // Entries follow orderedList: ids not found are skipped and an id listed twice yields
            // two entries. Example: orderedList {b, x, a} with x unknown gives entries for b then
            // a. orderedList must not be null.
            var result = new List<OptionDropdownData>();
            if (EstimateModelData.OpeningsModeAttributeOption != null)
            {
                foreach (var orderedId in orderedList)
                {
                    if (EstimateModelData.OpeningsModeAttributeOption.ContainsKey(orderedId))
                    {
                        var dropdownData = new OptionDropdownData(EstimateModelData.OpeningsModeAttributeOption[orderedId]);
                        result.Add(dropdownData);
                    }
                }
            }
            return result;
        }
        
        public static Dictionary<string, OptionData> GetOpeningAttributeOptions()
        {
            return EstimateModelData.OpeningsModeAttributeOption;
        }
        
        // Gets default value for OPTION.
        public static string GetOpeningAttributeDefaultValue(string id)
        {
            // Returns the option's name, or an empty string for an unknown id.
            var result = "";
            if (EstimateModelData.OpeningsModeAttributeOption.ContainsKey(id))
            {
                result = EstimateModelData.OpeningsModeAttributeOption[id].name;
            }
            return result;
        }
        
        // Gets default tab for OPTION.
        public static string GetOpeningDefaultTabId(string id)
        {
            // Returns the option's tabId, or an empty string for an unknown id.
            var result = "";
            if (EstimateModelData.OpeningsModeAttributeOption.ContainsKey(id))
            {
                result = EstimateModelData.OpeningsModeAttributeOption[id].tabId;
            }
            return result;
        }
        
        // Gets forced OPTION for a certain OPTION.
        public static string GetOpeningForcedOption(string id)
        {
            // Follows the option's forcedOption id one step and returns that option's name, not
            // its id; the result is empty when the option is unknown, no forced option is set, or
            // the forced id is missing.
            var result = "";
            if (EstimateModelData.OpeningsModeAttributeOption.ContainsKey(id))
            {
                OptionData option = EstimateModelData.OpeningsModeAttributeOption[id];
                if (!string.IsNullOrEmpty(option.forcedOption)
                    && EstimateModelData.OpeningsModeAttributeOption.ContainsKey(option.forcedOption))
                {
                    result = EstimateModelData.OpeningsModeAttributeOption[option.forcedOption].name;
                }
            }
            return result;
        }
        
        // Gets enum value for OPTION.
        public static int GetOpeningOptionEnumValue(string id)
        {
            // Unknown ids return 0, which callers cannot tell apart from an option whose enumValue
            // is 0.
            var result = 0;
            if (EstimateModelData.OpeningsModeAttributeOption.ContainsKey(id))
            {
                OptionData option = EstimateModelData.OpeningsModeAttributeOption[id];
                result = option.enumValue;
            }
            return result;
        }

        /// <summary>
        /// Values run from None = 0 to Summary = 3; GetMode maps ids onto these.
        /// </summary>
        public enum eEstimateModes
        {
            None,
            Walls,
            Room,
            Summary,
        }

        /// <summary>
        /// With no None member, Lumber = 0 is also the value of an unset field.
        /// </summary>
        public enum eEstimateCategory
        {
            Lumber,
            Drywall
        }
        
        /// <summary>
        /// GetOption returns None for ids missing from OptionIds, and GetOptionId returns null for
        /// None.
        /// </summary>
        public enum eEstimateOption
        {
            None,
            _2x4,
            _2x6,
            _2x8
        }
        
        public enum eEstimateOptionSettingGroup
        {
            /// <summary>
            /// GetOptionSettingGroup gives None for any id other than the single listed Unallocated
            /// id.
            /// </summary>
            None,
            Unallocated
        }
        
        public enum eEstimateOptionSetting
        {
            None,
            Distribution,
            Qty_lf,
            Qty_sqft,
            Qty_units,
            /// <summary>
            /// Qty_ea shares value 4 with Qty_units and does not shift later members, so SKU is 5
            /// and Labor_Price is 7; Enum.ToString on 4 may print either name.
            /// </summary>
            Qty_ea = Qty_units,
            SKU,
            Materials_Price,
            Labor_Price,
        }
        
        /// <summary>
        /// GetOptionAttribute returns only the four mapped members, never None, since it throws for
        /// unlisted ids.
        /// </summary>
        public enum eEstimateSummaryOptionAttribute
        {
            None,
            Quantity,
            Material_Cost,
            Labor_Cost,
            TotalCost
        }
    }
}
