using System.Collections.Generic;
using UnityEngine;

namespace ARMeasure
{
    /// <summary>
    /// Draws the lines of the AR floor drawing; sLinesList holds the lines drawn so far.
    /// </summary>
    public class LinesController : measureLine
    {
        public static List<GameObject> sLinesList = new List<GameObject>();
    }
}
