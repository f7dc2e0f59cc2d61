using TMPro;

namespace Bubbles_ME.Products
{
    /// <summary>
    /// Represents an asset type option in the dropdown menu.
    /// </summary>
    public class AssetTypeDropdownOption : TMP_Dropdown.OptionData
    {
        /// <summary>
        /// The model of the asset type assigned to this option.
        /// </summary>
        public AssetTypeModel AssetType;

        /// <summary>
        /// Initializes a new instance of the AssetTypeDropdownOption class with the specified asset type.
        /// </summary>
        /// <param name="assetType">The asset type model.</param>
        public AssetTypeDropdownOption(AssetTypeModel assetType)
        {
            // A null assetType throws here, so callers wanting an empty option use the name-only
            // constructor.
            text = assetType.name;
            AssetType = assetType;
        }

        /// <summary>
        /// Initializes a new instance of the AssetTypeDropdownOption class with the specified name.
        /// </summary>
        /// <param name="name">The name of the asset type.</param>
        public AssetTypeDropdownOption(string name = "None")
        {
            text = name;
            AssetType = null;
        }
    }
}
