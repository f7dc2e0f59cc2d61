/*
 * Data holder for one legacy workspace record: id, type, first and last name, title, group list,
 * image id and storage used. Its background color is split into three float channels, and its
 * folders are kept in a string-keyed dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using RestIntegration;

public class WorkspaceOldEntity : IWorkspaceOldEntity
{
    public string Id { set; get; }
    public List<GroupModel> GroupIds { set; get; }
    public eWorkspaceTypes Type { set; get; }
    public string FirstName { set; get; }
    public string LastName { set; get; }
    public string Name { set; get; }
    public float BackgroundColorR { set; get; }
    public float BackgroundColorG { set; get; }
    public float BackgroundColorB { set; get; }
    public string ImageId { set; get; }
    public Dictionary<string, FolderEntity> Folders { set; get; }
    public float StorageUsed { set; get; }
}
