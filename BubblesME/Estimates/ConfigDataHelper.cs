/*
 * Plain data classes for estimate configuration, plus TMP dropdown option types that carry one of
 * those objects next to the label they show. The config classes share id, parentIds, name, tabId
 * and order through ConfigData, and EstimateModels holds them in string-keyed dictionaries. Each
 * dropdown type pairs a shown option with the object it stands for, so a chosen index leads
 * straight back to its data. FormulaData keeps a formula split into parts, and GetFullFormula
 * joins them into one space-separated string in the spaced form the Formula constructor reads,
 * with each multi-word part in its own parentheses.
 */
namespace Estimates
{
    /// <summary>
    /// The label is copied from name at construction, so a later change to the ConfigData's name
    /// does not change what the dropdown shows.
    /// </summary>
    public class ModeDropdownData: TMPro.TMP_Dropdown.OptionData
    {
        public ConfigData ModeData;

        public ModeDropdownData( ConfigData modeData)
        {
            this.ModeData = modeData;
            text = modeData.name;
        }
    }

    public class CategoryDropdownData: TMPro.TMP_Dropdown.OptionData
    {
        public CategoryData CategoryData;

        public CategoryDropdownData( CategoryData categoryData)
        {
            this.CategoryData = categoryData;
            text = categoryData.name;
        }
    }

    public class OptionDropdownData: TMPro.TMP_Dropdown.OptionData
    {
        public OptionData OptionData;

        public OptionDropdownData( OptionData optionData)
        {
            this.OptionData = optionData;
            // The label joins name and units with a space: name 2x4 and units ft show as "2x4 ft".
            // A null units still leaves the trailing space.
            text = optionData.name + " " + optionData.units;
        }
    }

    public class SKUOptionDropdownData: TMPro.TMP_Dropdown.OptionData
    {
        public SummaryModeAttributeSettingGroupSKU SKUData;
        public string tempCustomCost;

        public SKUOptionDropdownData( SummaryModeAttributeSettingGroupSKU skuData)
        {
            SKUData = skuData;
            text = skuData.name;
        }
    }

    /// <summary>
    /// For OptionData, id is the value that ConfigDropdown stores in a node's settings and matches
    /// options against.
    /// </summary>
    public class ConfigData
    {
        public string id;
        public System.Collections.Generic.List<string> parentIds;
        public string name;
        public string tabId;
        public int order;
    }

    public class OptionData : ConfigData
    {
        public string units;
        public string formulaId;

        public float unitValue = 1;

        // For one-off toggle types, can provide a forced option and forced enum value to save
        public string forcedOption;
        public int enumValue;
    }

    public class CategoryData : ConfigData
    {
        public string type;
        public string defaultId;
    }

    public class SummaryCategoryAttribute : ConfigData
    {
        public string units;
        public bool isCurrency;
    }

    public class SummaryOptionSettingGroup : ConfigData
    {
        public float defaultLaborCost;
        public float unitValue = 1;
        public float guiWidth = 210;
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> customSettingItemChanges;
    }

    public class SummaryOptionSettingItem : ConfigData
    {
        public string type;
        public string units;
        public bool includeTotal;
        public string contentType;
        public string formulaId;
        public float guiWidth = 210;

        /// <summary>
        /// This is a shallow copy. The value fields are copied, but parentIds is the same list
        /// object, so adding to one copy's list also changes the original's.
        /// </summary>
        public SummaryOptionSettingItem Clone()
        {
            return (SummaryOptionSettingItem)this.MemberwiseClone();
        }
    }

    public class SummaryModeAttributeSettingGroupSKU : ConfigData
    {
        public string SKUId;
        public string cost;
    }

    public class EstimateModels
    {
        // Mode settings objects
        public System.Collections.Generic.Dictionary<string, ConfigData> SettingsMode;
        public System.Collections.Generic.Dictionary<string, CategoryData> SettingsModeAttribute;
        public System.Collections.Generic.Dictionary<string, OptionData> SettingsModeAttributeOption;

        // Formula
        public System.Collections.Generic.Dictionary<string, FormulaData> MaterialEstimationFormulas;

        // Summary
        public System.Collections.Generic.Dictionary<string, ConfigData> SummaryMode;
        public System.Collections.Generic.Dictionary<string, SummaryCategoryAttribute> SummaryModeCategoryAttributes;
        public System.Collections.Generic.Dictionary<string, SummaryOptionSettingGroup> SummaryModeAttributeSettingGroup;
        public System.Collections.Generic.Dictionary<string, SummaryOptionSettingItem> SummaryModeAttributeSettingItem;
        public System.Collections.Generic.Dictionary<string, SummaryModeAttributeSettingGroupSKU> SummaryModeAttributeSettingGroupSKUs;

        // Opening Mode settings objects
        public System.Collections.Generic.Dictionary<string, CategoryData> OpeningsModeAttribute;
        public System.Collections.Generic.Dictionary<string, OptionData> OpeningsModeAttributeOption;

        // Properties Mode settings objects
        public System.Collections.Generic.Dictionary<string, CategoryData> PropertiesAttributes;
        public System.Collections.Generic.Dictionary<string, OptionData> PropertiesModeAttributeOption;
        public System.Collections.Generic.Dictionary<string, CategoryData> AssetTypesAttributes;
        public System.Collections.Generic.Dictionary<string, CategoryData> CableAttributes;
    }

    public class EstimateAttributes
    {
        /// <summary>
        /// Maps a category id to the chosen option id. ConfigDropdown reads and writes this map as
        /// JSON in each node's "Settings" property.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> estimate_config;
    }

    public class SummaryAttributes
    {
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>> SummaryConfig;   // Mode Name -> Category Name -> Option Name -> Calculation Data
    }

    public class FormulaData
    {
        public string id;
        public string name;
        public string[] formulas;                                           // Array of all formulas to run
        public System.Collections.Generic.Dictionary<string, string> variablesCategoryIds;     // Variable Name -> Category Id to use to set the value to
        public System.Collections.Generic.Dictionary<string, float> constants;                 // Variable Name -> Constant value that we won't change

        /// <summary>
        /// Gets the full formula as a single string
        /// </summary>
        /// <returns>The full formula</returns>
        public string GetFullFormula()
        {
            // No parts gives an empty string. A single part is returned as it is, without
            // parentheses, even if it has several words.
            if (formulas == null || formulas.Length == 0)
            {
                return "";
            }

            if (formulas.Length == 1)
            {
                return formulas[0];
            }

            // Parts ["a + b", "*", "c"] build "( a + b )", then " *", then " c", giving "( a + b )
            // * c". The parentheses are spaced so each one is its own token when the string is
            // split on spaces.
            string result = "";

            for (int i = 0; i < formulas.Length; ++i)
            {
                string[] fParts = formulas[i].Split(' ');

                if (fParts.Length == 0)
                {
                    continue;
                }
                else if (fParts.Length == 1)
                {
                    // One-word parts always get a leading space, even at index 0, so ["x", "+", "a
                    // * b"] gives " x + ( a * b )".
                    result += " " + formulas[i];
                }
                else
                {
                    if (i != 0)
                    {
                        result += " ( ";
                    }
                    else
                    {
                        result += "( ";
                    }

                    result += formulas[i];

                    result += " )";
                }
            }

            return result;
        }
    }
}
