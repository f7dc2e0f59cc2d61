using Newtonsoft.Json;
using RestService;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RestIntegration
{
    /// Creates a NodeModel instance for each Node in the RESTService.NodeEntities.data list, and 
    /// optionally know how to get data from the NodeEntities.included list if it exists.
    public class NodeEntitiesExtension : NodeEntities
    {
        /// <summary>
        /// return two lists of node models and group models, extracted from the data
        /// </summary>
        /// <returns></returns>
        public (List<NodeModel> nodeModels, List<GroupModel> groupModels, Dictionary<string, FileModel> fileModels) GetDataModels()
        {
            // Only when both lists are absent is a null triple returned; if either list exists,
            // the caller gets three non-null collections, which may be empty.
            if (data == null && included == null)
                return (null, null, null);

            //Lets start with all NodeModels are nodes with a regular NodeData in the 'data' field of the RestService.NodeEntities
            var nodeModelsDictionary = new Dictionary<string, NodeModel>();

            //for now no groups are created, when we do get groups they would be created from GroupData items
            var groupModels = new List<GroupModel>();

            var fileModels = new Dictionary<string, FileModel>();

            //but we want to read all the data, including the 'included' field of the RestService.NodeEntities
            //read in all data
            var entityDataList = new List<Data>();
            // Entries from data are added before entries from included, so the nodes in data are
            // registered before any group content in included is checked against them.
            if (data != null)
                entityDataList.AddRange(data);

            if (included != null)
                entityDataList.AddRange(included);

            //for each data read it in
            foreach (var entityData in entityDataList)
            {
                // An exact match is needed for files, but the other two branches use Contains. A
                // file--file entry would never contain "node--", yet the order still decides which
                // branch wins for any type matching both of the later patterns.
                if (entityData.type == "file--file")
                {
                    var fileModel = new FileModel()
                    {
                        UuId = entityData.id,
                        FileName = entityData.attributes.filename,
                        URL = entityData.attributes.uri.url
                    };

                    // Add throws on a duplicate id, so the same file appearing twice across data
                    // and included would abort the whole call.
                    fileModels.Add(fileModel.UuId, fileModel);
                }
                //but the 'included' also contains two more items, the group_content--workspace-group_node-asset which is a way that Drupal link assets and node models, and the node--asset items that are models
                //if this is a group content, we just need to add the child id to the group
                else if (entityData.type.Contains("group_content--workspace-group_node-"))
                {
                    var entityId = entityData.relationships.entity_id.data.id;
                    // This lookup only finds nodes added earlier in the loop. A group content
                    // entry that comes before its node is skipped.
                    if (nodeModelsDictionary.ContainsKey(entityId))
                    {
                        // The parent node and the wrapper built here are not stored or returned,
                        // so this branch leaves the result unchanged.
                        var parentNodeModel = nodeModelsDictionary[entityId];
                        NodeEntityExtension groupContentNode = new NodeEntityExtension();
                        groupContentNode.data = entityData;
                    }
                }
                //Handle all "node--" types since these are Drupal Node entities
                else if (entityData.type.Contains("node--"))
                {
                    var nodeEntityExtension = new NodeEntityExtension() { data = entityData };
                    NodeModel node = nodeEntityExtension.GetNodeModel();
                    if (node != null)
                    {
                        // Add throws if the same node uuid appears in both data and included.
                        nodeModelsDictionary.Add(node.UuId, node);
                    }
                }
            }
            // The node list keeps no defined order, because it comes from the dictionary's values.
            return (nodeModelsDictionary.Values.ToList(), groupModels, fileModels);
        }
    }
}
