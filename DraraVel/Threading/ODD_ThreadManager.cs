/*
 * Runs caller-supplied methods on background threads, repeating each one until it returns false or
 * a shared stop flag is set, then reports completion. ProcessInBackground takes a record from a
 * fixed cache, fills it in and passes it to StartProcessThread. WorkerThread loops on that record,
 * invokes the completion handler and recycles the record. The cache, the thread list, the stop
 * flag and the current instance are all static, so every instance shares them. After Teardown, a
 * new instance must be constructed before more processes can start.
 */
using DraraVel.Eventing;
using DraraVel.Management;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DraraVel.Threading
{
    public class ODD_ThreadManager : ODD_ManagerBase<I_ODD_ThreadManager>, I_ODD_ThreadManager
    {
        /// <summary>
        /// Holds one process: the method to repeat, its arguments, a completion handler and a tag.
        /// inUse marks a record that has been handed out and not yet recycled.
        /// </summary>
        public class ManagedProcess
        {
            public string ProcessTag = "";

            public ManagedProcessDelegate ProcessMethod;
            public ODD_EventManager.ManagedEventDelegate ProcessCompleteHandler;
            public AsyncManagedProcessDelegate AsyncProcessMethod;
            public object[] objectParams;

            public bool inUse = false;

            /// <summary>
            /// WorkerThread calls this when its loop ends, and Teardown calls it too. Clearing
            /// inUse lets GetNextProcessFromCache hand the record out again.
            /// </summary>
            public void Recycle()
            {
                ProcessTag = "";
                ProcessMethod = null;
                AsyncProcessMethod = null;
                ProcessCompleteHandler = null;
                objectParams = null;
                inUse = false;
            }
        }

        /// <summary>
        /// Both delegates return whether the process should run again: true keeps WorkerThread
        /// looping and false ends the loop.
        /// </summary>
        public delegate bool ManagedProcessDelegate(params object[] p);
        public delegate Task<bool> AsyncManagedProcessDelegate(params object[] p);

        /// <summary>
        /// Every worker shares this flag, and once it is set each loop exits after its current
        /// pass. The constructor clears it again.
        /// </summary>
        private static bool DestroyThreads = false;

        private static int cachePointer = 0;
        /// <summary>
        /// A fixed ring of 20 reusable process records. The pointer wraps; a slot still running is
        /// passed over for a new record.
        /// </summary>
        private static ManagedProcess[] ProcessCache = new ManagedProcess[20];
        /// <summary>
        /// Only synchronous methods are entered here. Delegates with the same target and method
        /// compare equal, so starting the same method twice replaces the older thread's entry.
        /// </summary>
        private static Dictionary<ManagedProcessDelegate, Thread> ThreadList = new Dictionary<ManagedProcessDelegate, Thread>();


        private static ODD_ThreadManager m_Instance;

        /// <summary>
        /// The instance is created lazily on first access. The constructor also assigns m_Instance,
        /// so this returns the most recently constructed manager.
        /// </summary>
        public static ODD_ThreadManager Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new ODD_ThreadManager();

                return m_Instance;
            }
        }

        /// <summary>
        /// This is an upper bound for the cache pointer. With a 20-slot cache, the pointer wraps at
        /// 20 first.
        /// </summary>
        private int eventCacheCount = 200;

        public ODD_ThreadManager()
        {
            DestroyThreads = false;

            m_Instance = this;

            // A teardown leaves the shared cache and thread list null; a new instance refills them.
            ProcessCache ??= new ManagedProcess[20];
            ThreadList ??= new Dictionary<ManagedProcessDelegate, Thread>();

            for(int i = 0; i < ProcessCache.Length; i++)
            {
                ProcessCache[i] = new ManagedProcess();
            }
        }

        /// <summary>
        /// A finalizer runs on the GC thread and calls Teardown, which stops threads and nulls the
        /// static cache; a manager that a newer one has replaced leaves the shared state alone.
        /// </summary>
        ~ODD_ThreadManager()
        {            
            if (m_Instance != this) return;
            Teardown();
            DestroyThreads = true;
        }

        public override void Initialize()
        {
            Manager = this;            
        }

        public override void Update()
        {
            
        }

        /// <summary>
        /// Threads are stopped before the records are recycled, so no worker is still reading a
        /// record while it is being cleared.
        /// </summary>
        public override void Teardown()
        {
            DestroyProcessThreads();

            for (int i = 0; i < ProcessCache.Length; i++)
            {
                ProcessCache[i].Recycle();
                ProcessCache[i] = null;
            }

            ProcessCache = null;

            base.Teardown();
        }

        public bool StartProcessThread(ManagedProcess mp)
        {
            // IsBackground keeps a running worker from holding the process open at exit. The
            // record is passed as the thread's start argument.
            Thread worker = new Thread(WorkerThread);
            worker.IsBackground = true;
            worker.Start(mp);

            if (mp.ProcessMethod != null)
                ThreadList[mp.ProcessMethod] = worker;

            return worker.IsAlive;
        }

        public void DestroyProcessThreads()
        {
            DestroyThreads = true;

            // A brief pause lets running loops observe DestroyThreads; then each is given a moment
            // to finish, since threads cannot be aborted on this runtime.
            Thread.Sleep(1);

            var removables = new List<Thread>();

            // Each live thread gets up to 100 ms to finish, so the whole call can take about 100
            // ms for each thread still running.
            foreach (var t in ThreadList.Values)
            {
                if (t != null && t.IsAlive)
                    t.Join(100);

                removables.Add(t);
            }

            while (removables.Count > 0)
            {
                var t = removables[0];
                removables.RemoveAt(0);
            }

            ThreadList.Clear();
            ThreadList = null;
        }

        /// <summary>
        /// If both an async and a sync method are set, the async one is used. The thread sleeps 3
        /// ms between passes. A false result, a missing method or DestroyThreads ends the loop. The
        /// completion event name is "WorkerThreadComplete:" followed by the tag.
        /// </summary>
        protected static async void WorkerThread(object p)
        {
            ManagedProcess MP = (ManagedProcess)p;

            do
            {            
                bool success;

                if(MP.AsyncProcessMethod != null)
                    success = await MP.AsyncProcessMethod(MP.objectParams);
                else if (MP.ProcessMethod != null)
                    success = MP.ProcessMethod(MP.objectParams);
                else
                    break;

                if (!success) break;
                Thread.Sleep(3);

            } while (!DestroyThreads);

            // A process started without a completion handler is recycled all the same.
            MP?.ProcessCompleteHandler?.Invoke("WorkerThreadComplete:" + MP.ProcessTag, MP.objectParams);
            MP?.Recycle();
        }

        public void ProcessInBackground(ManagedProcessDelegate ProcessMethod, ODD_EventManager.ManagedEventDelegate CompleteHandler, params object[] p)
        {
            var mp = GetNextProcessFromCache();

            ManagedProcessDelegate MP = ProcessMethod as ManagedProcessDelegate;
            // For a delegate, ToString gives the full name of the delegate type, so every
            // synchronous process gets the same tag.
            var waitName = MP.ToString();
            
            mp.ProcessMethod = ProcessMethod;
            mp.ProcessCompleteHandler = CompleteHandler;
            mp.ProcessTag = waitName ?? "";
            mp.objectParams = p;

            StartProcessThread(mp);
        }

        public void ProcessInBackground(AsyncManagedProcessDelegate AsyncProcessMethod, ODD_EventManager.ManagedEventDelegate CompleteHandler, params object[] p)
        {
            var mp = GetNextProcessFromCache();

            AsyncManagedProcessDelegate MP = AsyncProcessMethod as AsyncManagedProcessDelegate;
            var waitName = MP.ToString();

            mp.AsyncProcessMethod = AsyncProcessMethod;
            mp.ProcessCompleteHandler = CompleteHandler;
            mp.ProcessTag = waitName ?? "";
            mp.objectParams = p;

            StartProcessThread(mp);
        }

        /// <summary>
        /// Waits up to 100 ms for the thread to end, then drops its entry. DestroyThreads is not
        /// set here, so the loop ends only when the method returns false.
        /// </summary>
        public void StopBackgroundProcess(ManagedProcessDelegate ProcessMethod)
        {
            if (ThreadList.Count > 0 && ThreadList.ContainsKey(ProcessMethod))
            {
                var thread = ThreadList[ProcessMethod];
                if (thread.IsAlive) thread.Join(100);
                thread = null;
                ThreadList.Remove(ProcessMethod);
            }
        }

        /// <summary>
        /// Example: with cachePointer at 19, slot 19 is taken, the pointer becomes 20 and wraps to
        /// 0. If a slot is still in use, a new record is created outside the cache; it is recycled
        /// after use but never stored.
        /// </summary>
        private ManagedProcess GetNextProcessFromCache()
        {
            ManagedProcess mp = ProcessCache[cachePointer++];
            // A record still in use is not handed out again; a new one stands in for it.
            if (mp.inUse)
                mp = new ManagedProcess();
            mp.inUse = true;

            if (cachePointer >= eventCacheCount || cachePointer >= ProcessCache.Length)
                cachePointer = 0;

            return mp;
        }

        /// <summary>
        /// For "BackgroundProcess", p[0] must be a ManagedProcessDelegate and the remaining entries
        /// are its arguments: p = [d, a, b] gives pLen 2 and calls d(a, b). Any other name does
        /// nothing.
        /// </summary>
        public static void DispatchComplete(string processName, params object[] p)
        {
            switch (processName)
            {
                case "BackgroundProcess":
                    if (p != null && p.Length > 0)
                    {
                        int pLen = p.Length - 1;
                        var waitDelegate = (ManagedProcessDelegate)p[0];

                        var objArry = new object[pLen];
                        System.Array.Copy(p, 1, objArry, 0, pLen);

                        waitDelegate.Invoke(objArry);
                    }
                    break;
                default:
                    break;
            }
        }

    }
}
