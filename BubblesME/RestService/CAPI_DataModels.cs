using System.Collections.Generic;
using Bubbles_ME;

namespace RestService
{
    /// <summary>
    /// Data that is sent to the extrusion route of the CAPI
    /// </summary>
    public class NewExtrusionData
    {
        /// <summary>
        /// The original width of the supplied image
        /// </summary>
        public float ImgWidth;

        /// <summary>
        /// The original height of the supplied image
        /// </summary>
        public float ImgHeight;

        /// <summary>
        /// List of walls detected by takeoff
        /// </summary>
        public List<Wall> WallData;

        /// <summary>
        /// List of Doors detected by takeoff
        /// </summary>
        public List<Wall> DoorData;
       
        /// <summary>
        /// List of windows detected by takeoff
        /// </summary>
        public List<Wall> WindowData;
       
        /// <summary>
        /// List of appliances detected by takeoff
        /// </summary>
        public List<Appliance> ApplianceData;
    }

    /// <summary>
    /// Data for a 2d wall used or received during extrusion.
    /// </summary>
    public class Wall
    {
        /// <summary>
        /// Points of the wall polyline in image space, matching ImgWidth and ImgHeight.
        /// </summary>
        public List<Point> Points;
        /// <summary>
        /// Default height applied to any wall whose height is not supplied; the value is in the
        /// same units the server expects for heights.
        /// </summary>
        public float Height = 2.7432f;
    }

    /// <summary>
    /// A 2d representation for appliance, door and window data for extrusion 
    /// </summary>
    public class Appliance
    {
        public string Name;
        public List<Point> Points;
        /// <summary>
        /// Has no default, unlike Wall, so it is 0 unless set.
        /// </summary>
        public float Height;
    }
}
