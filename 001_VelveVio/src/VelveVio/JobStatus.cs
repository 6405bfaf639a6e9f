namespace VelveVio
{
    /// <summary>
    /// Values of Task.JobStatus: 0 the job is enabled and not held (it may be started), 1 the job is disabled.
    /// </summary>
    public static class JobStatus
    {
        public const int TASK_STOP = 0;
    }
}
