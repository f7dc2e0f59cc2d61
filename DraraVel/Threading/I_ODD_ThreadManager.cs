/*
 * Contract for background work: a sync or async process method runs with the given parameters and
 * reports through an event-manager completion handler; only the sync kind can be stopped.
 */
using DraraVel.Eventing;

namespace DraraVel.Threading
{
    public interface I_ODD_ThreadManager
    {
        void ProcessInBackground(ODD_ThreadManager.ManagedProcessDelegate ProcessMethod, ODD_EventManager.ManagedEventDelegate CompleteHandler, params object[] p);
        void ProcessInBackground(ODD_ThreadManager.AsyncManagedProcessDelegate AsyncProcessMethod, ODD_EventManager.ManagedEventDelegate CompleteHandler, params object[] p);
        void StopBackgroundProcess(ODD_ThreadManager.ManagedProcessDelegate ProcessMethod);
    }
}
