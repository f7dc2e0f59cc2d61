/*
 * One report row per run type, turned into a list of cell strings. Null or empty text fields are
 * left out, so later cells shift left. TotalLength is always present, rounded with group
 * separators.
 */
using System.Collections.Generic;

namespace FendaTo.Wiring
{
    public class RunTypeItemData
    {
        public string Type                { get; set; }
        public string NumberOfRuns        { get; set; }
        public float  TotalLength         { get; set; }
        public string Units               { get; set; }
        public string CostPerUnityMaterials { get; set; }
        public string CostPerUnityLabor   { get; set; }
        public string TotalCost           { get; set; }

        public List<string> GetDataList()
        {
            var retVal = new List<string>();
            if (!string.IsNullOrEmpty(Type))
            {
                retVal.Add(Type);
            }

            if (!string.IsNullOrEmpty(NumberOfRuns))
            {
                retVal.Add(NumberOfRuns);
            }

            // The length cell is always added; 1234.6 formats as "1,235" in a culture that uses a
            // comma separator, and 0 as "0".
            retVal.Add(TotalLength.ToString("###,##0"));
            if (!string.IsNullOrEmpty(Units))
            {
                retVal.Add(Units);
            }

            if (!string.IsNullOrEmpty(CostPerUnityMaterials))
            {
                retVal.Add(CostPerUnityMaterials);
            }

            if (!string.IsNullOrEmpty(CostPerUnityLabor))
            {
                retVal.Add(CostPerUnityLabor);
            }

            if (!string.IsNullOrEmpty(TotalCost))
            {
                retVal.Add(TotalCost);
            }

            return retVal;
        }
    }
}
