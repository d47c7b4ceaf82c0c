/*
 * Wraps an underlying undo action so callers can end it, roll it back or ask its state. End and
 * Rollback each call through once and then drop the reference, so later calls do nothing and
 * GetState falls back to the recorded last state. Dispose, whether called directly or from the
 * finalizer, ends an action that is still held.
 */
using System;

namespace MuseCore
{
    public class UserAction : IDisposable
    {
	#region Enumerations

        /// <summary>
        /// kBegun is the enum's zero value, so mLastState reads kBegun until End or Rollback
        /// records another state.
        /// </summary>
        public enum ActionState : int
        {
            kBegun,
            kEnded,
            kRolledBack
        }


	#endregion Enumerations

	#region Private Data

        private bool mDisposed;
        private AS.com.adobe.muse.framework.undo.UserAction mASUserAction;
        /// <summary>
        /// Set only by End or Rollback; GetState returns it once the wrapped action is released.
        /// </summary>
        private ActionState mLastState;

	#endregion Private Data
        

        internal UserAction(AS.com.adobe.muse.framework.undo.UserAction asUserAction)
        {
            mASUserAction = asUserAction;
        }

	#region Methods

        ~UserAction()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops, so DoDispose runs at most once.
            if (!this.mDisposed)
            {
                if (disposing)
                {
                    this.DoDispose();
                }
                // This runs on both the Dispose and finalizer paths, so an action left open is
                // still ended; a rolled-back action is already null and is skipped.
                if (mASUserAction != null)
                {
                    this.End();
                }
                mDisposed = true;
            }
        }

        protected virtual void DoDispose()
        {
        }

        public void End()
        {
            if (mASUserAction != null)
            {
                mASUserAction.EndUserAction(null);
                // Clearing the reference makes later End, Rollback and Dispose calls do nothing.
                mASUserAction = null;
                mLastState = ActionState.kEnded;
            }
        }

        public void Rollback()
        {
            if (mASUserAction != null)
            {
                mASUserAction.RollbackUserAction();
                mASUserAction = null;
                mLastState = ActionState.kRolledBack;
            }
        }

        public ActionState GetState()
        {
            ActionState assemblyState = mLastState;
            if (mASUserAction != null)
            {
                System.String state = mASUserAction.actionState;
                // A state string that matches none of the three constants leaves the recorded last
                // state as the result.
                if (state == AS.com.adobe.muse.framework.undo.UserAction.BEGUN)
                {
                    assemblyState = ActionState.kBegun;
                }
                else if (state == AS.com.adobe.muse.framework.undo.UserAction.ENDED)
                {
                    assemblyState = ActionState.kEnded;
                }
                else if (state == AS.com.adobe.muse.framework.undo.UserAction.ROLLEDBACK)
                {
                    assemblyState = ActionState.kRolledBack;
                }
            }
            return assemblyState;
        }
	#endregion Methods

    }
}
