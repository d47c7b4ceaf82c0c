/*
 * Event arguments that carry one merge status value from IBEMergeController to event handlers.
 */
using System;
using BCAPI;

using MuseCore.Framework;

namespace MuseCore.merge
{
    public class IBEMergeEventArgs : EventArgs
    {
        public IBEMergeEventArgs(IBEMergeController.IBEMergeStatus status)
        {
            this.status = status;
        }

        public IBEMergeController.IBEMergeStatus status { get; private set; }
    }
}
