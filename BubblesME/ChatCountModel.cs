/// <summary>
/// Pairs a chat message count with the id of one node.
/// </summary>
public class ChatCountModel
{
    public int ChatCount { get; set; }
    public System.String NodeId { get; set; }
}
