using System;
using DraraVel.Network;
using UnityEngine;

namespace DraraVel
{
    /** <summary>
    * TimeController extends <see cref="BaseNetworkObjectController{TimeController}"/>
    * and is responsible for networking the Unity Editor "Time.timeScale".  This script provides
    * the application developer/designer to affect and agreeably network the overall game run time/speed.
    * </summary>
    *<remarks>
    * <para>This script alters the SharedInit, AuthorityUpdate and DataUpdate methods.  No other methods
    * from the base metaclass were altered.  Basically modifed the method of how the data was operated.
    * In addition, a wrapper, "SetTimeDilation" was provided to operate the control from with the app's
    * script(s) should one wish to...OR simply adjusting the value in the TimeController payload
    * using the Inspector.</para>
    *
    * <para>It is anticipated the simplicity of this class as coded will adequately and sufficiently manage
    * the needs of most XR applications.</para>
    *</remarks>
    ***/
    public class TimeController : BaseNetworkObjectController<TimeController>
    {
        [NetSyncField]
        public byte state;

        [NetSyncField]
        public float TimeDilation = 1;

        // Factor currently applied to the delta times, kept apart from the synced field.
        private float appliedTimeDilation = 1;

        /// <summary>
        /// Values are single bits so they can be combined; 2 + 4 = 6 means all clients plus the
        /// server, the default for SetTimeDilation.
        /// </summary>
        public enum DilationState
        {
            AffectOneClient = 1 << 0, // one client only 2^0 = 1
            AffectAllClients = 1 << 1,   // all clients 2^1 = 2
            AffectServer = 1 << 2      // server only 2^2 = 4
        }

        private void ClearTimeDilation()
        {
            Time.timeScale = 1;

            // Restore original delta times
            Time.fixedDeltaTime *= appliedTimeDilation;
            Time.maximumDeltaTime *= appliedTimeDilation;

            appliedTimeDilation = 1;
            TimeDilation = 1;
        }

        public void ResetTimeDilation()
        {
            ClearTimeDilation();

            state = (byte) DilationState.AffectAllClients +
                (byte) DilationState.AffectServer;
        }

        /// <summary>
        /// dilationFactor must be nonzero because it divides timeScale and both delta limits.
        /// Factor 2 takes timeScale from 1 to 0.5 (half speed) and fixedDeltaTime from 0.02 to
        /// 0.01.
        /// </summary>
        public void SetTimeDilation(float dilationFactor, byte dilationAffect = (byte) (DilationState.AffectAllClients |
                                                    DilationState.AffectServer))
        {
            // Clearing first stops factors compounding: calling twice with 2 leaves timeScale at
            // 0.5, not 0.25.
            ClearTimeDilation();

            TimeDilation = dilationFactor;
            appliedTimeDilation = dilationFactor;
            Time.timeScale = Time.timeScale / dilationFactor;

            // Make the game run smoother with a lower timeScale
            Time.fixedDeltaTime /= dilationFactor;
            Time.maximumDeltaTime /= dilationFactor;

            state = dilationAffect;
        }

        protected override void SharedInit()
        {
            base.SharedInit();
            // Prep: give the Time Dilation Controller low ID
            NOB.objectID = Guid.Parse("00000000-0000-0000-0000-000000000001");
        }

        protected override void AuthorityUpdate()
        {
            base.AuthorityUpdate();
            
            // Clients are notified only while the AffectAllClients bit is set in state.
            if (TimeDilationAffects(DilationState.AffectAllClients))
            {
                NotifyClients(true);
            }
        }

        private bool TimeDilationAffects(DilationState who)
        {
            // Every bit of who must be set. With state 6 this is true for AffectAllClients and
            // AffectServer and false for AffectOneClient.
            return (state & (byte) who) == (byte) who ? true : false;
        }

        /// <summary>
        /// Reapplies the synced TimeDilation and state through SetTimeDilation, which undoes the
        /// previous factor before applying this one.
        /// </summary>
        protected override void DataUpdate()
        {
            // Time dilates!
            SetTimeDilation(TimeDilation, state);
        }
    }
}
