using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;

namespace Extrusion_Raw2Type
{
    /// <summary>
    /// Point object, stores the X and Y values of a point-
    /// We use our own custom object to store Vector2 data, to avoid issues with serializing/deserializing Vector2 objects
    /// </summary>
    public class Point {
        /// <summary>
        /// Plan coordinates. The converter treats y as the scene's z axis.
        /// </summary>
        public float x { get; set; }
        public float y { get; set; }
        /// <summary>
        /// Convert point to Vector2 object
        /// </summary>
        public Vector2 ToVector2 ()
        {
            return new Vector2(x, y);
        }
        public Point(float X = 0, float Y = 0)
        {
            this.x = X;
            this.y = Y;
        }
    }
    /// <summary>
    /// WallPair object, stores the PoleId's and points for a wall pair-
    /// </summary>
    public class WallPair
    {
        public List<Point> Points { get; set; }
        public float WallWidth { get; set; }
        /// <summary>
        /// Defaults to the same height used as the converter's DefaultYScale.
        /// </summary>
        public float WallHeight { get; set; } = 2.7432f;
        public string WallId { get; set; }
        public string PoleId_1 { get; set; }
        public string PoleId_2 { get; set; }
        public string BubbleId { get; set; }
    }
    /// <summary>
    /// Wall Pairs object, used to auto create JSON object on deserialization.
    /// <para>This object chains onto the Extruded_Json object, and is used to store
    /// each Wall, Window, or Door, WallPair as a seperate object in the JSON Feed</para>
    /// </summary>
    public class WallPairs
    {
        /// <summary>
        /// Converters read Points[0] and Points[1] of WallPair, so it must be non-null and hold at
        /// least two points.
        /// </summary>
        public WallPair WallPair { get; set; }
    }
    /// <summary>
    /// JSON Object used to store incoming extrusion JSON files.
    /// <para> Contains all variations of extrusion JSON files along with their bounding data </para>
    /// </summary>
    public class Extruded_Json {
        public float ImgWidth { get; set; }
        public float ImgHeight { get; set; }
        public float ScaleFactor { get; set; }
        /// <summary>
        /// Each list may be absent from the JSON and so be null.
        /// </summary>
        public List<WallPairs> WallPosition { get; set; }
        public List<WallPairs> DoorPosition { get; set; }
        public List<WallPairs> WindowPosition { get; set; }
        public bool Ext { get; set; }
        public float TotalTime { get; set; }
        public float Rotation { get; set; }
    }
    /// <summary>
    /// Another JSON object used in similar functionality to Extruded_Json
    /// <para>This ones primary purpose is to house the Extruded_Json object in a seperate object,
    /// in the case the Extruded_Json object is stored as a string in our backend</para>
    /// </summary>
    public class Extruded
    {
        public string extruded_json { get; set; }
    }
    public class FloorImageResult
    {
        public Extruded result { get; set; }
    }
    public class FloorAssets
    {
        public List<WallPairs> Assets { get; set; }
    }
}
