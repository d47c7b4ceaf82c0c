using System;
using System.Threading;

namespace Common
{
	// One piece of work in the idle queue: Execute runs it, records what it threw, and signals the waiting sender.
	internal class SendOrPostCallbackItem
	{
		public SendOrPostCallbackItem(SendOrPostCallback callback, object state, bool isPost)
		{
			mCallback = callback;
			mState = state;
			mIsPost = isPost;
		}

		public WaitHandle executionCompleteWaitHandle { get { return mComplete; } }

		public bool executedWithException { get { return exception != null; } }

		public Exception exception { get; private set; }

		public void Execute()
		{
			try
			{
				mCallback(mState);
			}
			catch (Exception e)
			{
				exception = e;
				// A posted item has no sender to rethrow to.
				if (mIsPost)
				{
					System.Diagnostics.Trace.WriteLine("Posted work failed: " + e, "Idle");
				}
			}
			finally
			{
				mComplete.Set();
			}
		}

		readonly SendOrPostCallback mCallback;
		readonly object mState;
		readonly bool mIsPost;
		readonly ManualResetEvent mComplete = new ManualResetEvent(false);
	}
}
