/*
 * Keeps a queue of tasks and runs one at a time, starting each on Common.Native.idleScheduler.
 * Waiting tasks are kept in ascending order of their priority value. A task's completion callback
 * starts the next one, or raises queueComplete when none is left. The nested Shim lets
 * ActionScript reach a queue by the guid string of its shim through ShimStore and forwards the
 * queue's events to an ActionScript queue object. Queues are cached per site by the site object's
 * atom pointer and dropped when the site closes, and one global queue is created on first request.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

using Common.Actionscript;
using AS.com.adobe.common.utils;

using MuseCore.Site;

using System.Threading.Tasks; 
using System.Diagnostics;

namespace MuseCore.Framework.Queue
{
	public class IdleTaskQueue 
	{
		#region Shim bound

		/// <summary>
		/// Set by CreateShim, which runs on the first read of shim.
		/// </summary>
		protected IdleTaskQueue.Shim mShim;

		public IdleTaskQueue.Shim shim { get { return mShim ?? CreateShim (); } }

		protected virtual IdleTaskQueue.Shim CreateShim ()
		{
			return mShim = new IdleTaskQueue.Shim (this);
		}

		public class Shim : Common.Actionscript.Shim
		{
			private enum Method
			{
				call,
				dispatchEvent,
				hasEventListener,
				taskStarted,
				taskComplete,
			}
			private enum Property
			{
				guid,
			}

			/// <summary>
			/// Event class and event type strings passed to Obj.Create when building events for the
			/// ActionScript queue.
			/// </summary>
			private const string kQueueEventType = "com.adobe.muse.framework.queue::MuseQueueEvent";
			private const string kTaskStart = "MuseQueueEvent::TASK_START";
			private const string kTaskComplete = "MuseQueueEvent::TASK_COMPLETE";
			private const string kQueueComplete = "MuseQueueEvent::QUEUE_COMPLETE";
			
			/// <summary>
			/// Returns the guid string that the other static methods here take to find the queue
			/// again through ShimStore.
			/// </summary>
			public static string New ()
			{
				return new IdleTaskQueue().shim.guidString;
			}
			/// <summary>
			/// For ASTask items it calls taskStarted or taskComplete on the ActionScript queue,
			/// then builds and dispatches an event only if a listener exists; other task types are
			/// ignored. Handlers are added on each call, so calling twice for one guid dispatches
			/// twice.
			/// </summary>
			public static void AttachListeners (string guidString, Obj actionScriptQueue)
			{
				IdleTaskQueue managedQueue = GetQueue (guidString);
				managedQueue.taskStart += (task) => {
					ASTask asTask = task as ASTask;
					if (asTask != null) {
						actionScriptQueue.CallMethod (Method.taskStarted, asTask.asTask);
						if ((bool)actionScriptQueue.CallMethod (Method.hasEventListener, kTaskStart)) {
							// The using block disposes the event object once dispatchEvent
							// returns.
							using (Obj asEvent = Obj.Create (kQueueEventType, kTaskStart, asTask.asTask)) {
								actionScriptQueue.CallMethod (Method.dispatchEvent, asEvent);
							}
						}
					}
				};
				managedQueue.taskComplete += (task) => {
					ASTask asTask = task as ASTask;
					if (asTask != null) {
						actionScriptQueue.CallMethod (Method.taskComplete, asTask.asTask);
						if ((bool)actionScriptQueue.CallMethod (Method.hasEventListener, kTaskComplete)) {
							using (Obj asEvent = Obj.Create (kQueueEventType, kTaskComplete, asTask.asTask)) {
								actionScriptQueue.CallMethod (Method.dispatchEvent, asEvent);
							}
						}
					}
				};
				managedQueue.queueComplete += () => {
					if ((bool)actionScriptQueue.CallMethod (Method.hasEventListener, kQueueComplete)) {
						using (Obj asEvent = Obj.Create (kQueueEventType, kQueueComplete)) {
							actionScriptQueue.CallMethod (Method.dispatchEvent, asEvent);
						}
					}
				};
			}
			public static void AddTask (string guidString, Obj actionScriptTask)
			{
				GetQueue (guidString).Add (new ASTask (actionScriptTask));
			}
			public static void ClearQueue (string guidString)
			{
				GetQueue (guidString).Clear ();			
			}
			/// <summary>
			/// The callback is invoked through its call method with null as this and the
			/// ActionScript task; only ASTask items can match. The count includes a running task
			/// that matched and was cancelled.
			/// </summary>
			public static int RemoveTask (string guidString, Obj conditionCallback)
			{
				return GetQueue (guidString).RemoveIf (t => {
					return t is ASTask && (bool)conditionCallback.CallMethod (Method.call, null, ((ASTask)t).asTask);
				});
			}
			public static bool HasAnyTask (string guidString, Obj conditionCallback, bool includeRunning)
			{
				return GetQueue (guidString).Any (t => {
					return t is ASTask && (bool)conditionCallback.CallMethod (Method.call, null, ((ASTask)t).asTask);
				}, includeRunning);
			}
			public static bool QueueTaskIsRunning (string guidString)
			{
				return GetQueue (guidString).running;
			}
			public static bool QueueIsEmpty (string guidString)
			{
				return GetQueue (guidString).empty;
			}
			public static void DumpQueue (string guidString)
			{
				IdleTaskQueue.DumpQueue (GetQueue (guidString));	
			}
			/// <summary>
			/// Guid.Parse throws on a malformed string, and the as cast yields null for a stored
			/// shim of another type.
			/// </summary>
			public static Shim GetShim (string shimGUID)
			{
				return ShimStore.Get (System.Guid.Parse (shimGUID)) as Shim;
			}
			public static IdleTaskQueue GetQueue (string shimGUID)
			{
				return GetShim (shimGUID).wrappedInstance;
			}
			public static IdleTaskQueue GetQueue (Obj actionScriptQueue)
			{
				return GetQueue ((string)actionScriptQueue.GetProperty (Property.guid));
			}
			/// <summary>
			/// Only removes the shim from ShimStore; queued tasks are not cleared or released.
			/// </summary>
			public static void ReleaseQueue (string shimGUID)
			{
				ShimStore.RemoveShim (shimGUID);
			}
			public static void ReleaseQueue (Obj actionScriptQueue)
			{
				ReleaseQueue ((string)actionScriptQueue.GetProperty (Property.guid));
			}

			public Shim (IdleTaskQueue queue)
			{
				wrappedInstance = queue;
			}

			public IdleTaskQueue wrappedInstance { get; private set; }
		}

		#endregion	
		#region Static

		/// <summary>
		/// Keyed by the raw atom pointer of the site's ActionScript object; the siteClosed handler
		/// removes entries with the same key.
		/// </summary>
		static Dictionary<System.IntPtr, IdleTaskQueue> sSiteQueues = new Dictionary<IntPtr, IdleTaskQueue>();
		static IdleTaskQueue sGlobalQueue = null;

		private enum EventListener
		{
			propertyChange,
			[Description("MuseSite.siteClosed")]
			museSiteSiteClosed,
		}
	
		public static IdleTaskQueue QueueForSite (Site.Site site)
		{
			IntPtr ptr = site.asSite.obj.atom.atom;
			if (!sSiteQueues.ContainsKey (ptr)) {
				// Declared before the lambda so the handler can dispose its own callback.
				Callback closeCallback = null;
				Obj queue = site.asSite.taskQueue;
				IdleTaskQueue managedQueue = IdleTaskQueue.Shim.GetQueue (queue);
				sSiteQueues [ptr] = managedQueue;
				closeCallback = new Callback ((Action<dynamic>)(siteEvent => {
					using (siteEvent) {
						sSiteQueues.Remove (siteEvent.target.atom.atom);
						ShimStore.RemoveShim (managedQueue.shim.guidString);
						closeCallback.Dispose ();
					}
				}));
				site.asSite.addEventListener (EventListener.museSiteSiteClosed, closeCallback);
			}
			return sSiteQueues [ptr];
		}
		/// <summary>
		/// Created lazily on the first call; its shim exists only once shim is read.
		/// </summary>
		public static IdleTaskQueue GlobalQueue ()
		{
			if(sGlobalQueue == null)
			{
				sGlobalQueue = new IdleTaskQueue();	
			}
			return sGlobalQueue;
		}		

		#endregion

		internal IdleTaskQueue ()
		{	
			Trace.WriteLine ("Instantiate queue", kTraceflowCategory);
			mPriorityQueue = new List<IdleTaskQueue.ITask> ();
		}

		/// <summary>
		/// Lower values run earlier: a kHigh task (10) is taken before kMedium (100) and kLow
		/// (1000).
		/// </summary>
		public enum Priority
		{
			kHigh = 10,
			kMedium = 100,
			kLow = 1000,
		}

		public interface ITask
		{
			int priority {get;}

			void Release();
			void Start (System.Action completeCallback);
			void Cancel ();
			bool Equals (ITask other);
			string ToString ();
		}

		/// <summary>
		/// Runs its action synchronously inside Start and then reports completion, so Cancel has
		/// nothing to stop. Equals compares delegates with ==, which matches the same method on the
		/// same target.
		/// </summary>
		public class ActionTask : ITask
		{
			System.Action mAction;
			public ActionTask (System.Action action)
			{
				mAction = action;
			}
			public int priority { get { return (int)Priority.kMedium; } }

			public void Release (){}
			public void Start (System.Action completeCallback)
			{
				mAction ();
				completeCallback ();
			}
			public void Cancel () {}
			public bool Equals (ITask other)
			{
				return ((other is ActionTask) && ((ActionTask)other).mAction == mAction);
			}
			public override string ToString()
			{
				return mAction.ToString ();
			}
		}

		private class TaskComparer : Comparer<ITask>
		{
			public override int Compare(ITask x, ITask y)
			{
				return x.priority.CompareTo (y.priority);
			}
		}

		/// <summary>
		/// Holds waiting tasks only; the running task has already been removed from it.
		/// </summary>
		private List<ITask> mPriorityQueue; 
		private ITask mRunningTask = null;

		public bool running {get{return mRunningTask != null;}}

		/// <summary>
		/// True only when no task runs and none waits.
		/// </summary>
		public bool empty {get{return mRunningTask == null && mPriorityQueue.Count == 0;} }

		/// <summary>
		/// Each event starts with an empty handler, so invoking it never meets a null delegate.
		/// </summary>
		public event Action queueComplete = () => {};
		public event Action<ITask> taskStart = task => {};
		public event Action<ITask> taskComplete = task => {};

		/// <summary>
		/// OrderBy is stable, so equal priorities keep insertion order. For example, a new kHigh
		/// task added behind a waiting kLow task is moved ahead of it. mRunningTask is set before
		/// StartTask is scheduled, so a second Add made before that start queues its task rather
		/// than starting another one.
		/// </summary>
		public void Add (ITask newTask)
		{
			mPriorityQueue.Add (newTask);
			// Sort queue
			mPriorityQueue = mPriorityQueue.OrderBy (task => task.priority).ToList();

			Trace.WriteLine (string.Format ("Queued task {0}. {1} tasks in queue.", newTask, mPriorityQueue.Count), kTraceflowCategory);

			if (!running) 
			{
				mRunningTask = mPriorityQueue.FirstOrDefault ();
				if (mRunningTask != null) {
					mPriorityQueue.RemoveAt (0);
					Task.Factory.StartNew (StartTask, Task.Factory.CancellationToken, TaskCreationOptions.None, Common.Native.idleScheduler);
				}
			}
		}

		/// <summary>
		/// Waiting tasks are released here. A running task is only cancelled, so any later
		/// queueComplete comes from TaskComplete if that task still calls its completion callback.
		/// </summary>
		public void Clear ()
		{
			foreach (ITask task in mPriorityQueue) {
				task.Release ();
			}
			mPriorityQueue.Clear ();
			Trace.WriteLine ("Cleared queue", kTraceflowCategory);
			if (running) {
				mRunningTask.Cancel ();
			} else {
				queueComplete ();
			}
		}

		/// <summary>
		/// The wrapped predicate releases each matching waiting task while the list is filtered.
		/// ToList forces that filtering immediately. A matching running task is cancelled and
		/// counted but is released later by TaskComplete. Example: with three waiting tasks, two of
		/// which match, and a matching running task, the method returns 3.
		/// </summary>
		public int RemoveIf (Func<ITask,bool> predicate)
		{
			int oldCount = mPriorityQueue.Count;
			Func<ITask, bool> releasePredicate = t => {
				if (predicate (t)) {
					t.Release ();
					return true;
				}
				return false;
			};
			mPriorityQueue = mPriorityQueue.Where (task => !releasePredicate (task)).OrderBy (task => task.priority).ToList ();
			int removedCount = oldCount - mPriorityQueue.Count;
			if (running && predicate(mRunningTask)) {
				++removedCount;
				mRunningTask.Cancel ();
			}
			Trace.WriteLine (string.Format ("Removed {0} tasks. {1} tasks remaining in queue.", removedCount, mPriorityQueue.Count), kTraceflowCategory);

			return removedCount;

		}

		public bool Contains (ITask task, bool includeRunning)
		{
			return Any (t => t.Equals (task), includeRunning);
		}

		/// <summary>
		/// When includeRunning is false, only waiting tasks are tested.
		/// </summary>
		public bool Any (Func<ITask, bool> predicate, bool includeRunning)
		{
			if (!includeRunning) {
				return mPriorityQueue.Any (predicate);
			}
			return (running && predicate (mRunningTask)) || mPriorityQueue.Any (predicate);
		}
		
		/// <summary>
		/// While the tracker is active, the start is deferred. Any propertyChange event whose
		/// newValue is falsy reschedules StartTask and removes the listener. mRunningTask stays set
		/// meanwhile, so Add starts nothing else. Otherwise taskStart is raised before Start, which
		/// receives TaskComplete as its callback.
		/// </summary>
		private void StartTask()
		{
			if (ApplicationState.trackerActive) {
				Callback trackingChangedCallback = null;
				dynamic applicationState = ApplicationState.instance;
				trackingChangedCallback = new Callback ((Action<dynamic>)(e => {
					using (e) {
						if(!e.newValue)
						{
							Task.Factory.StartNew (StartTask, Task.Factory.CancellationToken, TaskCreationOptions.None, Common.Native.idleScheduler);
							applicationState.removeEventListener (EventListener.propertyChange, 
							                                      trackingChangedCallback);
							trackingChangedCallback.Dispose ();
						}
					}
				}));
				applicationState.addEventListener (EventListener.propertyChange, 
				                                   trackingChangedCallback);
				return;
			}
			Trace.WriteLine (string.Format ("Starting task {0}. {1} tasks in queue.", mRunningTask, mPriorityQueue.Count), kTraceflowCategory);
			taskStart (mRunningTask);
			mRunningTask.Start (TaskComplete);
		}
		
		/// <summary>
		/// Reached through a task's completion callback while mRunningTask is set. The task is
		/// released after the taskComplete event, then the head of the waiting list becomes the
		/// running task and is scheduled; queueComplete is raised only when the list is empty.
		/// </summary>
		private void TaskComplete ()
		{
			Trace.WriteLine (string.Format ("Completed task {0}. {1} tasks in queue.", mRunningTask, mPriorityQueue.Count), kTraceflowCategory);
			
			taskComplete (mRunningTask);
			
			mRunningTask.Release ();
			
			mRunningTask = mPriorityQueue.FirstOrDefault ();
				
			if (mRunningTask != null) {
				mPriorityQueue.RemoveAt (0);
				Task.Factory.StartNew (StartTask, Task.Factory.CancellationToken, TaskCreationOptions.None, Common.Native.idleScheduler);
			}
			else
			{
				Trace.WriteLine ("Completed processing queue.", kTraceflowCategory);
				queueComplete ();
			}
		}

		/// <summary>
		/// Writes the running task and each waiting task to the trace under the queue's category; a
		/// null queue writes "Queue not found".
		/// </summary>
		public static void DumpQueue (IdleTaskQueue queue)
		{
			if (queue != null) {
				if (queue.mRunningTask != null) {
					Trace.Write (string.Format ("Running task {0}", queue.mRunningTask.ToString ()), kTraceflowCategory);
				} else {
					Trace.Write ("Queue not running a task", kTraceflowCategory);
				}
				if (queue.mPriorityQueue != null) {
					Trace.Write (string.Format ("Queue has {0} queued tasks:", queue.mPriorityQueue.Count ()), kTraceflowCategory);
					foreach (ITask task in queue.mPriorityQueue) {
						Trace.Write (string.Format ("Task {0}", task.ToString ()), kTraceflowCategory);
					}
				} else {
					Trace.Write ("Queue has no queued tasks", kTraceflowCategory);
					return;
				}
				return;
			}
			Trace.Write ("Queue not found", kTraceflowCategory);
		}
		
		private const string kTraceflowCategory = "Async Queue";
	}
}
