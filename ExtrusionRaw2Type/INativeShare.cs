/// <summary>
/// Declares sharing of text, one file, or several files of one or mixed types, each with a message
/// and a dialog title.
/// </summary>
public interface INativeShare
{
    void ShareText( string message, string shareDialogTitle);
    void ShareSingleFile(string path, string fileType, string message, string shareDialogTitle);
    void ShareMultipleFileOfSameType(string[] path, string fileType, string message, string shareDialogTitle);
    void ShareMultipleFileOfMultipleType(string[] path, string message, string shareDialogTitle);
}
