/*
 * Builds new in-memory models for nodes, groups and files, each with a freshly generated UUID
 * unless the caller supplies a node id. Node and group models are flagged local, which the task
 * scheduler reads as not yet created remotely. Node models also get defaults for their type and
 * are stamped with the current time before being returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bubbles_ME;

namespace RestIntegration
{
    public static class NodeFactory
    {
        public static NodeModel CreateLocalNode(NodeType type, string title, string parentUuId, NodeType parentType, string selfUuId = "", string imageUuId = "")
        {
            NodeModel model = null;


            model = new NodeModel
            {
                Title = title, 
                Type = type,              
                UuId = string.IsNullOrEmpty(selfUuId) ? Encode.GetNewUUID() : selfUuId,
                Children = new List<NodeChildModel>(),
                ParentUuId = parentUuId,
                parentFolderId = parentType == NodeType.Folder && (type == NodeType.Folder || type == NodeType.Project) ? parentUuId : null,
                folderId = parentType == NodeType.Folder && type == NodeType.Project ? parentUuId : null,
                IsLocal = true

            };

            if (type == NodeType.Project || type == NodeType.Folder || type == NodeType.Floor)
            {
                // UserData must hold a current workspace node here; the type id is looked up by
                // the enum name, e.g. "Floor".
                model.workspaceId = UserData.CurrentWorkspaceNode.id;
                model.workspaceType = UserData.CurrentWorkspaceNode.type;
                model.typeId = RoleData.GetNodeTypeIdByName(model.Type.ToString());

            }

            if (type == NodeType.SmartIcon)
            {
                model.ImageUUID = imageUuId;
            }
            
            if (type == NodeType.Floor)
            {
                model.MEScaleFactor = 1.0f;
            }
         

            if(model.Type == NodeType.Wall)
            {
                model.WallHeight = Bubbles_ME_Data.MEData.DefaultWallHeightinMeter;
            }

            // The timestamp is set after all defaults, and the parent type is written last,
            // outside the initializer.
            model.UpdateTimeStamp();
            model.ParentType = parentType;
            return model;

        }


        public static GroupModel CreateLocalGroup(GroupType type)
        {
            return new GroupModel
            {
                UuId = Encode.GetNewUUID(),
                Type = type,
                IsLocal = true
            };
        }

        public static FileModel CreateLocalFile(string fileName)
        {
            return new FileModel
            {
                UuId = Encode.GetNewUUID(),
                FileName = fileName
            };
        }

    }
}
