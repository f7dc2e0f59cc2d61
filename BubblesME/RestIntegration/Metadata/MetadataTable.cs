/*
 * Plain data classes for a metadata payload. MetadataTable holds id-keyed dictionaries of node
 * types, roles, role levels, products, workspace types and task settings, plus lists of estimate
 * categories, options, formulas and summary settings. RoleData.Init reads four of these
 * dictionaries and links them through the id fields below.
 */
using System.Collections.Generic;
using Estimates;
using static Estimates.EstimateData;

namespace RestIntegration.Metadata
{
    /// <summary>
    /// parentNodeTypeBitPosition is this type's own bit index, and parentNodePermissionINT is a
    /// mask of those bits naming the types it may be moved under, as RoleData.IsMovePermitted
    /// tests.
    /// </summary>
    public class NodeTypeData
    {
	    public string name;
	    public string parentNodePermission;
	    public int? parentNodePermissionINT;
	    public int? parentNodeTypeBitPosition;
    }
    
    /// <summary>
    /// nodeTypeId and roleLevelId are keys into the NodeType and RoleLevel dictionaries;
    /// permissionINT has bit n set when the Permissions value n is granted.
    /// </summary>
    public class Role
    {
        //access both of these dictionaries using the roleId
	    public string nodeTypeId;
	    public string roleLevelId;
	    public string permission;
	    public ulong permissionINT;
    }
    
    /// <summary>
    /// A lower rank means a higher role: RoleData picks the smallest rank when it compares
    /// memberships, and treats Int32.MaxValue as having no rank.
    /// </summary>
    public class RoleLevel
    {
	    public string name;
	    public byte rank;
    }
    
    /// <summary>
    /// RoleData.GetProductIndex returns uiIndex, and GetProductName returns name.
    /// </summary>
    public class Products
    {
	    public string name;
	    public int uiIndex;
    }

    public class WorkspaceTypes
    {
	    public string name;
	    public string productId;
	    public string productGroupId;
	    public string sort;
	    public bool requiresSubscription;
	    public bool isActive;
	    public string permissionsRibbons;
	    public string permissionsFeatures;
    }
    
    public class TaskStatus
    {
	    public string name;
	    public byte order;
	    public bool isDoneStatus;
    }

    public class TaskCategory
    {
	    public string name;
	    public string productId;
	    public string workspaceTypeId;
	    public string workspaceId;
    }

    public class TaskPriority
    {
	    public string name;
	    public int rank;
    }
    
    public class MetadataTable
    {

	    public Dictionary<string, NodeTypeData> NodeType;
	    public Dictionary<string, Role> Role;
	    public Dictionary<string, RoleLevel> RoleLevel;
	    public Dictionary<string, Products> Products;
	    public Dictionary<string, WorkspaceTypes> WorkspaceTypes;
	    public Dictionary<string, TaskStatus> TaskStatus;
	    public Dictionary<string, TaskCategory> TaskCategory;
	    public Dictionary<string, TaskPriority> TaskPriority;
	    public List<CategoryData> PropertiesModeAttribute;
	    public List<OptionData> PropertiesModeAttributeOption;
	    public List<CategoryData> AssetTypeModeAttribute;
	    public List<ConfigData> SettingsMode;
	    public List<CategoryData> SettingsModeAttribute;
	    public List<OptionData> SettingsModeAttributeOption;
	    public List<FormulaData> MaterialEstimationFormulas;
	    public List<ConfigData> SummaryMode;
	    public List<SummaryOptionSettingGroup> SummaryModeAttributeSettingGroup;
	    public List<SummaryOptionSettingItem> SummaryModeAttributeSettingItem;
	    public List<SummaryCategoryAttribute> SummaryModeCategoryAttributes;
	    public List<SummaryModeAttributeSettingGroupSKU> SummaryModeAttributeSettingGroupSKUs;
	    public List<CategoryData> OpeningsModeAttribute;
	    public List<OptionData> OpeningsModeAttributeOption;
	    public List<CategoryData> CableModeAttribute;
    }

    public class MetadataLocalTable
    {
        
    }
}
