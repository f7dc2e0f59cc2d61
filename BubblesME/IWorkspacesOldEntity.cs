/*
 * Pairs a UuId with a list of old workspace entities.
 */
using System.Collections.Generic;

public interface IWorkspacesOldEntity
{
    string                      UuId { get; set; }
    List<WorkspaceOldEntity>    Workspaces { get; set; }
}
