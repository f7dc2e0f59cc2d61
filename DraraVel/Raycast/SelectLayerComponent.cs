namespace DraraVel.Raycast
{
    /// <summary>
    /// Selectable parts of a node that a touch can hit, by the tag their colliders carry; the name is
    /// the message type that the selection is sent with.
    /// </summary>
    public enum SelectLayerComponent
    {
        ScaleMarker
    }
}
