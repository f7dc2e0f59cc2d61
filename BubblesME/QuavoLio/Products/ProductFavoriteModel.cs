/*
 * Holds a node id and a node type id as public fields.
 */
using System;

namespace QuavoLio.Products
{
    [Serializable]
    public class ProductFavoriteModel
    {
        public string nodeId;
        public string nodeTypeId;
    }
}
