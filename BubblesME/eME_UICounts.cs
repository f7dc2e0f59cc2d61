/// <summary>
/// Names the two counted things, with Bubbles as 0 and Floors as 1.
/// </summary>
public enum eME_UICounts 
{
    Bubbles,
    Floors,
}
