/// <summary>
/// Pairs a text string with a boolean value.
/// </summary>
public class descriptionValue
{
    public string String { get; set; }
    public bool Value { get; set; }
}
