/*
 * Event data for a scheduler trigger. The TriggerItem and trigger date are fixed at construction.
 * IsEventRaised and FileCopyArg have setters and can change after the object is built.
 */
using System;

namespace MelneRia
{
    public class TaskSchedulerEventArgs : EventArgs
    {
        TriggerItem mItem;
        DateTime  mTriggerDate;
        bool mIsEventRaised;

        FileCopyArg mFileCopyArg;

        /// <summary>
        /// Item may be null. FileCopyArg starts as null until a caller assigns it.
        /// </summary>
        public TaskSchedulerEventArgs(TriggerItem item,DateTime triggerDate, bool isEventRaised = false, bool isTaskRunManually = false)
        {
            mItem = item;
            mTriggerDate = triggerDate;
            IsEventRaised = isEventRaised;
            int itemTaskID = item == null ? -1 : item.TaskID;
            FileCopyArg = null;
            
        }

        public bool IsEventRaised
        {
            get { return mIsEventRaised; }
            set { mIsEventRaised = value; }
        }

        public TriggerItem Item
        {
            get { return mItem; }
        }

        public DateTime TriggerDate
        {
            get { return mTriggerDate; }
        }

        public FileCopyArg FileCopyArg
        {
            get { return mFileCopyArg; }
            set { mFileCopyArg = value; }
        }
    }
}
