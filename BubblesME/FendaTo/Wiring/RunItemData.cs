using System.Collections.Generic;

namespace FendaTo.Wiring
{
    public class RunItemData
    {
        public string Type        { get; set; }
        public string Name        { get; set; }
        public float  TotalLength { get; set; }
        public string Units       { get; set; }

        /// <summary>
        /// Builds one report row and skips empty text fields, but the length cell, such as "1,235",
        /// is always added.
        /// </summary>
        public List<string> GetDataList()
        {
            var retVal = new List<string>();
            if (!string.IsNullOrEmpty(Type))
            {
                retVal.Add(Type);
            }

            if (!string.IsNullOrEmpty(Name))
            {
                retVal.Add(Name);
            }

            retVal.Add(TotalLength.ToString("###,##0"));
            if (!string.IsNullOrEmpty(Units))
            {
                retVal.Add(Units);
            }

            return retVal;
        }
    }
}
