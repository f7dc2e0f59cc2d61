/// <summary>
/// Two project ownership views, MyProject and MyClient, followed by END at 2.
/// </summary>
public enum eProjectAdmin
{
    MyProject, 
    MyClient,
    END
}
