namespace Common
{
	/// <summary>
	/// Post and Send only enqueue work. Nothing runs until RunQueuedTasks is called, and
	/// Native.Idle triggers that.
	/// </summary>
	internal class IdleSynchronizationContext : global::System.Threading.SynchronizationContext
	{
		/// <summary>
		/// Shared by the posting threads and the thread that drains it, so every access is under
		/// lock(mWorkQueue).
		/// </summary>
		private global::System.Collections.Generic.Queue<global::Common.SendOrPostCallbackItem> mWorkQueue = new global::System.Collections.Generic.Queue<global::Common.SendOrPostCallbackItem>();
		/// <summary>
		/// Blocks the caller until the item has run, then rethrows any exception it recorded. Send
		/// builds its item with false as the third argument, while Post uses true.
		/// </summary>
		public override void Send(global::System.Threading.SendOrPostCallback d, object state) 
		{
			global::Common.SendOrPostCallbackItem item = new global::Common.SendOrPostCallbackItem(d, state, false);
			lock (mWorkQueue)
			{
				mWorkQueue.Enqueue(item);
			}
			// The wait happens outside the lock so the draining thread can still dequeue this
			// item. Waiting while holding the lock would keep it from ever running.
			item.executionCompleteWaitHandle.WaitOne();
			if (item.executedWithException)
			{
				throw item.exception;
			}
		}
		public override void Post(global::System.Threading.SendOrPostCallback d, object state) 
		{
			lock (mWorkQueue)
			{
				mWorkQueue.Enqueue(new global::Common.SendOrPostCallbackItem(d, state, true));
			}
		}
		/// <summary>
		/// Returns the same instance, so every captured copy feeds the one shared queue.
		/// </summary>
		public override global::System.Threading.SynchronizationContext CreateCopy() 
		{
			return this;
		}
		public bool HasQueuedTasks() 
		{
			lock (mWorkQueue)
			{
				return mWorkQueue.Count > 0;
			}
		}
		/// <summary>
		/// Drains in FIFO order for about 200 ms. Elapsed time is checked after each item, so at
		/// least one item always runs, and one long item can push the slice past 200 ms. Example:
		/// with five 60 ms items, the clock reads 240 ms after the fourth, so one item is left for
		/// the next Idle call.
		/// </summary>
		public void RunQueuedTasks() 
		{
			global::Common.SendOrPostCallbackItem item;
			global::System.Diagnostics.Stopwatch stopwatch = new global::System.Diagnostics.Stopwatch();
			stopwatch.Start();
			do
			{
				item = null;
				lock (mWorkQueue)
				{
					if (mWorkQueue.Count > 0)
					{
						item = mWorkQueue.Dequeue();
					}
				}
				// Execute runs outside the lock, so a callback can Post more work without
				// blocking. Work posted during the drain may run in the same slice.
				if (item != null)
				{
					item.Execute();
				}
			} while (item != null && stopwatch.ElapsedMilliseconds < 200L);
		}
	}
}
