/*
 * Groups a list of old workspace entities under one eWorkspaceTypes value.
 */
using System.Collections.Generic;

public interface IWorkspaceGroupModel
{
    eWorkspaceTypes             Type { get; set; }
    List<WorkspaceOldEntity>  Workspaces { get; set; }
}
