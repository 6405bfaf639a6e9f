using System;
using VelveVio.DAL;

namespace VelveVio
{
    /// <summary>
    /// Event data of the job editors' Saved notification and of the main window's job-changed handlers: the job concerned.
    /// </summary>
    public class SchArg : EventArgs
    {
        /// <summary>
        /// The job that was saved, duplicated, enabled or disabled.
        /// </summary>
        public Task Task { get; set; }
    }
}
