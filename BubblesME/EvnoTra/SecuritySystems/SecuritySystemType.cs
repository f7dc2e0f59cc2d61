namespace EvnoTra.SecuritySystems
{
    /// <summary>
    /// In the order of the security system dropdown.
    /// </summary>
    public enum SecuritySystemType
    {
        Demo,
        EagleEye
    }
}
