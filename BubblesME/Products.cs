/// <summary>
/// Implicit values: Bubbles is 0 and EvnoTra is 1.
/// </summary>
public enum Products
{
    Bubbles,
    EvnoTra
}
