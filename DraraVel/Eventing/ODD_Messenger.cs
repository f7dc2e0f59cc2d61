/*
 * Gives one object its own set of event subscriptions on the event manager that ODD_Manager
 * returns, and sends local and network messages on its behalf. Each AddMessageListener call
 * subscribes the delegate and also records it with its name, type and sender joined as
 * "name:type:sender" in RuntimeListeners. These records let the messenger later unsubscribe one
 * delegate, every delegate under one tag, or all of them at once through
 * UnRegisterMessageListeners, Destroy or the finalizer. Local sends go through
 * Context.BasicContext.EventManager, and network sends go to BaseServerAbstractionLayer with the
 * local client ID as sender.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DraraVel.Management;
using DraraVel.Network;

namespace DraraVel.Eventing
{
    /// <summary>
    /// Messenger system.
    /// Used as a transfer for event distribution messages.
    /// 
    /// Messages Are Classically Identified As Such:
    /// string:Is The Message.
    /// 
    /// The containing messanger object then distributes with additional identification formatted Like So:
    /// unique caller id:Sender
    /// </summary>
    public class ODD_Messenger
    {
        protected I_ODD_EventManager EventManager = null;
        
        /// <summary>
        /// Records keep the strings exactly as the caller passed them, not lowercased, so later
        /// removals must repeat the same spelling and case.
        /// </summary>
        public Queue<Tuple<ODD_EventManager.ManagedEventDelegate, string>> RuntimeListeners = new Queue<Tuple<ODD_EventManager.ManagedEventDelegate, string>>();
        /// <summary>
        /// Passed as the sender by the shorter SendMessage and SendMessageImmediate overloads; it
        /// starts empty.
        /// </summary>
        private string MessengerName = "";
        
        public ODD_Messenger()
        {
            // Resolved once here; if this yields null, every parse, subscribe and unsubscribe call
            // below throws NullReferenceException.
            EventManager = ODD_Manager.getManager<I_ODD_EventManager>();
        }
        
        /// <summary>
        /// Unsubscribes every recorded listener when the messenger is collected.
        /// </summary>
        ~ODD_Messenger()
        {
            Destroy();
        }

        public  string ParseEventName(string eventTag)
        {
            return EventManager.ParseEventName(eventTag);
        }

        public  string ParseEventType(string eventTag)
        {
            return EventManager.ParseEventType(eventTag);
        }

        public  string ParseEventSender(string eventTag)
        {
            return EventManager.ParseEventSender(eventTag);
        }

        public T ParseParam<T>(object [] eventParams, int paramsIndex = 0)
        {
            return EventManager.ParseParam<T>(eventParams, paramsIndex);
        }

        #region Event Subscribe Wrappers
        public void AddMessageListener(ODD_EventManager.ManagedEventDelegate a, string messageName, string messageType = "", string messageSender = "")
        {
            EventManager.SubscribeToEvent(a, messageName, messageType, messageSender);
            // A comma list such as "a,b" becomes several bindings in the manager but only one
            // record here; unsubscribing with the same strings expands it the same way again.
            RuntimeListeners.Enqueue(new Tuple<ODD_EventManager.ManagedEventDelegate, string>(a, messageName + ":" + messageType + ":" + messageSender));
        }
        
        /// <summary>
        /// Unsubscribes only the given delegate and drops its local records with the same name,
        /// type and sender; records for other delegates are kept.
        /// </summary>
        public void RemoveMessageListener(ODD_EventManager.ManagedEventDelegate a, string messageName, string messageType = "", string messageSender = "")
        {
            EventManager.UnSubscribeFromEvent(a, messageName, messageType, messageSender);

            // Drains the queue and puts back the records it keeps, so their original order
            // survives.
            Queue<Tuple<ODD_EventManager.ManagedEventDelegate, string>> removedEvents = new Queue<Tuple<ODD_EventManager.ManagedEventDelegate, string>>();

            while (RuntimeListeners.Count > 0)
            {
                Tuple<ODD_EventManager.ManagedEventDelegate, string> t = RuntimeListeners.Dequeue();
                string[] bindings = t.Item2.Split(':');

                // Delegate inequality compares target and method. With records (h1,"a::") and
                // (h2,"a::"), removing h1 under "a" drops only the first record.
                if (t.Item1 != a || bindings[0] != messageName || bindings[1] != messageType || bindings[2] != messageSender)
                {
                    removedEvents.Enqueue(t);
                }
            }

            while(removedEvents.Count > 0)
            {
                RuntimeListeners.Enqueue(removedEvents.Dequeue());
            }
        }
        
        /// <summary>
        /// Finds records by comparing the whole tag string, so "A" and "a" count as different here,
        /// although the manager treats them as one.
        /// </summary>
        public void RemoveMessageListener(string messageName, string messageType = "", string messageSender = "")
        {
            string tag = messageName + ":" + messageType + ":" + messageSender;
            Queue<Tuple<ODD_EventManager.ManagedEventDelegate, string>> removedEvents = new Queue<Tuple<ODD_EventManager.ManagedEventDelegate, string>>();

            while (RuntimeListeners.Count > 0)
            {
                Tuple<ODD_EventManager.ManagedEventDelegate, string> t = RuntimeListeners.Dequeue();

                if (t.Item2 == tag)
                {
                    // The caller's strings equal the recorded ones here, so the unsubscribe
                    // targets the same bindings that were subscribed.
                    EventManager.UnSubscribeFromEvent(t.Item1, messageName, messageType, messageSender);
                }
                else
                {
                    removedEvents.Enqueue(t);
                }
            }

            while (removedEvents.Count > 0)
            {
                RuntimeListeners.Enqueue(removedEvents.Dequeue());
            }
        }

        /// <summary>
        /// Empties the queue, so a second call unsubscribes nothing.
        /// </summary>
        public void UnRegisterMessageListeners()
        {
            while (RuntimeListeners.Count > 0)
            {
                Tuple<ODD_EventManager.ManagedEventDelegate, string> t = RuntimeListeners.Dequeue();
                // Each tag holds two colons, so the split gives at least three parts. They come
                // out in name, type, sender order when no part itself contains a colon.
                string[] bindings = t.Item2.Split(':');

                EventManager.UnSubscribeFromEvent(t.Item1, bindings[0], bindings[1], bindings[2]);
            }
        }
        
        /// <summary>
        /// Also called from the finalizer, which runs on the finalizer thread; the manager changes
        /// its handler table under its lock.
        /// </summary>
        public void Destroy()
        {
            UnRegisterMessageListeners();
        }
        #endregion Event Subscribe Wrappers


        #region Send Messages
        public void SendMessage(string eventName, params object[] p)
        {
            SendMessage(eventName, "", MessengerName, p);
        }
        
        public void SendMessage(string eventName, string eventType = "", params object[] p)
        {
            SendMessage(eventName, eventType, MessengerName, p);
        }
        
        /// <summary>
        /// With the three-string overload the caller chooses the sender, and MessengerName is not
        /// used.
        /// </summary>
        public void SendMessage(string eventName, string eventType = "", string eventSender = "", params object[] p)
        {
            // Queues the event for the manager's pump thread, so handlers run later when
            // DispatchEvents runs from Update, not during this call.
            Context.BasicContext.EventManager.BroadcastEvent(eventName, eventType, eventSender, p);
        }
        
        public bool SendMessageImmediate(string eventName, params object[] p)
        {
            bool _result = false;
            return (_result = SendMessageImmediate(eventName, "", MessengerName, p)); 
        }
        
        public bool SendMessageImmediate(string eventName, string eventType = "", params object[] p)
        {
            bool _result = false;
            return (_result = SendMessageImmediate(eventName, eventType, MessengerName, p)); 
        }
        
        /// <summary>
        /// Handlers run on the calling thread before this returns; false means the EventManager
        /// field is null, the manager caught a handler exception, or the call threw.
        /// </summary>
        public bool SendMessageImmediate(string eventName, string eventType = "", string eventSender = "", params object[] p)
        {
            bool _result = false;
            
            try
            {
                // The check is on the field, while the broadcast goes through
                // Context.BasicContext.EventManager.
                if(EventManager != null)
                {
                    _result = Context.BasicContext.EventManager.BroadcastEventImmediate(eventName, eventType, eventSender, p);
                }
            }
            catch(Exception)
            {
            }
            
            return _result;
        }
        #endregion Send Messages
                        
                        
        #region Network Event Methods
        /// <summary>
        /// The sender is always the local client ID string, so these methods offer no sender
        /// parameter.
        /// </summary>
        public void SendInitNetworkMessage(string eventName, string eventType = "", params object[] p)
        {
            BaseServerAbstractionLayer.DispatchInitNetworkMessage(eventName, eventType, Context.BasicContext.LocalClientIDString, p);
        }
        
        public void SendNetworkMessage(string eventName, string eventType = "", params object[] p)
        {
            BaseServerAbstractionLayer.DispatchNetworkMessage(eventName, eventType, Context.BasicContext.LocalClientIDString, p);
        }
        
        public void SendNetworkMessageImmediate(string eventName, string eventType = "", params object[] p)
        {
            BaseServerAbstractionLayer.DispatchNetworkMessageImmediate(eventName, eventType, Context.BasicContext.LocalClientIDString, p);
        }
        #endregion Network Event Methods
    }
}
