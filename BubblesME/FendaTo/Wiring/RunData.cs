/*
 * Container holding the rows of RunItemData as a single list.
 */
using System.Collections.Generic;

namespace FendaTo.Wiring
{
    public class RunData
    {
        public List<RunItemData> Rows;
    }
}
