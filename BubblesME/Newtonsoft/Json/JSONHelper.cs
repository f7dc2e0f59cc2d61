/*
 * Provides two Json.NET settings that both drop null members. Each getter builds a new instance,
 * so a caller may change it without affecting others.
 */
namespace Newtonsoft.Json
{
    public static class JSONHelper
    {
        public static JsonSerializerSettings GetDefaultJSONSetting
        {
            get
            {
                // IgnoreAndPopulate omits default-valued members when writing and fills absent
                // members with their defaults when reading.
                return new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
                };
            }
        }
		
        public static JsonSerializerSettings PopulateDefaultValuesJSONSetting
        {
            get
            {
                return new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Populate
                };
            }
        }
    }
}
