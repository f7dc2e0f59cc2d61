using UnityEngine;
using UnityEngine.UI;

namespace ARMeasure
{
    /// <summary>
    /// Controls the AR measuring interface; holds the unit lengths are shown in.
    /// </summary>
    public class UIController : MonoBehaviour
    {
        public static UIController Instance;

        public MeasureUnit Unit { get; private set; } = MeasureUnit.FT;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Sets the unit; toggle is the toggle that picked it, or null when it is set from code.
        /// </summary>
        public void selectUnitMode(Toggle toggle, MeasureUnit unit)
        {
            Unit = unit;
        }
    }
}
