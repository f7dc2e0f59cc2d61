namespace RestIntegration
{
    public enum SmartIconType
    {
        Design,
        Golden
    }
}
