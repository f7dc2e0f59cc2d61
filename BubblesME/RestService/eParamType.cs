namespace RestService
{
    /// <summary>
    /// Type of an endpoint param; the app schema names it in EndPointParam's Type
    /// </summary>
    public enum eParamType
    {
        STRING,
        BOOL,
        FLOAT,
        JSON,
        LIST,
        DICTIONARY,
        DYNAMIC_NODE_LIST
    }
}
