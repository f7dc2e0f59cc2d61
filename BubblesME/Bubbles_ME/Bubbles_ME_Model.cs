/*
 * Plain data classes for floor-plan JSON read with Newtonsoft.Json. FloorImageResult wraps
 * Extruded, which holds its payload as a string, not as a nested object. Extruded_Json carries
 * image size, scale factor and rotation, plus wall, door and window lists. Each list entry wraps
 * one WallPair of points, size, and pole and bubble ids, and FloorAssets reuses that wrapper.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using DraraVel.Eventing;

namespace Bubbles_ME {
    public class Point {
        public float x { get; set; }
        public float y { get; set; }
        public Vector2 ToVector2() {
            return new Vector2 (x, y);
        }
        /// <summary>
        /// Both coordinates default to 0, so new Point() is the origin.
        /// </summary>
        public Point(float X = 0, float Y = 0) {
            this.x = X;
            this.y = Y;
        }
    }
    public class WallPair {
        public List<Point> Points { get; set; }
        public float WallWidth { get; set; }
        /// <summary>
        /// Stays 2.7432 when the source JSON has no WallHeight, as Newtonsoft only sets properties
        /// it finds.
        /// </summary>
        public float WallHeight { get; set; } = 2.7432f;
        public string WallId { get; set; }
        public string PoleId_1 { get; set; }
        public string PoleId_2 { get; set; }
        public string BubbleId { get; set; }
    }
    public class WallPairs {

        /// <summary>
        /// Each list entry nests its WallPair under a "WallPair" key instead of being the pair
        /// itself.
        /// </summary>
        public WallPair WallPair { get; set; }

    }
    public class Extruded_Json {
        public float ImgWidth { get; set; }
        public float ImgHeight { get; set; }
        public float ScaleFactor { get; set; }
        public List<WallPairs> WallPosition { get; set; }
        public List<WallPairs> DoorPosition { get; set; }
        public List<WallPairs> WindowPosition { get; set; }
        public bool Ext { get; set; }
        public float TotalTime { get; set; }
        public float Rotation { get; set; }
    }
    public class Extruded {
        public string extruded_json { get; set; }
    }
    public class FloorImageResult {

        public Extruded result { get; set; }

    }
    public class FloorAssets {

        public List<WallPairs> Assets { get; set; }

    }
}
