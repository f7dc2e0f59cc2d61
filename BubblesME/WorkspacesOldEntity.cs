/*
 * Pairs a UuId with a list of WorkspaceOldEntity records.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkspacesOldEntity : IWorkspacesOldEntity
{
    public string UuId { set; get; }
    public List<WorkspaceOldEntity> Workspaces { set; get; }
}
