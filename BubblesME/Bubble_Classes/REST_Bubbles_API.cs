/*
 * Shapes for bubble records and the envelopes around them. Root carries one Bubble under
 * result.bubble, and Roots carries a list under result.bubbles. Both add a status string and an
 * integer statusCode. The classes hold no logic and only give each field a named, typed slot.
 */
using System.Collections.Generic;

namespace Bubble_Classes {
    public class Bubble {
        public int budget { get; set; }
        public string description { get; set; }
        public int floorId { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string notes { get; set; }
        /// <summary>
        /// Typed as object rather than a number or string, so whatever value is assigned is kept as
        /// is, and readers must check its runtime type before using it.
        /// </summary>
        public object roomId { get; set; }
        public float rotationW { get; set; }
        public float rotationX { get; set; }
        public float rotationY { get; set; }
        public float rotationZ { get; set; }
        public float x { get; set; }
        public float y { get; set; }
        public float z { get; set; }
        public bool isStatic { get; set; }
        public Bubbles_ME.BubbleMarker.Bubble_Type BubbleType { get; set; }
    }

    public class Result {
        public Bubble bubble { get; set; }
    }

    public class Results {
        public List<Bubble> bubbles { get; set; }
    }

    public class Root {
        public Result result { get; set; }
        public string status { get; set; }
        public int statusCode { get; set; }
    }

    public class Roots {
        public Results result { get; set; }
        public string status { get; set; }
        public int statusCode { get; set; }
    }
}
