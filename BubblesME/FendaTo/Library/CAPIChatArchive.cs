namespace FendaTo.Library
{
    /// <summary>
    /// An entry of a chat archive: the node's channel and the message, a MessagePayloadEntity as
    /// JSON.
    /// </summary>
    public class CAPIChatArchive
    {
        public string id;
        public string channel;
        public string message;
    }
}
