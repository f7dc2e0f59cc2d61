/*
 * Declares an older workspace record: its type, owner names, a display name, a background colour
 * held as three separate floats, and an image id.
 */
using System.Collections.Generic;

public interface IWorkspaceOldEntity
{
    string                          Id { get; set; }
    eWorkspaceTypes                 Type { get; set; }
    string                          FirstName { get; set; }
    string                          LastName { get; set; }
    string                          Name { get; set; }
    float                           BackgroundColorR { get; set; }
    float                           BackgroundColorG { get; set; }
    float                           BackgroundColorB { get; set; }
    string                          ImageId { get; set; }
    /// <summary>
    /// Folders are held in a dictionary keyed by string, so each key maps to exactly one
    /// FolderEntity.
    /// </summary>
    Dictionary<string, FolderEntity> Folders { get; set; }
}
