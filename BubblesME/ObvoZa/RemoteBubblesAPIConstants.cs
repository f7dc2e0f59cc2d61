/*
 * Data shapes for two payload families with no logic of their own. ObvoZa describes catalogue
 * products: a Root product with images, inventory, a price range, variations and typed properties.
 * PribeZo describes a cart whose lines each wrap a Product, its Prices and Totals, and a Parent
 * product. Several names repeat across the two namespaces with different field types. ObvoZa does
 * not import PribeZo, so each namespace resolves those names to its own declarations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VelveTix;

namespace ObvoZa {

    /// <summary>
    /// One end of an MSRP range, paired with Low under Msrp.
    /// </summary>
    public class High {
        public int price_list_id { get; set; }
        public int price { get; set; }
        public string currency { get; set; }
    }

    public class Image {
        public int id { get; set; }
        public int product_id { get; set; }
        /// <summary>
        /// order and primary are nullable here, unlike the plain ints in PribeZo.Image, so a value
        /// never set stays null instead of reading as 0.
        /// </summary>
        public int? order { get; set; }
        public int? primary { get; set; }
        public object swatch { get; set; }
        public string channel { get; set; }
        public object alt_attribute { get; set; }
        public object tags { get; set; }
        public Media media { get; set; }
    }

    /// <summary>
    /// Stock state as a total plus two flags. The flags are stored as given, not derived from total
    /// here.
    /// </summary>
    public class Inventory {
        public int total { get; set; }
        public bool in_stock { get; set; }
        public bool low_stock { get; set; }
    }

    public class Low {
        public int price_list_id { get; set; }
        public int price { get; set; }
        public string currency { get; set; }

    }

    public class Media {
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

    /// <summary>
    /// Holds both a high/low range and a single price_list_id, price and currency, so readers must
    /// choose which level to use.
    /// </summary>
    public class Msrp {
        public High high { get; set; }
        public Low low { get; set; }
        public int price_list_id { get; set; }
        public int price { get; set; }
        public string currency { get; set; }
    }

    /// <summary>
    /// Active here is PribeZo.Active, the cart line type, because this namespace declares no
    /// Active. A catalogue active price must fit that shape.
    /// </summary>
    public class PriceRange {
        public Msrp msrp { get; set; }
        public Active active { get; set; }
    }

    /// <summary>
    /// These are the catalogue Prices, with nested objects. PribeZo.Prices has the same name but
    /// flat ints, so keep the namespaces apart.
    /// </summary>
    public class Prices {
        public Msrp msrp { get; set; }
        public Active active { get; set; }
    }

    /// <summary>
    /// Order is an int here but a string in PribeZo.Properties, so values need conversion to move
    /// between the two.
    /// </summary>
    public class Properties {
        public string Category { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        public string CareInstructions { get; set; }
        public string Description { get; set; }
        public bool NonInventory { get; set; }
        public string AdditionalInfo { get; set; }
        public string Materials { get; set; }
        public string Width { get; set; }
        public string Depth { get; set; }
        public string Height { get; set; }
        public string CareInstructionsPDF { get; set; }
    }

    public class Root {
        public int id { get; set; }
        public string sku { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        /// <summary>
        /// Untyped, so any value is kept unconverted. The typed property bag is props further down.
        /// </summary>
        public object properties { get; set; }
        public List<object> content { get; set; }
        public List<Image> images { get; set; }
        /// <summary>
        /// variation_list lists every option per axis as string lists, whereas variations holds a
        /// single size string and a single color string.
        /// </summary>
        public VariationList variation_list { get; set; }
        public Variations variations { get; set; }
        public Inventory inventory { get; set; }
        public PriceRange price_range { get; set; }
        public Prices prices { get; set; }
        public List<Child> children { get; set; }
        public Properties props { get; set; }
        /// <summary>
        /// Unlike the other members this is a field rather than a property, holding a Unity
        /// Texture2D next to the product data.
        /// </summary>
        public Texture2D Texture;

    }

    public class VariationList {
        public List<string> size { get; set; }
        public List<string> color { get; set; }
    }


    public class Variations {
        public string size { get; set; }
        public string color { get; set; }
    }
}

namespace PribeZo {

    /// <summary>
    /// One cart line: a quantity of a Product with its own flat-int Prices and its own Totals.
    /// </summary>
    public class Active {
        public int id { get; set; }
        public int quantity { get; set; }
        public Prices prices { get; set; }
        public Totals totals { get; set; }
        public string image { get; set; }
        public object link { get; set; }
        public Product product { get; set; }
        public DateTime created { get; set; }
        public DateTime updated { get; set; }
    }

    /// <summary>
    /// Groups its lines under items.active, alongside overall Totals, the selected ShippingService
    /// and timestamps.
    /// </summary>
    public class Cart {
        public int id { get; set; }
        public string uuid { get; set; }
        public int region_id { get; set; }
        public Totals totals { get; set; }
        public Items items { get; set; }
        public List<object> promotions { get; set; }
        public ShippingService shipping_service { get; set; }
        public object shipping_address { get; set; }
        public DateTime created { get; set; }
        public DateTime updated { get; set; }
    }

    public class Image {
        public int id { get; set; }
        public int product_id { get; set; }
        public int order { get; set; }
        public int primary { get; set; }
        public object swatch { get; set; }
        public string channel { get; set; }
        public object alt_attribute { get; set; }
        public object tags { get; set; }
        public Media media { get; set; }
    }

    public class Items {
        public List<Active> active { get; set; }
    }

    public class Media {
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

    public class Parent {
        public int id { get; set; }
        public string sku { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public Properties properties { get; set; }
        public List<Image> images { get; set; }
    }

    public class Prices {
        public int msrp { get; set; }
        public int active { get; set; }
    }

    public class Product {
        public int id { get; set; }
        public string sku { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public Properties properties { get; set; }
        public Variations variations { get; set; }
        /// <summary>
        /// Links the product to a Parent record that carries its own properties and images.
        /// </summary>
        public Parent parent { get; set; }
    }

    public class Properties {
        public string Color { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string AdditionalInfo { get; set; }
        public string Materials { get; set; }
        public string CareInstructionsPDF { get; set; }
        public string Order { get; set; }
    }

    public class ServiceCode {
        public int id { get; set; }
        public string code { get; set; }
        public int service_id { get; set; }
    }

    public class ShippingService {
        public int id { get; set; }
        public string name { get; set; }
        public string key { get; set; }
        public string description { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword default serve as a member name. It is an int here, not
        /// a bool.
        /// </summary>
        public int @default { get; set; }
        public int price { get; set; }
        /// <summary>
        /// Typed object, so whatever value is assigned is kept without conversion.
        /// </summary>
        public object min_total_free { get; set; }
        public int min_delivery_days { get; set; }
        public int max_delivery_days { get; set; }
        public DateTime min_delivery_date { get; set; }
        public DateTime max_delivery_date { get; set; }
        public ServiceCode service_code { get; set; }
    }

    /// <summary>
    /// Every amount is an integer, and there is no currency field alongside them.
    /// </summary>
    public class Totals {
        public int msrp { get; set; }
        public int subtotal { get; set; }
        public int discount { get; set; }
        public int shipping { get; set; }
        public int tax { get; set; }
        public int fees { get; set; }
        public int total { get; set; }
        public int active { get; set; }
    }

    public class Variations {
        public string size { get; set; }
        public string color { get; set; }
    }
}
