/*
 * Turns a floor's stored extrusion JSON into asset NodeModels and keeps them in one shared static
 * list, read through GetExtrusionAssets and cleared through SetExtrusionAssetToNull. The
 * conversion deserialises floor.ExtrusionData and hands it, with the floor's UuId, to
 * Extrusion_Raw2Type for raw records. Each record becomes a local asset node parented to the
 * floor, and doors and windows get their sizes reset to fixed inch-based values.
 */
using RestIntegration;
using Bubbles_ME;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ExtrusionToAssets
{
    /// <summary>
    /// Null until a conversion has run, and again after SetExtrusionAssetToNull; callers must
    /// handle null.
    /// </summary>
    private static List<NodeModel> Assets;
    
    public static List<NodeModel> GetExtrusionAssets()
    {
        return Assets;
    }

    public static void SetExtrusionAssetToNull()
    {
        Assets = null;
    }
    

    public static void ConvertExtrusionToAssets(NodeModel floor, Extruded_Json extrusion = null)
    {
        // Work happens only when no extrusion is passed in; a non-null argument leaves Assets as
        // it was.
        if (extrusion == null)
        {
            List<Extrusion_Raw2Type.BaseNodeModel> extrusionAssets = Extrusion_Raw2Type.ExtrusionToAssets.ConvertExtrusionRecord(JsonConvert.DeserializeObject<Extruded_Json>(floor.ExtrusionData), floor.UuId);
            // Each conversion replaces the list, so earlier results are dropped rather than added
            // to.
            Assets = new List<NodeModel>();
            // Sizes are given in inches and converted to metres. The 36-inch value becomes the
            // door's horizontal run, the 80-inch value its Y scale, the 40-inch value its Y
            // position, and the 9-inch value its thickness.
            float DOOR_LENGTH = MathUtils.InchesToMeters(36);
            float DOOR_WIDTH = MathUtils.InchesToMeters(80);
            float DOOR_HEIGHT = MathUtils.InchesToMeters(40);
            float DOOR_THICKNESS = MathUtils.InchesToMeters(9);
            foreach (Extrusion_Raw2Type.BaseNodeModel assetRaw in extrusionAssets)
            {
                NodeModel item = new NodeModel
                {
                    Title = assetRaw.name,
                    Position = new Point3(assetRaw.PositionX, assetRaw.PositionY, assetRaw.PositionZ),
                    Rotation = new Point4(assetRaw.RotationX, assetRaw.RotationY, assetRaw.RotationZ, assetRaw.RotationW),
                    Scale = new Point3(assetRaw.ScaleX, assetRaw.ScaleY, assetRaw.ScaleZ),
                    PrefabName = assetRaw.prefabName,
                    UuId = assetRaw.id,
                    LinkedFloorUUID = assetRaw.floorId,
                    Type = NodeType.Asset,
                    DateTimeStamp = assetRaw.lastSync,
                    WallHeight = Bubbles_ME_Data.MEData.DefaultWallHeightinMeter,
                    ParentUuId = assetRaw.floorId,
                    ParentType = NodeType.Floor,
                    IsLocal = true
                };

                if (item.PrefabName == "Door")
                {
                    // The larger of X and Z is taken as the run along the wall. For example, raw
                    // scale (2, 1, 0.1) becomes x = 36 in and z = 9 in, while (0.1, 1, 2) becomes
                    // x = 9 in and z = 36 in.
                    if (item.Scale.x > item.Scale.z)
                    {
                        item.Scale.x = DOOR_LENGTH;
                        item.Scale.z = DOOR_THICKNESS;
                    }
                    else
                    {
                        item.Scale.x = DOOR_THICKNESS;
                        item.Scale.z = DOOR_LENGTH;
                    }

                    item.Scale.y = DOOR_WIDTH;
                    // This replaces the raw Y position, so every door sits at the same height.
                    item.Position.y = DOOR_HEIGHT;
                }
                if (item.PrefabName == "Window")
                {
                    // Windows keep their length and height; only the smaller horizontal axis is
                    // set to the 9-inch thickness.
                    if (item.Scale.x > item.Scale.z)
                    {
                        item.Scale.z = DOOR_THICKNESS;
                        
                    }
                    else
                    {
                        item.Scale.x = DOOR_THICKNESS;
                        
                    }
                    
                }

                // Records of every prefab name are added, not only doors and windows.
                Assets.Add(item);
            }
        }
    }

}
