/// <summary>
/// Selects a server environment: DEV, UAT, PROD or SANDBOX, with DEV as 0.
/// </summary>
public enum eUrlServers
{
    DEV,
    UAT,
    PROD,
    SANDBOX
}
