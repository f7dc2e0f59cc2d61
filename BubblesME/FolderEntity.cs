/*
 * Plain data holder for a folder: its ids, name, parent and group ids, image URL, and the ids of
 * the projects and subfolders it contains.
 */
using System.Collections.Generic;
using UnityEngine;

public class FolderEntity : IFolderEntity
{
    public string UuId { set; get; }
    public string Name { set; get; }
    public string ParentUuId { set; get; }
    public string GroupId { set; get; }
    public string ImageUrl { set; get; }
    
    /// <summary>
    /// Both lists are created with the object and have no setter, so callers fill them in place.
    /// </summary>
    public List<string> ProjectIds { get { return _ProjectIds; } }
    public List<string> FolderIds { get { return _FolderIds; } }

    private List<string> _ProjectIds = new List<string>();
    private List<string> _FolderIds = new List<string>();
}
