/*
 * Names the node fields in a fixed order that gives each one its implicit number.
 */
namespace RestIntegration
{
    /// <summary>
    /// The fields of a node that a patch sends.
    /// </summary>
    public enum NodeField
    {
        Title,
        BackgroundColor,
        IsInitialized,
        TimeStamp,
        WorkspaceAttributes,
        UUID,
        Parent,
        FolderAttributes,
        Budget,
        ProjectProperty,
        ProjectPurpose,
        AssetAttributes,
        Scale,
        ExtrusionData,
        MEScaleFactor,
        Cost,
        SelectedFloorPlan,
        FloorAttributes,
        FloorUUID,
        BorderWalls,
        RoomType,
        RoomColor,
        Position,
        PoleHeight,
        EndPole,
        StartPole,
        WallHeight,
        WallType,
        Rotation,
        RoomUUID,
        PrefabName,
        Locked,
        Name,
        AssetTypeID,
        AutoLayerID,
        OverrideLayerID,
        LayerState,
        Description,
        Notes,
        /// <summary>
        /// Implicit values run from Title at 0 to Type at 39; adding members only at the end keeps
        /// existing numbers unchanged.
        /// </summary>
        Type
    }
}
