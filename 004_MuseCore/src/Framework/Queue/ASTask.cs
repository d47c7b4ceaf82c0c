/*
 * Wraps an ActionScript task object so the idle task queue can schedule it as an
 * IdleTaskQueue.ITask. Each member forwards to the wrapped object, using the Property and Method
 * enum members to name the ActionScript property or method. Start hands the task a completion
 * callback that the ActionScript side calls when it finishes.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Actionscript;

using MuseCore.Framework;

namespace MuseCore.Framework.Queue
{
    internal class ASTask : IdleTaskQueue.ITask
    {
        public ASTask(Obj asTask)
        {
            mASTaskObj = asTask;
            mASCompleteCallback = null;
        }

        private readonly Obj mASTaskObj;
        private Callback mASCompleteCallback;
        /// <summary>
        /// The members of these two enums are the keys passed to GetProperty, SetProperty and
        /// CallMethod.
        /// </summary>
        private enum Property : int
        {
            priority,
            completeCallback
        }

        private enum Method : int
        {
            release, 
            start, 
            cancel,
            equals,
            toString
        }

        public int priority
        {
            get
            {
                return (int)mASTaskObj.GetProperty(Property.priority);
            }
        }

        public void Release()
        {
            mASTaskObj.CallMethod(Method.release);
        }

        public void Start(Action completeCallback)
        {
            // The wrapper runs the caller's action and then disposes itself, so each Start call
            // creates one Callback that is freed after it first fires.
            mASCompleteCallback = new Callback((Action)(() =>
            {
                completeCallback();

                mASCompleteCallback.Dispose();
            }));

            // The callback is set before start is called, so it is in place even if the task
            // completes during the start call.
            mASTaskObj.SetProperty(Property.completeCallback, mASCompleteCallback.atom);
            mASTaskObj.CallMethod(Method.start);
        }

        public void Cancel()
        {
            mASTaskObj.CallMethod(Method.cancel);
        }

        public bool Equals(IdleTaskQueue.ITask other)
        {
            // The other task's ActionScript equals method decides equality, with this task's
            // object as its argument; any non-ASTask is never equal.
            return other is ASTask
                && (bool)((ASTask)other).mASTaskObj.CallMethod(Method.equals, new object[]{this.mASTaskObj});
                
        }

        public override string ToString()
        {
            return (string)mASTaskObj.CallMethod(Method.toString);
        }

        internal Obj asTask
        {
            get
            {
                return this.mASTaskObj;
            }
        }
    }
}
