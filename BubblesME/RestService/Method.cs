namespace RestService
{
    /// <summary>
    /// The verb of a request. The values are RestSharp's, so a request hands it on by a cast.
    /// </summary>
    public enum Method
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3,
        PATCH = 6
    }
}
