/*
 * Holds one bubble's record as plain properties: ids, name, position, four rotation components,
 * description, notes, budget, bubble type, static flag and a linked catalog product.
 */
using UnityEngine;

public class BubbleJson
{
    public string UuId { get; set; }
    public string FloorUuId { get; set; }
    /// <summary>
    /// Unlike the string ids above, RoomId holds a Unity GameObject reference.
    /// </summary>
    public GameObject RoomId { get; set; }
    public string Name { get; set; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
    public float RotationX { get; set; }
    public float RotationY { get; set; }
    public float RotationZ { get; set; }
    public float RotationW { get; set; }
    public string Description { get; set; }
    public string Notes { get; set; }
    public long Budget { get; set; }
    public Bubbles_ME.BubbleMarker.Bubble_Type BubbleType { get; set; }
    public bool IsStatic { get; set; }
    public CatalogProductEntity CatalogProduct { get; set; }



}
