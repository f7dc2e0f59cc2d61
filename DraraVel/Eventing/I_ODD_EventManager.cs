/*
 * The contract the event manager meets. Handlers subscribe and unsubscribe by name, type and
 * sender, each defaulting to an empty string, and broadcasts carry those three plus an object
 * array that ParseParam reads by index. The three Parse methods pull the name, type and sender out
 * of one tag string. BroadcastEventImmediate differs from BroadcastEvent by returning a bool.
 */
using System;

namespace DraraVel.Eventing
{
    /// <summary>
    /// The event manager as the context and the messengers reach it.
    /// </summary>
    public interface I_ODD_EventManager
    {
        string ParseEventName(string eventTag);
        string ParseEventType(string eventTag);
        string ParseEventSender(string eventTag);
        T ParseParam<T>(object[] eventParams, int paramIndex);
        void SubscribeToEvent(ODD_EventManager.ManagedEventDelegate eventHandler, String eventName = "", String eventType = "", String eventSender = "");
        void UnSubscribeFromEvent(ODD_EventManager.ManagedEventDelegate eventHandler, String eventName = "", String eventType = "", String eventSender = "");
        void BroadcastEvent(string eventName, params object[] p);
        void BroadcastEvent(string eventName, string eventType = "", params object[] p);
        void BroadcastEvent(string eventName, string eventType = "", string eventSender = "", params object[] p);
        bool BroadcastEventImmediate(string eventName, params object[] p);
        bool BroadcastEventImmediate(string eventName, string eventType = "", params object[] p);
        bool BroadcastEventImmediate(string eventName, string eventType = "", string eventSender = "", params object[] p);
    }
}
