/*
 * Holds one string property for JSON mapping.
 */
namespace RestService
{
    public class ExtrusionJson
    {
        public string Extruded_Json { get; set; }
    }
}
