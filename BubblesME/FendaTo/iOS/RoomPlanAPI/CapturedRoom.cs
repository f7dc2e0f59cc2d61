using System;
using UnityEngine;

namespace FendaTo.iOS.RoomPlanAPI
{
    /// <summary>
    /// Fields are public and named after the JSON keys for JsonUtility. The object-typed fields are
    /// not serialized by it, so the manual parse writes categories and confidences separately.
    /// </summary>
    [Serializable]
    public sealed class CapturedRoom
    {
        public enum Confidence
        {
            invalid,
            low,
            medium,
            high
        }

        [Serializable]
        public sealed class Surface
        {
            public enum Category
            {
                invalid,
                door,
                opening,
                wall,
                window,
            }

            // Defines the type of surface.
            public object category;
            public object confidence;
            public Category categoryEnum;
            public Confidence confidenceEnum;

            // Completion state for each edge of the surface.
            // Whether the surface has a complete boundary is inferred from the completion state.
            public object[] completedEdges;

            // Refers to the width, height, and optionally depth, of the surface, respectively, in meters.
            // But as of iOS 17.1 most of the time if we see this the depth at least is invalid.
            public float[] dimensions;

            // The transform represents a 4x4 matrix stored in column-major order.
            public float[] transform;

            // Refers to the identifier of the object that contains this surface (e.g. basically a parent).
            // so that way a floor is the parent to a surface.
            public string parentIdentifier;
            public string identifier;
            
            public object curve;
        }
        
        [Serializable]
        public sealed class Object
        {
            public enum Category
            {
                invalid,
                bathtub,
                bed,
                chair,
                dishwasher,
                fireplace,
                oven,
                refrigerator,
                sink,
                sofa,
                stairs,
                storage,
                stove,
                table,
                television,
                toilet,
                washerDryer,
            }

            public object category;
            public object confidence;
            public Category categoryEnum;
            public Confidence confidenceEnum;
            
            // Refers to the width, height, and optionally depth, of the object, respectively, in meters.
            public float[] dimensions;

            // The transform represents a 4x4 matrix stored in column-major order.
            public float[] transform;
        

            public string identifier;
        }
        
        public Surface[] walls;
        public Surface[] doors;
        public Surface[] windows;
        public Surface[] openings;
        public Object[] objects;
    }
}
