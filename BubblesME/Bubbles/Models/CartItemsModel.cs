/*
 * Models a cart as a list of items, each pairing a product id with a quantity.
 */
using System.Collections.Generic;

namespace Bubbles.Models
{
    public class CartItemModel
    {
        public string product_id { get; set; }
        public int quantity { get; set; }
    }

    public class CartItemsModel
    {
        public List<CartItemModel> items { get; set; }
    }
}
