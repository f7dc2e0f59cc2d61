/*
 * Models a shopping cart as plain data. Cart holds totals, a shipping choice, promotions and an
 * Items wrapper whose active list has one Active per cart line, each with quantity, its own Prices
 * and Totals, and product details. Nothing here computes or checks values, so every amount is
 * whatever was assigned.
 */
using System;
using System.Collections.Generic;

namespace SolriTo
{
    /// <summary>
    /// A cart line entry, unlike the price-shaped Active classes in the other namespaces; the
    /// namespace decides which one a bare Active resolves to.
    /// </summary>
    public class Active
    {
        public int id { get; set; }
        public int quantity { get; set; }
        public Prices prices { get; set; }
        public Totals totals { get; set; }
        public string image { get; set; }
        public string link { get; set; }
        public Product product { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime created { get; set; }
        public DateTime updated { get; set; }
    }

    public class Cart
    {
        public int id { get; set; }
        public string uuid { get; set; }
        public int region_id { get; set; }
        public Totals totals { get; set; }
        public Items items { get; set; }
        /// <summary>
        /// Until assigned, this list is null, not empty, so check for null before iterating.
        /// </summary>
        public List<object> promotions { get; set; }
        public ShippingService shipping_service { get; set; }
        public object shipping_address { get; set; }
        public DateTime created { get; set; }
        public DateTime updated { get; set; }
    }

    public class Image
    {
        public int id { get; set; }
        public int product_id { get; set; }
        public int order { get; set; }
        public int? primary { get; set; }
        public object swatch { get; set; }
        public string channel { get; set; }
        public object alt_attribute { get; set; }
        public object tags { get; set; }
        public Media media { get; set; }
    }

    public class Items
    {
        public List<Active> active { get; set; }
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

    public class Prices
    {
        /// <summary>
        /// Plain integers, unlike VelveTix.Prices, which nests Msrp and Active objects, so code
        /// moving between the two models cannot share one Prices type.
        /// </summary>
        public int msrp { get; set; }
        public int active { get; set; }
    }

    public class ServiceCode
    {
        public int id { get; set; }
        public string code { get; set; }
        public int service_id { get; set; }
    }

    public class ShippingService
    {
        public int id { get; set; }
        public string name { get; set; }
        public string key { get; set; }
        public string description { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword default serve as the property name.
        /// </summary>
        public int @default { get; set; }
        public int price { get; set; }
        public object min_total_free { get; set; }
        public int min_delivery_days { get; set; }
        public int max_delivery_days { get; set; }
        public DateTime min_delivery_date { get; set; }
        public DateTime max_delivery_date { get; set; }
        public ServiceCode service_code { get; set; }
    }

    /// <summary>
    /// All amounts are integers, so a value such as 12.5 cannot be stored; no member is derived
    /// from the others, so total need not match the parts beside it.
    /// </summary>
    public class Totals
    {
        public int msrp { get; set; }
        public int subtotal { get; set; }
        public int discount { get; set; }
        public int shipping { get; set; }
        public int tax { get; set; }
        public int fees { get; set; }
        public int total { get; set; }
        public int active { get; set; }
    }

    public class Variations
    {
        public string size { get; set; }
        public string color { get; set; }
    }

}
