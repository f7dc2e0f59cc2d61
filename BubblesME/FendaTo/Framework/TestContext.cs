namespace FendaTo.Framework
{
    /// <summary>
    /// Context a TestMethod runs in; no test reads it yet.
    /// </summary>
    public class TestContext
    {
    }
}
