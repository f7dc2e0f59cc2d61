/*
 * Loads server-side configuration through CAPI and keeps it in static state. Endpoint definitions
 * and external URLs are cached as name-keyed dictionaries: the async getters fill the cache on
 * first use, while the NoAsync variants only read it and return null until something has filled
 * it. The metadata and taxonomy loaders deserialize MetadataTable responses and hand them to
 * RoleData, the task tracker and EstimateData, and flags keep a successful load from running
 * again. The public async void methods run fire-and-forget, so callers can neither await them nor
 * see their exceptions.
 */
using Newtonsoft.Json;
using RestIntegration.Metadata;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace RestService
{
    internal static class NORMETOEndpoints
    {
        /// <summary>
        /// This cache stays null until an import succeeds. A failed import stores null, so the next
        /// ??= tries again.
        /// </summary>
        [Header("Json Import")]

        private static Dictionary<string, JSONEndPoint> EndpointsWithParams;
        private static Dictionary<string, System.Uri> ExternalURLs;

        /// <summary>
        /// Each flag is set from its loader's result, so a failed load leaves it false and the next
        /// call retries.
        /// </summary>
        private static bool GotMetaDataTables;
        private static bool GotTaxonomyTables;

        private static async Task<Dictionary<string, JSONEndPoint>> ImportFromJson()
        {
            var schemaResults = await CAPI.GetAppSchema(BuildData.GetClientInfo);

            if (schemaResults.isSuccess)
            {
                List<JSONEndPoint> tempList = JsonConvert.DeserializeObject<List<JSONEndPoint>>(schemaResults.Message);
                Dictionary<string, JSONEndPoint> tempDictionary = new Dictionary<string, JSONEndPoint>();
                foreach (var item in tempList)
                {
                    // This entry is stored under its replacement name, so lookups must use the new
                    // name. The old name is not a key.
                    if(item.Name == "GET - DrupalGetPortfolios")
                    {
                        item.Name = "GET - ServerAPIGetFolders";
                    }
                    // When names repeat, the first entry is kept and later ones are only logged.
                    if (!tempDictionary.ContainsKey(item.Name))
                    {
                        tempDictionary.Add(item.Name, item);
                    }
                    else
                    {
                        Debug.LogError("Duplicate Endpoint Name [" + item.Name + "]");
                    }
                }

                return tempDictionary;
            }

            // On failure the method returns null, which the getters log as a retrieval problem and
            // which leaves the cache open to a retry.
            return null;
        }

        internal static async Task<Dictionary<string, System.Uri>> ImportExternalURLs()
        {
            var schemaResults = await CAPI.ExternalURLs(BuildData.GetClientInfo);

            if (schemaResults.isSuccess)
            {
                List<CAPIExternalURL> tempList = JsonConvert.DeserializeObject<List<CAPIExternalURL>>(schemaResults.Message);
                Dictionary<string, System.Uri> tempDictionary = new Dictionary<string, System.Uri>();
                foreach (var item in tempList)
                {
                    // Unlike the endpoint import, a duplicate name makes Add throw, and so does a
                    // malformed URL in the Uri constructor. The exception surfaces in whoever
                    // awaited the import.
                    tempDictionary.Add(item.Name, new System.Uri(item.URL));
                }
                return tempDictionary;
            }

            return null;
        }

        internal static async Task<bool> ImportMetaDataTables()
        {
            var schemaResults = await CAPI.GetRoleMetaData(BuildData.GetClientInfo);

            if (schemaResults.isSuccess)
            {
                MetadataTable table = JsonConvert.DeserializeObject<MetadataTable>(schemaResults.Message);
                // Only a successful fetch reaches these calls. The single table goes to role data
                // and the task tracker before the remote user is set, and returning true stops
                // GetMetaDataTables from fetching again.
                RestIntegration.RoleData.Init(table);
                TaskTracker.TaskTrackerModel.SetTaskDictionaries(table);
                ImageDupeUsed.SetTestData();
                RestIntegration.UserData.SetRemoteUser(RestIntegration.UserData.User);
                return true;
            }
            return false;
        }

        internal static async Task<bool> ImportPropertiesTaxonomy()
        {
            var result = await CAPI.GetTaxonomy(BuildData.GetClientInfo, "properties");
            if (result.isSuccess)
            {
                MetadataTable table = JsonConvert.DeserializeObject<MetadataTable>(result.Message);
                // A response without this attribute still counts as success: no dictionaries are
                // built, yet true is returned.
                if (table.PropertiesModeAttribute != null)
                {
                    Estimates.EstimateData.ConvertPropertiesTaxonomyToDicts(table);
                }
                return true;
            }
            return false;
        }

        internal static async Task<bool> ImportAssetNamesTaxonomy()
        {
            var result = await CAPI.GetTaxonomy(BuildData.GetClientInfo, "assetType");
            if (result.isSuccess)
            {
                MetadataTable table = JsonConvert.DeserializeObject<MetadataTable>(result.Message);
                if (table.AssetTypeModeAttribute != null)
                {
                    Estimates.EstimateData.ConvertAssetTypesTaxonomyToDicts(table);
                }
                return true;
            }
            return false;
        }

        internal static async Task<bool> ImportEstimatesTaxonomy()
        {
            var result = await CAPI.GetTaxonomy(BuildData.GetClientInfo, "material-estimations");
            if (result.isSuccess)
            {
                // Unlike the sibling loaders, this one passes the table to Init without checking
                // any attribute first.
                Estimates.EstimateData.Init(JsonConvert.DeserializeObject<MetadataTable>(result.Message));
                return true;
            }
            return false;
        }

        internal static async Task<bool> ImportOpeningsTaxonomy()
        {
            var result = await CAPI.GetTaxonomy(BuildData.GetClientInfo, "openings");
            if (result.isSuccess)
            {
                Estimates.EstimateData.ConvertOpeningsTaxonomyToDicts(JsonConvert.DeserializeObject<MetadataTable>(result.Message));
                return true;
            }
            return false;
        }

        internal static async Task<bool> ImportCableTaxonomy()
        {
            var result = await CAPI.GetTaxonomy(BuildData.GetClientInfo, "cables");
            if (result.isSuccess)
            {
                MetadataTable table = JsonConvert.DeserializeObject<MetadataTable>(result.Message);
                if (table.CableModeAttribute != null)
                {
                    Estimates.EstimateData.ConvertCableTaxonomyToDicts(table);
                }
                return true;
            }
            return false;
        }

        internal static async Task<JSONEndPoint> GetEndpointByName(string name, string collectionName = "")
        {
            EndpointsWithParams ??= await ImportFromJson();

            if (EndpointsWithParams == null)
            {
                Debug.LogError("There was an issue retrieving endpoints from the server");
                return null;
            }

            // An unknown name is logged and returns null, so callers must check the result. Names
            // must match exactly, including case.
            if (!EndpointsWithParams.ContainsKey(name))
            {
                Debug.LogError("The requested endpoint '" + name + "' doesn't exist");
                return null;
            }

            return EndpointsWithParams[name];
        }

        internal static async Task<System.Uri> GetExternalURL(string name)
        {
            // This follows the same lazy pattern as the endpoints: the first call awaits the
            // download, and later calls read the cached dictionary.
            ExternalURLs ??= await ImportExternalURLs();

            if (ExternalURLs == null)
            {
                Debug.LogError("There was an issue retrieving external urls from the server");
                return null;
            }

            if (!ExternalURLs.ContainsKey(name))
            {
                Debug.LogError("The requested url '" + name + "' doesn't exist");
                return null;
            }

            return ExternalURLs[name];
        }

        public static async void GetEndpoints()
        {
            // This runs as async void, so the caller cannot await completion or catch its
            // exceptions. Code that reads the cache right after calling it may still see null.
            EndpointsWithParams ??= await ImportFromJson();
            Debug.Log(string.Format("<color=orange>Get Enpoints [{0}]</color>", EndpointsWithParams.Count));
        }

        /// <summary>
        /// NON-ASYNC FUNCTION
        /// </summary>
        public static JSONEndPoint GetEndpointByNameNonAsyn(string name, string collectionName = "")
        {
            // This reads the cache only and never starts a download. It returns null with an error
            // log until GetEndpoints or GetEndpointByName has filled the cache.
            if (EndpointsWithParams == null)
            {
                Debug.LogError("There was an issue retrieving endpoints from the server");
                return null;
            }

            if (!EndpointsWithParams.ContainsKey(name))
            {
                Debug.LogError("The requested endpoint '" + name + "' doesn't exist");
                return null;
            }

            return EndpointsWithParams[name];
        }

        public static async void GetExternalEndpoints()
        {
            ExternalURLs ??= await ImportExternalURLs();
            Debug.Log(string.Format("<color=orange>Get External Enpoints [{0}]</color>", ExternalURLs.Count));
        }

        public static async void GetMetaDataTables()
        {
            // After a success the flag stays true, and later calls do nothing.
            if (!GotMetaDataTables)
            {
                GotMetaDataTables = await ImportMetaDataTables();
            }
        }

        public static async void GetTaxonomyTables()
        {
            if (!GotTaxonomyTables)
            {
                // The loaders run one after another, and the first four results are discarded.
                // Only the openings result sets the flag, so a failure there reruns the whole
                // sequence on the next call, while earlier failures are not retried once openings
                // succeeds.
                await ImportPropertiesTaxonomy();
                await ImportAssetNamesTaxonomy();
                await ImportEstimatesTaxonomy();
                await ImportCableTaxonomy();
                GotTaxonomyTables = await ImportOpeningsTaxonomy();   
            }
        }

        internal static System.Uri GetExternalURLNoAsync(string name)
        {
            // Like GetEndpointByNameNonAsyn, this depends on GetExternalEndpoints or
            // GetExternalURL having filled the cache earlier.
            if (ExternalURLs == null)
            {
                Debug.LogError("There was an issue retrieving external urls from the server");
                return null;
            }

            if (!ExternalURLs.ContainsKey(name))
            {
                Debug.LogError("The requested url '" + name + "' doesn't exist");
                return null;
            }

            return ExternalURLs[name];
        }
    }
}
