/*
 * Holds the task status, category and priority tables that the task popup uses for its dropdowns
 * and lookups. SetTaskDictionaries copies them out of a server MetadataTable into model structs,
 * and the StatusNames, CategoryNames and PriorityNames properties turn them into dropdown option
 * lists. The name, key and index lookups each scan a table in its enumeration order, so a dropdown
 * position, a name and a key can be mapped onto one another. All state is static and shared by
 * every caller, and every reader treats a table that is still null as empty.
 */
using DraraVel.Eventing;
using RestIntegration;
using RestIntegration.Metadata;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace TaskTracker
{
    /// <summary>
    /// Static metadata tables keyed by id, built from the server metadata. The name lists are
    /// cached the first time they are read and are not rebuilt by SetTaskDictionaries.
    /// </summary>
    public class TaskTrackerModel
    {
        /// <summary>
        /// Null until SetTaskDictionaries runs. Every lookup below checks for null first and then
        /// returns its miss value instead of throwing.
        /// </summary>
        [JsonProperty]
        public static Dictionary<string, TaskStatusModel> TaskStatus;
        [JsonProperty]
        public static Dictionary<string, TaskCategoryModel> TaskCategory;
        [JsonProperty]
        public static Dictionary<string, TaskPriorityModel> TaskPriority;

        private static List<string> statusNames;
        /// <summary>
        /// Reading this before SetTaskDictionaries caches an empty list, and that empty list stays
        /// for the rest of the process. The getter hands out the cached instance itself, so a
        /// caller that changes the list changes it for every later reader.
        /// </summary>
        public static List<string> StatusNames
        {
            get
            {
                if (statusNames == null)
                {
                    statusNames = GetStatusNames();
                }
                return statusNames;
            }
        }

        private static List<string> categoryNames;
        /// <summary>
        /// Follows the same cache-once rule as StatusNames. The cached list is also what
        /// TaskCategoryLookUpFirstKey compares against.
        /// </summary>
        public static List<string> CategoryNames
        {
            get
            {
                if (categoryNames == null)
                {
                    categoryNames = GetCategoryNames();
                }
                return categoryNames;
            }
        }

        private static List<string> priorityNames;
        /// <summary>
        /// Follows the same cache-once rule as StatusNames. PriorityNames lists every entry, so a
        /// position in it equals the index from TaskPriorityIndexById.
        /// </summary>
        public static List<string> PriorityNames
        {
            get
            {
                if (priorityNames == null)
                {
                    priorityNames = GetPriorityNames();
                }
                return priorityNames;
            }
        }

        /// <summary>
        /// Replaces all three tables; a duplicate key in the metadata makes Add throw. Priority
        /// rank is stored as text.
        /// </summary>
        public static void SetTaskDictionaries(MetadataTable meta)
        {
            // The old tables are dropped before any entry is copied. If an Add throws partway
            // through, the tables are left partly filled, and name lists cached earlier keep
            // showing the old names.
            TaskStatus = new Dictionary<string, TaskStatusModel>();
            TaskCategory = new Dictionary<string, TaskCategoryModel>();
            TaskPriority = new Dictionary<string, TaskPriorityModel>();
            foreach (KeyValuePair<string, RestIntegration.Metadata.TaskStatus> item in meta.TaskStatus)
            {
                TaskStatusModel value = new TaskStatusModel
                {
                    name = item.Value.name,
                    order = item.Value.order,
                    isDoneStatus = item.Value.isDoneStatus
                };
                TaskStatus.Add(item.Key, value);
            }
            foreach (KeyValuePair<string, RestIntegration.Metadata.TaskCategory> item2 in meta.TaskCategory)
            {
                TaskCategoryModel value2 = new TaskCategoryModel
                {
                    name = item2.Value.name,
                    productId = item2.Value.productId,
                    workspaceTypeId = item2.Value.workspaceTypeId,
                    workspaceId = item2.Value.workspaceId
                };
                TaskCategory.Add(item2.Key, value2);
            }
            foreach (KeyValuePair<string, RestIntegration.Metadata.TaskPriority> item3 in meta.TaskPriority)
            {
                TaskPriorityModel value3 = new TaskPriorityModel
                {
                    name = item3.Value.name,
                    rank = item3.Value.rank.ToString()
                };
                TaskPriority.Add(item3.Key, value3);
            }
        }

        /// <summary>
        /// Names come out in dictionary enumeration order, which is the order TaskStatusIndexById
        /// counts in. A dropdown built from this list therefore lines up with that index.
        /// </summary>
        private static List<string> GetStatusNames()
        {
            List<string> list = new List<string>();
            if (TaskStatus != null)
            {
                foreach (KeyValuePair<string, TaskStatusModel> item in TaskStatus)
                {
                    list.Add(item.Value.name);
                }
            }
            return list;
        }

        /// <summary>
        /// Unlike the status and priority lists, this list skips other products' entries. A
        /// position in it can differ from the entry's position in TaskCategory.
        /// </summary>
        private static List<string> GetCategoryNames()
        {
            List<string> list = new List<string>();
            if (TaskCategory != null)
            {
                foreach (KeyValuePair<string, TaskCategoryModel> item in TaskCategory)
                {
                    // Only categories of the local product are offered, so a category lookup by
                    // name can still match another product's entry.
                    if (item.Value.productId == BuildData.LocalProductKeyProduct)
                    {
                        list.Add(item.Value.name);
                    }
                }
            }
            return list;
        }

        private static List<string> GetPriorityNames()
        {
            List<string> list = new List<string>();
            if (TaskPriority != null)
            {
                foreach (KeyValuePair<string, TaskPriorityModel> item in TaskPriority)
                {
                    list.Add(item.Value.name);
                }
            }
            return list;
        }

        /// <summary>
        /// Scans every entry, so with duplicate names the last match wins. When nothing matches,
        /// the key is "No Key" and the model is null.
        /// </summary>
        public static (string, TaskStatusModel?) TaskStatusLookUpByName(string name)
        {
            string item = "No Key";
            TaskStatusModel? item2 = null;
            if (TaskStatus != null)
            {
                // There is no break, so every entry is compared even after a match. This is what
                // makes the last duplicate win.
                foreach (KeyValuePair<string, TaskStatusModel> item3 in TaskStatus)
                {
                    if (item3.Value.name == name)
                    {
                        item = item3.Key;
                        item2 = item3.Value;
                    }
                }
            }
            return (item, item2);
        }

        /// <summary>
        /// Uses a linear scan instead of an indexed lookup, but keys are unique, so at most one
        /// entry can match. A null table or an unknown key returns a model with no value.
        /// </summary>
        public static TaskStatusModel? TaskStatusLookUpByKey(string key)
        {
            TaskStatusModel? result = null;
            if (TaskStatus != null)
            {
                foreach (KeyValuePair<string, TaskStatusModel> item in TaskStatus)
                {
                    if (item.Key == key)
                    {
                        result = item.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Position of the id in the dictionary's enumeration order, which is the dropdown order.
        /// An unknown id, or no table, returns the entry count (0 when no table).
        /// </summary>
        public static int TaskStatusIndexById(string id)
        {
            // Counts the entries passed before the id is found. With keys enumerated as a, b, c,
            // id "b" gives 1 and id "z" gives 3.
            int num = 0;
            if (TaskStatus != null)
            {
                foreach (KeyValuePair<string, TaskStatusModel> item in TaskStatus)
                {
                    if (item.Key == id)
                    {
                        break;
                    }
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Follows the same rule as TaskStatusIndexById. With keys p1, p2, id "p2" gives 1, and an
        /// unknown id gives 2, one past the last valid dropdown index.
        /// </summary>
        public static int TaskPriorityIndexById(string id)
        {
            int num = 0;
            if (TaskPriority != null)
            {
                foreach (KeyValuePair<string, TaskPriorityModel> item in TaskPriority)
                {
                    if (item.Key == id)
                    {
                        break;
                    }
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// No product filter is applied here. If two products share a category name, the one
        /// enumerated last is returned, whatever the local product is.
        /// </summary>
        public static (string, TaskCategoryModel?) TaskCategoryLookUpByName(string name)
        {
            string item = "No Key";
            TaskCategoryModel? item2 = null;
            if (TaskCategory != null)
            {
                foreach (KeyValuePair<string, TaskCategoryModel> item3 in TaskCategory)
                {
                    if (item3.Value.name == name)
                    {
                        item = item3.Key;
                        item2 = item3.Value;
                    }
                }
            }
            return (item, item2);
        }

        /// <summary>
        /// Key of the first category offered for this product, or "No Key" when none is offered.
        /// </summary>
        public static string TaskCategoryLookUpFirstKey()
        {
            // A non-empty cached list could only be built while TaskCategory was non-null, and
            // that is what guards the enumeration below.
            if (CategoryNames.Count > 0)
            {
                foreach (KeyValuePair<string, TaskCategoryModel> item in TaskCategory)
                {
                    // Both product and name must match, because another product may use the same
                    // name. If the tables were rebuilt after the list was cached and this name is
                    // gone, no entry matches and the method falls through to "No Key".
                    if (item.Value.productId == BuildData.LocalProductKeyProduct && item.Value.name == CategoryNames[0])
                    {
                        return item.Key;
                    }
                }
            }
            return "No Key";
        }

        public static TaskCategoryModel? TaskCategoryLookUpByKey(string key)
        {
            TaskCategoryModel? result = null;
            if (TaskCategory != null)
            {
                foreach (KeyValuePair<string, TaskCategoryModel> item in TaskCategory)
                {
                    if (item.Key == key)
                    {
                        result = item.Value;
                    }
                }
            }
            return result;
        }

        public static (string, TaskPriorityModel?) TaskPriorityLookUpByName(string name)
        {
            // A miss is shown by the model having no value. The "No Key" text is only what goes
            // with it in the key slot.
            string item = "No Key";
            TaskPriorityModel? item2 = null;
            // "Med" is accepted as a short form of "Medium".
            name = ((name == "Med") ? "Medium" : name);
            if (TaskPriority != null)
            {
                foreach (KeyValuePair<string, TaskPriorityModel> item3 in TaskPriority)
                {
                    if (item3.Value.name == name)
                    {
                        item = item3.Key;
                        item2 = item3.Value;
                    }
                }
            }
            return (item, item2);
        }

        /// <summary>
        /// Follows the same rule as TaskStatusLookUpByKey: an exact key match, or a model with no
        /// value when the key is unknown or there is no table.
        /// </summary>
        public static TaskPriorityModel? TaskPriorityLookUpByKey(string key)
        {
            TaskPriorityModel? result = null;
            if (TaskPriority != null)
            {
                foreach (KeyValuePair<string, TaskPriorityModel> item in TaskPriority)
                {
                    if (item.Key == key)
                    {
                        result = item.Value;
                    }
                }
            }
            return result;
        }
    }
}
