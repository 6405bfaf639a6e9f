using System;

namespace MelneRia
{
    /// <summary>
    /// One scheduled run of a job: the job it belongs to and when it is due.
    /// </summary>
    public class TriggerItem
    {
        #region Constructor

        /// <summary>
        /// Schedule makes a new item for each new time instead of setting TriggerTime. An item
        /// handed to listeners keeps its time.
        /// </summary>
        public TriggerItem(int taskID, DateTime triggerTime)
        {
            TaskID = taskID;
            TriggerTime = triggerTime;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Id of the job (Task.TaskID) this trigger runs.
        /// </summary>
        public int TaskID { get; private set; }

        /// <summary>
        /// Id of the schedule item; one item a job, so it is the job's TaskID.
        /// </summary>
        public int ScheduleItemID
        {
            get { return TaskID; }
        }

        /// <summary>
        /// When the job is due next.
        /// </summary>
        public DateTime TriggerTime { get; internal set; }

        #endregion
    }
}
