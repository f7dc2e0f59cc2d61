using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using DraraVel.Management;

namespace DraraVel.Eventing
{
    /// <summary>
    /// Manager class to register, distribute and dispatch DraraVel Events.
    /// </summary>
    public class ODD_EventManager : ODD_ManagerBase<I_ODD_EventManager>, I_ODD_EventManager
    {
        public delegate void ManagedEventDelegate(String eventFilter, params object[] p);

        // used for event list management
        static int cachePointer = 0;
        /// <summary>
        /// Fixed pool of reusable events. GetNextEventFromCache hands them out round-robin and
        /// wraps at eventCacheCount; with more than 4000 events in flight, a slot still queued is
        /// passed over for a new event.
        /// </summary>
        static ManagedEvent[] eventCache = new ManagedEvent[4000];

        /// <summary>
        /// Three locks: pumpLock guards BroadcastPumpQueue, the cache pointer and EventHandlers,
        /// dispatchLock guards BroadcastQueue.
        /// Broadcasters, the pump thread and Update each take only the lock for the queue they
        /// touch.
        /// </summary>
        static object destroyPumpLock = new object();
        static object pumpLock = new object();
        static object dispatchLock = new object();

        /// <summary>
        /// Events whose handlers are already resolved by the pump thread, waiting for
        /// DispatchEvents on the main loop.
        /// </summary>
        static Queue<ManagedEvent> BroadcastQueue = new Queue<ManagedEvent>();
        /// <summary>
        /// Raw broadcasts waiting for the pump thread to resolve their handlers.
        /// </summary>
        static Queue<ManagedEvent> BroadcastPumpQueue = new Queue<ManagedEvent>();
        /// <summary>
        /// Keyed by "name:type:sender" in lower case, where an empty part means any value for that
        /// part. Each value is a multicast delegate combining every subscriber to that key.
        /// </summary>
        static Dictionary<string, ManagedEventDelegate> EventHandlers = new Dictionary<string, ManagedEventDelegate>();

        private Thread m_EventPumpThread;

        private static bool DestroyPump;
        private bool QUIT;
        private static int CountOfEventHandlers;

        private static ODD_EventManager m_Instance;

        /// <summary>
        /// Returns the part before the first ':', or the whole tag if it has none. For
        /// "hit:melee:p1" the result is "hit".
        /// </summary>
        public string ParseEventName(string eventTag)
        {
            string Result = "";

            if(!string.IsNullOrEmpty(eventTag))
            {
                Result = eventTag.Split(':')[0];
            }

            return Result;
        }

        /// <summary>
        /// Takes the second part plus any further inner parts, leaving off the last one. For
        /// "a:b:c:d" the result is "b:c".
        /// </summary>
        public string ParseEventType(string eventTag)
        {
            string Result = "";

            if(!string.IsNullOrEmpty(eventTag))
            {
                string[] tmpSplitString = eventTag.Split(':');

                // A non-empty string always splits into at least one part, so a tag with no ':'
                // reaches the [1] index below and throws.
                if(tmpSplitString.Length > 0)
                {
                    Result = tmpSplitString[1];

                    for(int i = 2; i < tmpSplitString.Length - 1; i++)
                        Result += ":" + tmpSplitString[i];
                }
            }

            return Result;
        }

        /// <summary>
        /// The last part is the sender, but only when the tag has at least one ':'. Otherwise the
        /// result is "".
        /// </summary>
        public string ParseEventSender(string eventTag)
        {
            string Result = "";

            if(!string.IsNullOrEmpty(eventTag))
            {
                string[] tmpSplitString = eventTag.Split(':');
                
                if(tmpSplitString.Length > 1)
                {
                    Result = tmpSplitString[tmpSplitString.Length - 1];
                }
            }

            return Result;
        }

        /// <summary>
        /// Returns default(T) when the array is null, the index is past its end, the slot is null,
        /// or the cast fails. The cast is an unboxing or reference cast, so an int stored in the
        /// slot does not convert to long.
        /// </summary>
        public T ParseParam<T>(object[] eventParams, int paramIndex)
        {
            T Result;

            try
            {
                if(eventParams != null && eventParams.Length > paramIndex && eventParams[paramIndex] != null)
                {
                    Result = (T)eventParams[paramIndex];
                }
                else
                {
                    Result = default(T);
                }
            }
            catch(Exception)
            {
                Result = default(T);
            }

            return Result;
        }

