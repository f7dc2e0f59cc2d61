using DraraVel.Context;

/// <summary>
/// The event manager's parsers, called on the event tag and the parameter array themselves.
/// </summary>
public static class EventExtensions
{
    public static T ParseParam<T>(this object[] eventParams, int paramIndex)
    {
        return BasicContext.EventManager.ParseParam<T>(eventParams, paramIndex);
    }

    public static string ParseEventType(this string eventTag)
    {
        return BasicContext.EventManager.ParseEventType(eventTag);
    }

    public static string ParseEventSender(this string eventTag)
    {
        return BasicContext.EventManager.ParseEventSender(eventTag);
    }
}
