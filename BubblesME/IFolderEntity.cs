/*
 * Declares a folder with a parent UuId; through this interface its id lists can be changed but not
 * replaced.
 */
using System.Collections.Generic;

public interface IFolderEntity
{
    string          UuId { get; set; }
    string          Name { get; set; }
    string          ParentUuId { get; set; }
    string          ImageUrl { get; set; }
    List<string>    ProjectIds { get; }
    List<string>    FolderIds { get; }
}
