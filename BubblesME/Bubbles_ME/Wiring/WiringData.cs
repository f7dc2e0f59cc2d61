/*
 * Keeps a static cache of run types keyed by id for the current Workspace node, along with the
 * server calls that create, patch and delete them. UpdateRunTypes reloads the whole cache, and
 * GetRunTypeById looks types up with DefaultRunType as the fallback. CreateRunType and
 * DeleteRunType also adjust the cache, while UpdateRunType only sends the patch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendaTo.Framework;
using RestIntegration;
using RestService;
using Newtonsoft.Json;

namespace Bubbles_ME.Wiring
{
    public static class WiringData
    {
        private static Dictionary<string, RunType> RunTypeDict = new Dictionary<string, RunType>();

        /// <summary>
        /// The fallback that GetRunTypeById returns for empty or unknown ids; RunItem puts it first
        /// in its dropdown.
        /// </summary>
        public static readonly RunType DefaultRunType = new RunType
        {
            id = "e7d9352a-0f26-4213-b135-5e8c146ab694",
            name = "None",
            color = "808080"
        };

        public static readonly RunType AllRunTypes = new RunType
        {
            id = "00000000-0000-0000-0000-000000000000",
            name = "All",
            color = "808080"
        };

        private static NodeType RunTypeNodeType = NodeType.Workspace;

        /// <summary>
        /// Returns (nodeId, nodeTypeId) in that order for the Workspace node type; nodeId is null
        /// when the user has no current node.
        /// </summary>
        public static (string, string) GetRunTypeNodeData()
        {
            string nodeTypeId = RoleData.GetNodeTypeIdByName(RunTypeNodeType.ToString());
            string nodeId = UserData.GetCurrentNode(RunTypeNodeType)?.id;

            return (nodeId, nodeTypeId);
        }

        public static async Task UpdateRunTypes()
        {
            // The cache is cleared before the request, so during the await, and after a failed,
            // empty or "{}" response, it holds no types and lookups fall back to DefaultRunType.
            RunTypeDict.Clear();
            (string nodeId, string nodeTypeId) = GetRunTypeNodeData();
            SimpleWebResult gRunTypes =
                await CAPI.GetRunTypeByNodeId(UserData.User.id, nodeId, nodeTypeId, BuildData.GetClientInfo);
            if (!gRunTypes.isSuccess)
            {
                return;
            }

            if (string.IsNullOrEmpty(gRunTypes.Message) || gRunTypes.Message == "{}")
            {
                return;
            }

            RunType[] getRunTypes = JsonConvert.DeserializeObject<RunType[]>(gRunTypes.Message);
            if (getRunTypes == null)
            {
                return;
            }

            foreach (RunType runType in getRunTypes)
            {
                // Dictionary.Add throws if the response repeats an id.
                RunTypeDict.Add(runType.id, runType);
            }
        }

        /// <summary>
        /// Returns a new list on each call, so callers can sort it without touching the cache; the
        /// items come in the dictionary's order.
        /// </summary>
        public static List<RunType> GetAllRunTypes()
        {
            List<RunType> getAllRunTypes = new List<RunType>();
            if (RunTypeDict != null)
            {
                getAllRunTypes = new List<RunType>(RunTypeDict.Values);
            }

            return getAllRunTypes;
        }

        /// <summary>
        /// An empty id, an empty cache and an id not in the cache all yield DefaultRunType rather
        /// than an error.
        /// </summary>
        public static RunType GetRunTypeById(string runTypeId)
        {
            if (string.IsNullOrEmpty(runTypeId))
            {
                return DefaultRunType;
            }

            if (RunTypeDict == null || RunTypeDict.Count == 0)
            {
                return DefaultRunType;
            }

            if (!RunTypeDict.ContainsKey(runTypeId))
            {
                return runTypeId == DefaultRunType.id ? DefaultRunType : DefaultRunType;
            }

            return RunTypeDict[runTypeId];
        }

        /// <summary>
        /// The local entry is removed right after the server call is issued; that call's result is
        /// not checked here.
        /// </summary>
        public static void DeleteRunType(string runTypeId)
        {
            CAPI.DeleteRunType(UserData.User.id, runTypeId, BuildData.GetClientInfo);
            RunTypeDict.Remove(runTypeId);
        }

        public static void UpdateRunType(RunType runType)
        {
            CAPI.PatchRunType(UserData.User.id, runType, BuildData.GetClientInfo);
        }

        private static void AddLocalRunType(RunType runType)
        {
            RunTypeDict[runType.id] = runType;
        }

        /// <summary>
        /// On success the server's id is copied onto the caller's object, and that same object is
        /// cached. It returns false if the call fails or the body parses to null.
        /// </summary>
        public static async Task<bool> CreateRunType(RunType newRunType)
        {
            SimpleWebResult rResult = await CAPI.CreateRunType(UserData.User.id, newRunType, BuildData.GetClientInfo);
            // Parsed only after the success check, so a failure body is not parsed.
            if (!rResult.isSuccess || string.IsNullOrEmpty(rResult.Message))
            {
                return false;
            }

            RunType newRunResult = JsonConvert.DeserializeObject<RunType>(rResult.Message);
            if (newRunResult != null)
            {
                newRunType.id = newRunResult.id;
                AddLocalRunType(newRunType);
                return true;
            }

            return false;
        }
    }
}
