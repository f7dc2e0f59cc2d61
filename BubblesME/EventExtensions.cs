/*
 * Extension methods that let callers parse event tags and parameters and send messages without
 * naming a manager. EventExtensions forwards to the shared BasicContext.EventManager,
 * EventManagerExtensions acts on the manager it is called on, and EventManagerStaticExtensions
 * adds static SendMessage, SendMessageImmediate and ParseParam on the ODD_EventManager type, all
 * routed through BasicContext.
 */
using DraraVel.Context;
using DraraVel.Eventing;

/// <summary>
/// The event manager's parsers, called on the event tag and the parameter array themselves.
/// </summary>
public static class EventExtensions
{
    /// <summary>
    /// Works on any handler's parameter array because the reading is done by the shared manager.
    /// </summary>
    public static T ParseParam<T>(this object[] eventParams, int paramIndex)
    {
        return BasicContext.EventManager.ParseParam<T>(eventParams, paramIndex);
    }

    public static string ParseEventName(this string eventTag)
    {
        return BasicContext.EventManager.ParseEventName(eventTag);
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

/// <summary>
/// The messenger's calls made on the event manager: on its instance they subscribe and broadcast
/// directly, on the type they go through the context's messenger.
/// </summary>
public static class EventManagerExtensions
{
    extension(ODD_EventManager eventManager)
    {
        public void AddMessageListener(ODD_EventManager.ManagedEventDelegate a, string messageName, string messageType = "", string messageSender = "") => eventManager.SubscribeToEvent(a, messageName, messageType, messageSender);
        // Overload choice follows the argument types: SendMessage("Tap", 5) picks this one with 5
        // as a parameter, but SendMessage("Tap", "Home") binds "Home" to eventType in the next
        // overload, since string matches string better than object; to send a lone string as a
        // parameter, pass an object[] or give the event type first.
        public void SendMessage(string eventName, params object[] p) => eventManager.BroadcastEvent(eventName, p);
        public void SendMessage(string eventName, string eventType = "", params object[] p) => eventManager.BroadcastEvent(eventName, eventType, p);
        public void SendMessage(string eventName, string eventType = "", string eventSender = "", params object[] p) => eventManager.BroadcastEvent(eventName, eventType, eventSender, p);
    }
}

public static class EventManagerStaticExtensions
{
    /// <summary>
    /// Called on the type itself as ODD_EventManager.SendMessage(...); the same
    /// string-versus-object overload choice applies here.
    /// </summary>
    extension(ODD_EventManager)
    {
        public static void SendMessage(string eventName, params object[] p) => BasicContext.SendMessage(eventName, p);
        public static void SendMessage(string eventName, string eventType = "", params object[] p) => BasicContext.SendMessage(eventName, eventType, p);
        public static void SendMessage(string eventName, string eventType = "", string eventSender = "", params object[] p) => BasicContext.SendMessage(eventName, eventType, eventSender, p);
        public static bool SendMessageImmediate(string eventName, params object[] p) => BasicContext.SendMessageImmediate(eventName, p);
        public static bool SendMessageImmediate(string eventName, string eventType = "", params object[] p) => BasicContext.SendMessageImmediate(eventName, eventType, p);
        public static bool SendMessageImmediate(string eventName, string eventType = "", string eventSender = "", params object[] p) => BasicContext.SendMessageImmediate(eventName, eventType, eventSender, p);
        public static T ParseParam<T>(object[] eventParams, int paramIndex) => BasicContext.EventManager.ParseParam<T>(eventParams, paramIndex);
    }
}
