/*
 * Copies a NodeModel into a serializable network form built on BaseNodeModel, and back again. The
 * copy constructor reads the title, transform, prefab, children, id, budget, cost, attributes and
 * asset type id, and NetworkNodeToNodeModel writes the same fields into a new NodeModel.
 */
using System.Collections.Generic;

namespace RestIntegration
{
    /// <summary>
    /// Network-compatable version of NodeModel
    /// </summary>
    [System.Serializable]
    public class NetworkNodeModel : BaseNodeModel
    {
        public NetworkNodeModel()
        {

        }

        /// <summary>
        /// A null source leaves every property at its default instead of throwing. Children, Point3
        /// and Point4 are classes assigned by reference, so both models share those objects.
        /// </summary>
        public NetworkNodeModel(NodeModel n)
        {
            if (n != null)
            {
                name = n.Title;
                type = n.type;
                Position = n.Position;
                Rotation = n.Rotation;
                Scale = n.Scale;
                PrefabName = n.PrefabName;
                Children = n.Children;
                id = n.UuId;
                budget = n.budget;
                cost = n.cost;
                attributesString = n.attributesString;
                assetTypeId = n.assetTypeId;
            }
        }

        /// <summary>
        /// The result is marked as not local and created by the network, whatever the source model
        /// held.
        /// </summary>
        public NodeModel NetworkNodeToNodeModel()
        {
            return new NodeModel()
            {
                Title = name,
                type = type,
                Position = Position,
                Rotation = Rotation,
                Scale = Scale,
                PrefabName = PrefabName,
                Children = Children,
                UuId = id,
                budget = budget,
                cost = cost,
                IsLocal = false,
                IsNetworkCreated = true,
                attributesString = attributesString,
                assetTypeId = assetTypeId
            };
        }


        public Point3 Position { get; set; }

        public Point4 Rotation { get; set; }

        public Point3 Scale { get; set; }

        public string PrefabName
        {
            get
            {
                return prefabName;
            }
            set
            {
                prefabName = value;
            }
        }

        public List<NodeChildModel> Children { get; set; }
    }
}
