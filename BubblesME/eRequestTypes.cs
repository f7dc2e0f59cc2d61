/// <summary>
/// The five HTTP methods GET through PATCH, numbered 0 to 4, followed by END at 5.
/// </summary>
public enum eRequestTypes
{
    GET,
    POST,
    PUT,
    DELETE,
    PATCH,
    END
}
