/*
 * Converts one service entity, made of a primary data record plus an included list, into the app's
 * NodeModel. GetNodeModel first copies the fields common to every node, then fills type-specific
 * fields by switching on the mapped node type, and then adds children, connected assets and
 * taxonomy links. The taxonomy step maps term ids back to enum keys through lookup tables held in
 * UserData. The workspace case also reads UserData.UINodes, so its result depends on what has
 * already been loaded. GetIncludedModels hands this entity and its included records to the
 * collection parser and returns that parser's results unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bubbles_ME;

namespace RestIntegration
{
    /// <summary>
    /// Reads the inherited data and included members. Nothing here changes them, and
    /// GetIncludedModels passes included on as it stands.
    /// </summary>
    public class NodeEntityExtension : RestService.NodeEntity
    {
        /// <summary>
        /// Returns null when the entity has neither attributes nor relationships. If only one of
        /// them is present, the dereferences below throw.
        /// </summary>
        public NodeModel GetNodeModel()
        {
            // A missing record gives null before any attribute or relationship access.
            if (data == null) { return null; }

            if (data.attributes == null && data.relationships == null) { return null; }

            // ParentUuId and ImageUUID use null-conditional chains, so a missing parent or image
            // relationship leaves them null instead of throwing. Title, scale factor and
            // initialized flag are read directly from attributes. Type comes from the service type
            // string, and the switch below depends on it.
            NodeModel m = new NodeModel()
            {
                Type = NodeModel.GetNodeTypeFromNodeDataType(data.type),
                UuId = data.id,
                Title = data.attributes.title,
                ParentUuId = data.relationships.field_parent?.data?.id,
                ImageUUID = data.relationships.field_image?.data?.id,
                Children = new List<NodeChildModel>(),
                ExtrusionData = data.attributes?.field_linez_j,
                MEScaleFactor = data.attributes.field_scale_factor,
                IsLocal = false,
                IsInitialized = data.attributes.field_isinitialized
            };

            // ParentType is only assigned when parent data exists. Without a parent it keeps
            // NodeModel's default.
            if (data.relationships.field_parent != null && data.relationships.field_parent.data != null)
            {
                m.ParentType = NodeModel.GetNodeTypeFromNodeDataType(data.relationships.field_parent.data.type);
            }

            // This repeats the ImageUUID assignment from the initializer, with explicit null
            // checks.
            if (data.relationships.field_image != null && data.relationships.field_image.data != null)
            {
                m.ImageUUID = data.relationships.field_image.data.id;
            }
            
            switch (m.Type)
            {
                case NodeType.Workspace:
                    // A missing color object falls back to the fixed colour string "000000". A
                    // present object passes its color value through as is.
                    if (data.attributes.field_background_color != null)
                    {
                        m.BackgroundColor = data.attributes.field_background_color.color;
                    }
                    else
                    {
                        m.BackgroundColor = "000000";
                    }

                    // The first workspace loaded is treated as the personal one, and every later
                    // workspace as Pro. The result therefore depends on load order and on UINodes
                    // having a Workspace key.
                    if (UserData.UINodes[NodeType.Workspace].Count == 0)
                    {
                        m.WorkspaceType = eWorkspaceTypes.Personal;
                    }
                    else
                    {
                        m.WorkspaceType = eWorkspaceTypes.Pro;
                    }
                    break;
                case NodeType.Floor:
                    if (!string.IsNullOrEmpty(m.ExtrusionData))
                    {
                        // Reverses URL percent-encoding. For example, "%5B1%2C2%5D" becomes
                        // "[1,2]". Empty or null extrusion data is left untouched.
                        m.ExtrusionData = Uri.UnescapeDataString(m.ExtrusionData);
                    }

                    // Repeats the assignment made in the initializer.
                    m.MEScaleFactor = data.attributes.field_scale_factor;
                    break;
                case NodeType.Wall:
                    if (m.Type == NodeType.Wall)
                    {
                        m.WallHeight = data.attributes.field_height;
                        // Enum.Parse throws on an unknown or null wall type name.
                        m.WallType = (WallType) Enum.Parse(typeof(WallType), data.attributes.field_temp_wall_type);
                        // EndPole stays null when the end relationship or its data is absent.
                        m.EndPole = data.relationships.field_end?.data?.id;
                    }
                    break;
                case NodeType.Pole:
                    // Poles only get a position, built from three separate attribute values.
                    // Rotation and scale keep their defaults.
                    m.Position = new Point3(data.attributes.field_position_x, data.attributes.field_position_y, data.attributes.field_position_z);
                    break;
                case NodeType.Asset:
                    m.PrefabName = data.attributes.field_temp_prefab_name;
                    m.Locked = data.attributes.field_locked;
                    m.Position = new Point3(data.attributes.field_position_x, data.attributes.field_position_y, data.attributes.field_position_z);
                    // The rotation is built in x, y, z, w order from four separate attributes.
                    m.Rotation = new Point4(data.attributes.field_rotation_x, data.attributes.field_rotation_y, data.attributes.field_rotation_z, data.attributes.field_rotation_w);
                    m.Scale = new Point3(data.attributes.field_scale_x, data.attributes.field_scale_y, data.attributes.field_scale_z);
                    break;
                case NodeType.SmartIcon:
                    m.Notes = data.attributes.field_notes;
                    m.Description = data.attributes.field_description;
                    if (data.attributes.field_budget != null)
                    {
                        // Parsed as a float and then truncated toward zero. For example, "12.9"
                        // becomes 12.
                        m.Budget = (int) float.Parse(data.attributes.field_budget, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        m.Budget = 0;
                    }
                    // Smart icons get a position and rotation, but no scale is assigned here.
                    m.Position = new Point3(data.attributes.field_position_x, data.attributes.field_position_y, data.attributes.field_position_z);
                    m.Rotation = new Point4(data.attributes.field_rotation_x, data.attributes.field_rotation_y, data.attributes.field_rotation_z, data.attributes.field_rotation_w);
                    break;
            }
            if (data.relationships.field_children != null && data.relationships.field_children.data != null)
            {
                // Each child's node type comes from its own type string, so one node can hold
                // children of different types.
                foreach (RestService.Data child in data.relationships.field_children.data)
                {
                    // Skips placeholder references whose id is "missing".
                    if (child.id != "missing")
                    {
                        NodeType type = NodeModel.GetNodeTypeFromNodeDataType(child.type);
                        m.AddChild(type, child.id);
                    }
                }
            }
            if (data.relationships.field_connected_assets != null)
            {
                // Unlike the children block above, this block does not check whether the data list
                // is null.
                foreach (RestService.Data assets in data.relationships.field_connected_assets.data)
                {
                    if (assets.id != "missing")
                    {
                        NodeType type = NodeModel.GetNodeTypeFromNodeDataType(assets.type);
                        // The connected asset type is derived per entry, so an entry may map to
                        // any node type, not only assets.
                        m.AddConnectedAsset(type, assets.id);
                    }
                }
            }
            if (data.relationships.field_property != null && data.relationships.field_property.data != null)
            {
                // Each relationship below is handled on its own. A missing one leaves the matching
                // model field unchanged.
                string termId = data.relationships.field_property.data.id;
                // A reverse lookup from term id to enum key. An unmatched id yields
                // default(KeyValuePair).Key, which is the enum's zero value.
                m.ProjectProperty = UserData.ProjectPropertyIds.FirstOrDefault(x => x.Value == termId).Key;
            }
            if (data.relationships.field_purpose != null && data.relationships.field_purpose.data != null)
            {
                string termId = data.relationships.field_purpose.data.id;
                m.ProjectPurpose = UserData.ProjectPurposeIds.FirstOrDefault(x => x.Value == termId).Key;
            }
            if (data.relationships.field_location_category != null && data.relationships.field_location_category.data != null)
            {
                string termId = data.relationships.field_location_category.data.id;
                // The same reverse lookup as for property and purpose, done against the smart icon
                // location category table.
                m.BubbleLocationCategory = UserData.SmartIconLocationCategoryIds.FirstOrDefault(x => x.Value == termId).Key;
            }
            if (data.relationships.field_smart_icon_type != null && data.relationships.field_smart_icon_type.data != null)
            {
                string termId = data.relationships.field_smart_icon_type.data.id;
                // MyBubbleType is set only from the term lookup here. It is not derived from the
                // node name.
                m.MyBubbleType = UserData.SmartIconTypeIds.FirstOrDefault(x => x.Value == termId).Key;
            }
            if (data.relationships.field_room_type != null && data.relationships.field_room_type.data != null)
            {
                string termId = data.relationships.field_room_type.data.id;
                // RoomType comes from the room type term table. An unmatched id gives that enum's
                // zero value.
                m.RoomType = UserData.RoomTypeIds.FirstOrDefault(x => x.Value == termId).Key;
            }
            // The change stamp is copied as the raw value, without parsing. The null-conditional
            // access here tolerates missing attributes, but earlier lines already read attributes
            // directly.
            m.DateTimeStamp = data.attributes?.changed;
            return m;
        }

        /// <summary>
        /// Wraps this single entity as a one-item collection so that the shared included-data
        /// parsing can be reused.
        /// </summary>
        public (List<NodeModel> newUINodes, List<GroupModel>, Dictionary<string, FileModel>) GetIncludedModels()
        {
            // The collection holds only this entity, so the parsed results cover it plus whatever
            // its included list references.
            NodeEntitiesExtension node = new NodeEntitiesExtension()
            {
                data = new List<RestService.Data>() {data},
                included = included
            };
            // The tuple holds the parsed nodes, groups and a string-keyed file map, all exactly as
            // NodeEntitiesExtension.GetDataModels returns them.
            return node.GetDataModels();
        }
    }
}
