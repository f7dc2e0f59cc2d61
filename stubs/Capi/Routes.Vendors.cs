// Local replacement of the vendors' cart service that PurchaseManager posts to (served beside CAPI under /vendor): carts kept in memory, checkout never paid.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using static Capi.CapiServer;

namespace Capi
{
    public static partial class Routes
    {
        static void MapVendors(Table t)
        {
            t.Map(null, "POST", "/vendor/{vendor}/carts", NewCart, Auth.None);
            t.Map(null, "GET", "/vendor/{vendor}/carts/{uuid}", c => Cart(c) is JsonObject cart ? Json(cart.DeepClone()) : NotFound("carts", c.R("uuid")), Auth.None);
            t.Map(null, "GET", "/vendor/{vendor}/checkout/{uuid}", c => Cart(c) is JsonObject cart
                ? new Reply { Text = $"<html><body><h1>Checkout</h1><p>Cart {cart["uuid"]}: {((JsonArray)cart["items"]["active"]).Count} items, {cart["status"]}.</p></body></html>", ContentType = "text/html" }
                : NotFound("carts", c.R("uuid")), Auth.None);
        }

        /// <summary>A cart made from the posted items ({"items":[{"product_id","quantity"}]}) for the site region the header names.</summary>
        static Reply NewCart(Ctx c)
        {
            string region = c.Http.Request.Headers["x-site-region"];
            if (string.IsNullOrEmpty(region)) return Error(400, "x-site-region is required");
            if (!(c.Body["items"] is JsonArray items) || items.Count == 0) return Error(422, "A cart needs items");
            var carts = c.S.Rec("vendorCarts");
            int line = 0;
            var cart = new JsonObject
            {
                ["id"] = carts.Count + 1,
                ["uuid"] = Guid.NewGuid().ToString(),
                ["vendor"] = c.R("vendor"),
                ["region"] = region,
                ["status"] = "unpaid",
                ["items"] = new JsonObject
                {
                    ["active"] = new JsonArray(items.Select(i => (JsonNode)new JsonObject
                    {
                        ["id"] = ++line,
                        ["quantity"] = i["quantity"]?.DeepClone() ?? 1,
                        ["product"] = new JsonObject { ["sku"] = i["product_id"]?.ToString() }
                    }).ToArray())
                },
                ["created"] = Store.Now(),
                ["updated"] = Store.Now()
            };
            carts[(string)cart["uuid"]] = cart;
            return Json(cart.DeepClone(), 201);
        }

        static JsonObject Cart(Ctx c) => c.S.Rec("vendorCarts").TryGetValue(c.R("uuid"), out var cart) && (string)cart["vendor"] == c.R("vendor") ? cart : null;
    }
}