        /// <summary>
        /// Registers this object as the manager in the base class.
        /// </summary>
        public override void Initialize() 
        {
            Manager = this;
        }

        /// <summary>
        /// Runs once per frame on the main loop, so handlers queued through BroadcastEvent run on
        /// the main thread.
        /// </summary>
        public override void Update() 
        {
            DispatchEvents();
        }

        /// <summary>
        /// Stops the pump before clearing the queues so the thread is no longer touching them.
        /// Cleared cache slots make GetNextEventFromCache return null, so later broadcasts are
        /// dropped until a new instance refills the cache.
        /// </summary>
        public override void Teardown() 
        {
            DestroyEventPump();
            
            for(int i = 0; i < eventCache.Length; i++)
            {
                eventCache[i] = null;
            }

            BroadcastQueue.Clear();
            BroadcastPumpQueue.Clear();

            EventHandlers.Clear();

            base.Teardown();
        }

        public static I_ODD_EventManager RegisteredInstance
        {
            get
            {
                return ODD_Manager.getManager<I_ODD_EventManager>();
            }
        }

        /// <summary>
        /// Creates a new instance lazily on first access, which also starts the pump thread. The
        /// check is not locked.
        /// </summary>
        public static ODD_EventManager Instance
        {
            get
            {
                if(m_Instance == null)
                {
                    m_Instance = new ODD_EventManager();
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Number of distinct tag keys that have at least one handler.
        /// </summary>
        public static int EventHandlerDelegates
        {
            get => EventHandlers.Count;
        }

        /// <summary>
        /// Running count of additions and removals per tag key. Unsubscribing a handler that was
        /// never added still decrements it, so the value can differ from the real number of
        /// subscribers.
        /// </summary>
        public static int EventHandlersCount
        {
            get => CountOfEventHandlers;
        }

        /// <summary>
        /// Creates the thread object lazily but does not start it.
        /// </summary>
        public Thread EventPumpThread
        {
            get
            {
                if(m_EventPumpThread == null)
                {
                    m_EventPumpThread = new Thread(EventPump);
                }

                return m_EventPumpThread;
            }
        }

        /// <summary>
        /// Wrap point for cachePointer. It must not be larger than eventCache.Length or the index
        /// goes out of range.
        /// </summary>
        private int eventCacheCount = 4000;

        /// <summary>
        /// Every construction resets DestroyPump, replaces m_Instance and refills the shared static
        /// cache.
        /// </summary>
        public ODD_EventManager()
        {
            // Cleared before the thread starts; otherwise the pump loop would exit on its first
            // check.
            DestroyPump = false;
            m_Instance = this;

            // Pre-allocate the cached events so they stay our constant references.
            for(int i = 0; i < eventCache.Length; i++)
            {
                eventCache[i] = new ManagedEvent();
            }

            StartEventPump();
        }

        /// <summary>
        /// Also stops the pump when the instance is collected without Teardown, unless a newer
        /// instance has replaced it and runs the shared pump now.
        /// </summary>
        ~ODD_EventManager()
        {
            if (m_Instance != this) return;
            DestroyEventPump();
        }

        public bool StartEventPump()
        {
            // A Thread can only be started once, so the call is skipped if the thread is already
            // running.
            if(EventPumpThread != null && !EventPumpThread.IsAlive)
            {
                EventPumpThread.IsBackground = true;
                EventPumpThread.Start();
            }

            return EventPumpThread.IsAlive;
        }

        /// <summary>
        /// Sets the shared flag the pump loop checks between sleeps, then waits briefly for it to
        /// exit (threads cannot be aborted on this runtime).
        /// </summary>
        public void DestroyEventPump()
        {
            DestroyPump = QUIT = true;

            Thread.Sleep(1);

            if(m_EventPumpThread != null && m_EventPumpThread.IsAlive)
            {
                m_EventPumpThread.Join(100);
            }

            m_EventPumpThread = null;
        }


        /// <summary>
        /// A pooled broadcast. It is filled by BroadcastEvent, has eventHandler set by the pump,
        /// and is reset with Recycle after dispatch.
        /// </summary>
        public class ManagedEvent
        {
            public ManagedEventDelegate eventHandler;
            public object[] objectParams;
            public bool inUse;
            public string eventTag = "";

            public void Recycle()
            {
                eventTag = "";
                eventHandler = null;
                objectParams = null;
                inUse = false;
            }
        }


        #region Event Delegate Wrappers
        /// <summary>
        /// Adapts a parameterless Action to ManagedEventDelegate. The event tag and params are
        /// ignored.
        /// </summary>
        public class DelegateActionWrapper
        {
            private Action A;

            public DelegateActionWrapper(Action a)
            {
                A = a;
            }

            public void InvokeMethod(string n, params object[] p) 
            {
                A?.Invoke();
            }

            // Wrappers of equal actions are equal, so unsubscribing the action finds its wrapper.
            public override bool Equals(object o) => o is DelegateActionWrapper w && Equals(w.A, A);
            public override int GetHashCode() => A?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Adapts an Action&lt;object[]&gt; to ManagedEventDelegate, passing only the params.
        /// </summary>
        public class DelegateActionParamsWrapper
        {
            private Action<object[]> A;

            public DelegateActionParamsWrapper(Action<object[]> a)
            {
                A = a;
            }

            public void InvokeMethod(string n, params object[] p) 
            {
                A?.Invoke(p);
            }

            public override bool Equals(object o) => o is DelegateActionParamsWrapper w && Equals(w.A, A);
            public override int GetHashCode() => A?.GetHashCode() ?? 0;
        }
        #endregion Event Delegate Wrappers



        #region Event Subscription Methods
        /// <summary>
        /// Each call wraps the action in a new object; UnSubscribeFromEvent with the same Action
        /// removes it, as wrappers of equal actions are equal.
        /// </summary>
        public void SubscribeToEvent(Action a, string eventName = "", string eventType = "", string eventSender = "")
        {
            ODD_EventManager.DelegateActionWrapper w = new ODD_EventManager.DelegateActionWrapper(a);
            
            SubscribeToEvent(w.InvokeMethod, eventName, eventType, eventSender);
        }

        public void SubscribeToEvent(Action<object[]> t, string eventName = "", string eventType = "", string eventSender = "")
        {
            ODD_EventManager.DelegateActionParamsWrapper w = new ODD_EventManager.DelegateActionParamsWrapper(t);

            SubscribeToEvent(w.InvokeMethod, eventName, eventType, eventSender);
        }

        /// <summary>
        /// Splits a comma list into separate filters, for example "a,b" gives { "a", "b" }. A
        /// string with no comma gives a one-element array, and "" gives { "" }.
        /// </summary>
        private String[] GetParamsFromList(String paramList)
        {
            if(paramList.Contains(","))
            {
                return paramList.Split(',');
            }
            else
            {
                return new String[1] { paramList };
            }
        }

        /// <summary>
        /// subscribes a given delegate to events carrying the given event name, type, 
        /// </summary>
        /// <param name="eventHandler">A callback delegate to be added to this eventFilter</param>
        /// <param name="eventName(optional)->String">The name of the event to be registered for. 
        /// Set to "" to receive all messages regardless of name.</param> 
        /// <param name="eventType(optional)->String">The type of event to be registered for. 
        /// Set to "" to receive all message types regardless of type.</param>
        /// <param name="eventSender(optional)->String">The name of the sender of event to be registered for. 
        /// Set to "" to receive all message sender types regardless of sender.</param>
        public void SubscribeToEvent(ManagedEventDelegate eventHandler, String eventName = "", String eventType = "", String eventSender = "")
        {
            // Subscriptions with an empty name are silently ignored. The match-all key "::" is
            // only reached through SubscribeGlobalEventFilter.
            if(!string.IsNullOrEmpty(eventName))
            {
                eventName = eventName?.ToLower() ?? "";
                eventType = eventType?.ToLower() ?? "";
                eventSender = eventSender?.ToLower() ?? "";
                
                // Comma lists in name, type and sender expand to every combination. For example,
                // "a,b" with "x,y" and sender "" bind four keys.
                String[] eventNames = GetParamsFromList(eventName);
                String[] eventTypes = GetParamsFromList(eventType);
                String[] eventSenders = GetParamsFromList(eventSender);
                
                lock (pumpLock)
                foreach(String en in eventNames)
                {
                    foreach(String et in eventTypes)
                    {
                        foreach(String es in eventSenders)
                        {                            
                            ODD_EventManager.ManagedEventDelegate ev = null;
                            string _tagBinding = en + ":" + et + ":" + es;

                            if(EventHandlers.ContainsKey(_tagBinding))
                            {
                                ev = EventHandlers[_tagBinding];
                            }

                            // Combining onto the existing delegate keeps earlier subscribers.
                            // Subscribing the same handler twice to one key makes it run twice.
                            ev += eventHandler;
                            EventHandlers[_tagBinding] = ev;
                            CountOfEventHandlers++;
                        }
                    }
                }
            }
        }
            
        public void SubscribeGlobalEventFilter(ManagedEventDelegate eventHandler)
        {
            ODD_EventManager.ManagedEventDelegate ev = null;

            // The key "::" matches every broadcast in FilterBroadcastHandlers. This key is not
            // counted in CountOfEventHandlers.
            string _tagBinding = ":" + ":";

            lock (pumpLock)
            {
                if(EventHandlers.ContainsKey(_tagBinding))
                {
                    ev = EventHandlers[_tagBinding];
                }

                ev += eventHandler;
                EventHandlers[_tagBinding] = ev;
            }
        }
        #endregion Event Subscription Methods




        #region Event Un-Subscription Methods
        /// <summary>
        /// A new wrapper of the action, equal to the one it was subscribed with.
        /// </summary>
        public void UnSubscribeFromEvent(Action a, string eventName = "", String eventType = "", String eventSender = "")
        {
            UnSubscribeFromEvent(new ODD_EventManager.DelegateActionWrapper(a).InvokeMethod, eventName, eventType, eventSender);
        }

        public void UnSubscribeFromEvent(Action<object[]> t, String eventName = "", String eventType = "", String eventSender = "")
        {
            UnSubscribeFromEvent(new ODD_EventManager.DelegateActionParamsWrapper(t).InvokeMethod, eventName, eventType, eventSender);
        }

        /// <summary>
        /// Unregisters the given delegate from the given event. If no Params are given, the subscription is cancelled for the eventFilter of "::".
        /// </summary>
        /// <param name="eventHandler">A callback delegate currently subscribed to the given event</param>
        /// <param name="eventName(optional)->String">The name of the event to un-register from. 
        /// Set to "" to only unsubscribe from the global event managers receiver pipeline</param> 
        /// <param name="eventType(optional)->String">The type of event to un-register from.</param> 
        /// <param name="eventSender(optional)->String">The name of the sender of event to be registered for</param>
        public void UnSubscribeFromEvent(ManagedEventDelegate eventHandler, String eventName = "", String eventType = "", String eventSender = "")
        {
            // Unlike subscribing, an empty name is allowed here. With all three empty, the key is
            // "::", the global filter.
            eventName = eventName?.ToLower() ?? "";
            eventType = eventType?.ToLower() ?? "";
            eventSender = eventSender?.ToLower() ?? "";
            
            String[] eventNames = GetParamsFromList(eventName);
            String[] eventTypes = GetParamsFromList(eventType);
            String[] eventSenders = GetParamsFromList(eventSender);
            
            lock (pumpLock)
            foreach(String en in eventNames)
            {
                foreach(String et in eventTypes)
                {
                    foreach(String es in eventSenders)
                    {
                        string _tagBinding = en + ":" + et + ":" + es;

                        if(EventHandlers.ContainsKey(_tagBinding))
                        {
                            ODD_EventManager.ManagedEventDelegate ev = null;
                            ev = EventHandlers[_tagBinding];
                            // An action's wrapper removes the subscribed wrapper of an equal action;
                            // any other delegate is removed as it is.
                            ODD_EventManager.ManagedEventDelegate removed = eventHandler;
                            if (eventHandler.Target is DelegateActionWrapper || eventHandler.Target is DelegateActionParamsWrapper)
                                removed = (ODD_EventManager.ManagedEventDelegate)Array.FindLast(ev.GetInvocationList(), d => eventHandler.Target.Equals(d.Target)) ?? eventHandler;
                            ev -= removed;

                            // Decrements whenever the key exists, even if eventHandler was not
                            // part of its delegate.
                            CountOfEventHandlers--;
                            
                            if(ev == null)
                            {
                                EventHandlers.Remove(_tagBinding);
                            }
                            else
                            {
                                EventHandlers[_tagBinding] = ev;
                            }
                        }
                    }
                }
            }
        }
        #endregion Event Un-Subscription Methods




        #region Event Broadcast Methods                
        /// <summary>
        /// Queues the event; handlers run later on the main thread in DispatchEvents.
        /// </summary>
        public void BroadcastEvent(string eventName, params object[] p)
        {
            BroadcastEvent(eventName, "", "", p);
        }

        public void BroadcastEvent(string eventName, string eventType = "", params object[] p)
        {
            BroadcastEvent(eventName, eventType, "", p);
        }

        public void BroadcastEvent(string eventName, string eventType = "", string eventSender = "", params object[] p)
        {
            // A comma-separated name queues one event per name, all sharing the same params array.
            // Type and sender are not split on commas here.
            if(eventName.Contains(","))
            {
                string[] names = eventName.Split(',');

                // The whole loop runs under pumpLock so all names in the list are queued together.
                lock (pumpLock)
                {                
                    foreach(string name in names)
                    {
                        var me = GetNextEventFromCache();
                        
                        if(me != null)
                        {
                            string tag = name + ":" + eventType + ":" + eventSender;
                            
                            me.eventTag = tag;
                            me.objectParams = p;
                            
                            // The tag always contains "::" at least, so this check never fails.
                            if(!string.IsNullOrEmpty(me.eventTag))
                            {
                                BroadcastPumpQueue.Enqueue(me);
                            }
                        }
                    }
                }
            }
            else
            {
                var me = GetNextEventFromCache();
                
                if(me != null)
                {
                    string tag = eventName + ":" + eventType + ":" + eventSender;
                    
                    me.eventTag = tag;
                    me.objectParams = p;
                    
                    if(!string.IsNullOrEmpty(me.eventTag))
                    {
                        lock (pumpLock)
                        {
                            BroadcastPumpQueue.Enqueue(me);
                        }
                    }
                }
            }
        }

        public bool BroadcastEventImmediate(string eventName, params object[] p)
        {
            return BroadcastEventImmediate(eventName, "", "", p);
        }

        public bool BroadcastEventImmediate(string eventName, string eventType = "", params object[] p)
        {
            return BroadcastEventImmediate(eventName, eventType, "", p);
        }

        /// <summary>
        /// Runs matching handlers on the calling thread before returning. The tag passed to
        /// handlers keeps its original case, while matching uses lower case. An exception in any
        /// handler stops the remaining names and returns false.
        /// </summary>
        public bool BroadcastEventImmediate(string eventName, string eventType = "", string eventSender = "", params object[] p)
        {
            bool _result = true;
            
            try
            {
                if(eventName.Contains(","))
                {
                    string[] names = eventName.Split(',');
                    
                    foreach(string name in names)
                    {
                        string tag = name + ":" + eventType + ":" + eventSender;

                        ODD_EventManager.ManagedEventDelegate handler;
                        lock (pumpLock) handler = FilterBroadcastHandlers(tag.ToLower());
                        handler?.Invoke(tag, p);
                    }
                }
                else
                {
                    string tag = eventName + ":" + eventType + ":" + eventSender;

                    ODD_EventManager.ManagedEventDelegate handler;
                    lock (pumpLock) handler = FilterBroadcastHandlers(tag.ToLower());
                    handler?.Invoke(tag, p);
                }
            }
            catch(System.Exception)
            {
                _result = false;
            }
            
            return _result;
        }
        #endregion Event Broadcast Methods




        #region Internal Methods
        /// <summary>
        /// Takes pumpLock, so broadcasts from several threads each get their own slot.
        /// </summary>
        private ManagedEvent GetNextEventFromCache()
        {
            lock (pumpLock)
            {
                ManagedEvent Result = eventCache[cachePointer++];

                // A slot still waiting in a queue is not handed out again; a new event stands in for it.
                if(Result != null && Result.inUse)
                    Result = new ManagedEvent();

                if(Result != null)
                {
                    Result.inUse = true;

                    if(cachePointer >= eventCacheCount)
                    {
                        cachePointer = 0;
                    
                        Debug.LogWarning("eventCacheCount Limit Reached!");
                    }
                }

                return Result;
            }
        }

        private void RecycleEvent(ManagedEvent e)
        {
            e.Recycle();
        }


        /// <summary>
        /// Filters the bradcast list for any handlers that are registered
        /// to the eventTags specific filter tags. The filter tags are a 
        /// determination of which paramaters in the event tag are excluded
        /// for the the sent results. This is done by using a
        /// empty string""" to represent the sub-filter area for which the
        /// subscribed receiver wishes to exclude from its reception filtering
        /// criteria.
        /// </summary>
        /// <param name="eventTag">The Tag to be filtered.</param>
        /// <returns> The event handlers that are applicable for the given input criteria.</returns>
        private static ManagedEventDelegate FilterBroadcastHandlers(string eventTag)
        {
            ManagedEventDelegate Result = null;
            
            if(string.IsNullOrEmpty(eventTag))
            {
                return Result;
            }

            string[] tagBinding = eventTag.Split(':');
            string eventName = tagBinding[0];
            string eventType = tagBinding[1];
            string eventSender = tagBinding[2];

            // Is there anyone subscribed to everything...
            if(EventHandlers.ContainsKey("::"))
            {
                Result += EventHandlers["::"];
            }


            // Handle the client driven message permissions
            if(eventName != "")
            {
                // Is this name registered for any event sender type and any event type
                if(EventHandlers.ContainsKey(eventName + "::"))
                {
                    Result += EventHandlers[eventName + "::"];
                }

                // Is this name/type registered for any sender
                if(eventType != "" && EventHandlers.ContainsKey(eventName + ":" + eventType + ":"))
                {
                    Result += EventHandlers[eventName + ":" + eventType + ":"];
                }

                // Is this name/sender registered for any type
                if(eventSender != "" && EventHandlers.ContainsKey(eventName + "::" + eventSender))
                {
                    Result += EventHandlers[eventName + "::" + eventSender];
                }
            }


            // Handle the server authorized message permissions
            if(eventType != "")
            {
                // Is this type registered for any name and any sender
                if(EventHandlers.ContainsKey(":" + eventType + ":"))
                {
                    Result += EventHandlers[":" + eventType + ":"];
                }

                // Is this type/sender registered for any name
                if(eventSender != "" && EventHandlers.ContainsKey(":" + eventType + ":" + eventSender))
                {
                    Result += EventHandlers[":" + eventType + ":" + eventSender];
                }
            }


            // Is this sender registered for any name and any event type
            if(eventSender != "" && EventHandlers.ContainsKey("::" + eventSender))
            {
                Result += EventHandlers["::" + eventSender];
            }


            // Is this exact event name, event type, event sender combo registered
            if(eventName != "" && eventType != "" && eventSender != "" && EventHandlers.ContainsKey(eventName + ":" + eventType + ":" + eventSender))
            {
                Result += EventHandlers[eventName + ":" + eventType + ":" + eventSender];
            }


            return Result;
        }


        /// <summary>
        /// This is a critical piece of code ran as part of the Update()
        ///when initialized from the DraraVel singleton to distribute applicable events
        ///to their respective registered listeners. This is done syncronously with the main thread.
        /// </summary>
        public static void DispatchEvents()
        {
            lock (dispatchLock)
            {
                if(BroadcastQueue.Count > 0)
                {
                    // Handle all the event delegates.
                    for(int i = BroadcastQueue.Count; i > 0; i--)
                    {
                        ManagedEvent e = BroadcastQueue.Dequeue();
                        
                        if(e != null && e.eventHandler != null)
                        {
                            try
                            {
                                ManagedEventDelegate dispatchSubscriptions = e?.eventHandler;
                                
                                if(e != null)
                                {
                                    dispatchSubscriptions?.Invoke(e.eventTag, e.objectParams);
                                }
                                
                            }
                            
                            catch(Exception exErr)
                            {
                                Debug.LogError(string.Format("<color=red>[Event : {0}]-[Exception in Event Handler]: {1}.{2} - Error:({3})</color>", e.eventTag, e.eventHandler.Method.DeclaringType, e.eventHandler.Method.Name, exErr.Message));
                            }
                            
                            // The event is returned to the pool only after its handler runs, so
                            // the params stay valid during the call.
                            e.Recycle();
                        }
                    }
                }
            }
        }
        #endregion Internal Methods

        /// <summary>
        /// Thread that handles pre-processing for the event distribution mechanism. This threaded method
        /// pushes the previous broadcasted events, adding their registered event handlers (if any) to 
        /// the distribution que.
        /// </summary>
        protected static void EventPump ()
        {
            while(true)
            { 
                if(DestroyPump)
                {
                    break;
                }
                
                Thread.Sleep(3);
                
                ManagedEvent e = null;
                
                lock (pumpLock)
                {
                    if(BroadcastPumpQueue.Count > 0)
                    {
                        e = BroadcastPumpQueue.Dequeue();
                        // Subscriptions change EventHandlers under the same lock.
                        e.eventHandler = FilterBroadcastHandlers(e.eventTag.ToLower());
                    }
                }
                
                if(e != null && e.eventHandler != null)
                {
                    lock (dispatchLock)
                    {
                        BroadcastQueue.Enqueue(e);
                    }
                }
                else
                {
                    // An event that no one listens for goes back to the pool at once.
                    e?.Recycle();
                }
            }
        }
    }
}
