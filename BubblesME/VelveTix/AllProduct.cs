/*
 * Describes a product catalog as nested data classes. AllProducts wraps a list of Root products,
 * and each Root has properties, images, inventory, prices and a price_range, plus children of type
 * Child that each carry one Variations. Prices and PriceRange both pair an Msrp with an Active,
 * and each of those holds a flat price next to High and Low entries. No member computes anything,
 * so all consistency between these values is left to whoever fills them.
 */
using System.Collections.Generic;
using UnityEngine;
namespace VelveTix
{
    /// <summary>
    /// Shares its member list with Msrp, so the two match in shape but are distinct types, and a
    /// value of one cannot be assigned to the other.
    /// </summary>
    public class Active
    {
        public High high { get; set; }
        public Low low { get; set; }
        public int price_list_id { get; set; }
        public int price { get; set; }
        public string currency { get; set; }
    }

    public class AllProducts
    {
        public List<Root> All { get; set; }
    }

    public class Child
    {
        /// <summary>
        /// Texture is a public field, not a property like the rest; it holds a Unity Texture2D and
        /// stays null until code assigns one.
        /// </summary>
        public Texture2D Texture;
        public int id { get; set; }
        public string sku { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public string gtin { get; set; }
        public Properties properties { get; set; }
        public Inventory inventory { get; set; }
        public Prices prices { get; set; }
        public Variations variations { get; set; }
        public List<Image> images { get; set; }
    }

    /// <summary>
    /// High and Low have identical members; which bound each stands for is given only by where it
    /// is attached.
    /// </summary>
    public class High
    {
        public int price_list_id { get; set; }
        public int price { get; set; }
        public string currency { get; set; }
    }

    public class Image
    {
        public int id { get; set; }
        public int product_id { get; set; }
        public int order { get; set; }
        /// <summary>
        /// Nullable ints, so an absent primary or swatch stays null and is distinguishable from 0.
        /// </summary>
        public int? primary { get; set; }
        public int? swatch { get; set; }
        public string channel { get; set; }
        public object alt_attribute { get; set; }
        public string tags { get; set; }
        public Media media { get; set; }
    }

    /// <summary>
    /// in_stock and low_stock are stored separately and never derived from total here, so they can
    /// disagree with the count.
    /// </summary>
    public class Inventory
    {
        public int total { get; set; }
        public bool in_stock { get; set; }
        public bool low_stock { get; set; }
    }

    public class Low
    {
        public int price_list_id { get; set; }
        public int price { get; set; }
        public string currency { get; set; }
    }

    public class Media
    {
        public int id { get; set; }
        public string file { get; set; }
        public string extension { get; set; }
        public string type { get; set; }
        public string description { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string code { get; set; }
        public string path { get; set; }
        public object slug { get; set; }
        public object order_variable { get; set; }
        public int parent_id { get; set; }
    }

    public class Msrp
    {
        public High high { get; set; }
        public Low low { get; set; }
        public int price_list_id { get; set; }
        public int price { get; set; }
        public string currency { get; set; }
    }

    public class PriceRange
    {
        public Msrp msrp { get; set; }
        public Active active { get; set; }
    }

    public class Prices
    {
        public Msrp msrp { get; set; }
        public Active active { get; set; }
    }

    /// <summary>
    /// Every entry is a string, even those named for sizes, weights or ordering, so numeric use
    /// needs parsing first; compared as text, "10" sorts before "9". Absent values leave the
    /// property null.
    /// </summary>
    public class Properties
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public string SubCategories { get; set; }
        public string ProductInfoCategories { get; set; }
        public string ManualPDF { get; set; }
        public string WarrantyPDF { get; set; }
        public string Description { get; set; }
        public string SecondaryHeadline { get; set; }
        public string ProductFeature1 { get; set; }
        public string ProductFeature2 { get; set; }
        public string ProductFeature3 { get; set; }
        public string ProductFeature4 { get; set; }
        public string ProductFeature5 { get; set; }
        public string VimeoID { get; set; }
        public string Warranty { get; set; }
        public string BestSeller { get; set; }
        public string InfoQuad1 { get; set; }
        public string CategoryPageOrder { get; set; }
        public string CareInstructionsPDF { get; set; }
        public string CareInstructions { get; set; }
        public string InfoQuad2 { get; set; }
        public string InfoQuad3 { get; set; }
        public string InfoQuad4 { get; set; }
        public string FilterKeywords { get; set; }

        public string ProductFeature6 { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Length { get; set; }
        public string HomepageBestSeller { get; set; }
        public string ProductFeature7 { get; set; }
        public string Depth { get; set; }
        public string Weight { get; set; }
        public string PillowcaseLength { get; set; }
        public string PillowcaseWidth { get; set; }
        public string SheetLength { get; set; }
        public string SheetWidth { get; set; }

    }

    public class Root
    {
        public Texture2D Texture;
        public int id { get; set; }
        public string sku { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public string category { get; set; }
        public string type { get; set; }
        public string subtype { get; set; }
        public Properties properties { get; set; }
        /// <summary>
        /// Typed as object, so its runtime type must be checked before use.
        /// </summary>
        public object content { get; set; }
        public List<Image> images { get; set; }
        /// <summary>
        /// variation_list holds every option per axis as lists, while variations below holds one
        /// string per axis; Child carries only the latter.
        /// </summary>
        public VariationList variation_list { get; set; }
        public Variations variations { get; set; }
        public Inventory inventory { get; set; }
        public PriceRange price_range { get; set; }
        public Prices prices { get; set; }
        /// <summary>
        /// Null until assigned, so a product without children may hold null rather than an empty
        /// list; check before iterating.
        /// </summary>
        public List<Child> children { get; set; }
        public string gtin { get; set; }
    }

    public class VariationList
    {
        public List<string> size { get; set; }
        public List<string> color { get; set; }
        public List<string> option { get; set; }
        public List<string> density { get; set; }
    }

    public class Variations
    {
        public string color { get; set; }
        public string size { get; set; }
        public string option { get; set; }
        public string density { get; set; }
    }

}
