using System.Collections.Generic;
using Bubbles_ME.PropertyService;

namespace FendaTo.Wiring
{
    /// <summary>
    /// Rows of a run-type summary report.
    /// </summary>
    public class RunTypeData
    {
        public List<RunTypeItemData> Rows;
    }
}
