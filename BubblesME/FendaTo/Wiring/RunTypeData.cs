/*
 * Container holding the rows of RunTypeItemData as a single list.
 */
using System.Collections.Generic;

namespace FendaTo.Wiring
{
    public class RunTypeData
    {
        public List<RunTypeItemData> Rows;
    }
}
