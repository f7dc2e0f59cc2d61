/*
 * Holds a floor extrusion: size, wall, door and window segments as point arrays, a path and a
 * floor-plan texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Extrusion
{
    public int Width;
    public int Height;
    public List<Vector2[]> WallSegments;
    public List<Vector2[]> DoorSegments;
    public List<Vector2[]> WindowSegments;
    public string Path;
    public Texture FloorPlan;
}
