/*
 * Data holder that pairs a workspace type with its legacy workspace entities and node models.
 */
using System.Collections.Generic;
using UnityEngine;
using RestIntegration;

public class WorkspaceGroupModel : IWorkspaceGroupModel
{
    public eWorkspaceTypes Type { set; get; }
    public List<WorkspaceOldEntity> Workspaces { set; get; }
    public List<NodeModel> Nodes { set; get; }
}
