/*
 * Holds catalog product data: AllProducts wraps a list of Root entries, and Child carries one
 * product's images, stock, prices and variations alongside a Unity texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoZa
{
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
        public Texture2D Texture;
        public int id { get; set; }
        public string sku { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        /// <summary>
        /// Typed as object, so any value fits here and callers must check its runtime type before
        /// use.
        /// </summary>
        public object properties { get; set; }
        public List<Image> images { get; set; }
        public Inventory inventory { get; set; }
        public Prices prices { get; set; }
        public Variations variations { get; set; }
    }
}
