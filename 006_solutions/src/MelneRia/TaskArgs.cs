/*
 * Holds event-argument data for task runs and file-copy jobs. TaskRunArg wraps one run-history
 * record. FileCopyArg gathers a copy job's counters, timing, per-file FileProgress entries and
 * excluded directories, formats byte counts, and can copy itself. Clone is shallow, so a copy
 * shares its lists with the original.
 */
using System;
using System.Collections.Generic;

namespace MelneRia
{
    public class TaskRunArg : EventArgs
    {

        public VelveVio.DAL.TaskRunHistory TaskRunHistory { get; set; }
        public TaskRunArg()
        {
            // The history object is created up front, so TaskRunHistory is non-null unless a
            // caller later assigns null.
            TaskRunHistory = new VelveVio.DAL.TaskRunHistory();
        }


    }


    public class FileCopyArg : EventArgs, ICloneable
    {
        // A taskid
        public int taskID;
        // The last file processed
        public string lastFileProcessed;
        // progress
        public int progress;
        // status
        public string status;
       
        public string CurrentActivity;
     
        /// <summary>
        /// Both timestamps start at DateTime.MinValue, so they compare earlier than any real time
        /// until they are set.
        /// </summary>
        public System.DateTime lastTimeofRaisedEvent = System.DateTime.MinValue;
        public List<FileProgress> fileProgressList = new List<FileProgress>();
        public List<string> ExcludeDirectories = new List<string>();

        public DateTime nextTriggerdate = System.DateTime.MinValue;
        // ETA
        public string eta;
        // Start time
        public DateTime startTime;
        // Is Job Stopped
        public bool isJobStopped;

        //Task execution way
        public VelveVio.DAL.Enums.TaskExecutionWay taskExecutionWay;
        #region stats
        public long totalSize;
        public long totalParseSize;
        public long totalCopiedSize;
        public long totalSkippedSize;
        public long totalFilesnotCopiedDuetoLockTarget;
        public long totalFilesnotCopiedDuetoError;
        public long totalFilesnotCopiedDuetoErrorinBlockCopy;
        public long totalFilesnotSyncDuetoError;
        public long totalFilesCopied; // Files copied so far combined normally and by locking
        public long totalFilesSkipped;
        public long totalFilesCopiedNormally;
        public long totalLockedFilesFound;
        public long totalFilesCopiedLocked;
        public long totalDirtoProcess;
        public long totalDirCreated;
        public long totalDirCreationSkipped;
        public long totalFilestoProcess;
        public long totalRemainingFilestoProcess;
        public long totalProcessedFiles;
        public long totalDirectoriesNotDiscovered;
        public long totalSourceDirDeletedinMidofOperation;
        public long totalSourceFilesDeletedinMidofOperation;
        public long totalBytesSavedinBlockCopy;
        public long totalDirsSecurityNotCopiedtoTarget; // Only needed if copy security is selected
        public long totalfilesSecurityNotCopiedtoTarget;  // Only needed if copy security is selected
        public long totalSourceDirSynced;
        public long totalDirssnotSyncDuetoError;
        public long totalSourceFilesSynced;
        public long totalFilesNotDeletedFromSourceAfterMove;
        #endregion

        /// <summary>
        /// taskID starts at -1 rather than 0, and the text fields start empty rather than null, so
        /// string concatenation on them does not need null checks.
        /// </summary>
        public FileCopyArg(VelveVio.DAL.Enums.TaskExecutionWay taskExecWay)
        {
            isJobStopped = false;
            this.taskID = -1;
            CurrentActivity = this.lastFileProcessed = string.Empty;
            this.status = string.Empty;
            this.progress = 0;
            this.taskExecutionWay = taskExecWay;
        }
        /// <summary>
        /// Chains to the main constructor with the enum's zero value as the execution way.
        /// </summary>
        public FileCopyArg()
            : this(default(VelveVio.DAL.Enums.TaskExecutionWay))
        {
        }

        /// <summary>
        /// Whole gigabytes are floored and the leftover megabytes are rounded up. For example,
        /// 1,500,000,000 bytes gives 1 GB, and the remaining 426,258,176 bytes make 406.5 MB, which
        /// rounds up to "1 GB and 407 MB". Negative input is treated as zero and prints "0 GB and 0
        /// MB".
        /// </summary>
        public string GetBytesinGBMB(decimal bytes)
        {

            if (bytes < 0) bytes = 0;
            decimal gb = Math.Floor(bytes / 1073741824m);
            decimal mb = Math.Ceiling((bytes - (gb * 1073741824m)) / 1048576m);
            // Rounding up can reach a full gigabyte. For example, 1,073,741,823 bytes gives 0 GB
            // and 1024 MB, which becomes "1 GB and 0 MB".
            if (mb == 1024m) { gb++; mb = 0m; }

            return gb.ToString() + " GB and " + mb.ToString() + " MB";
        }



        public object Clone()
        {

            // MemberwiseClone copies only the fields, so fileProgressList and ExcludeDirectories
            // still point to the same List instances. Adding to a list through the clone also
            // changes the original.
            return this.MemberwiseClone();
        }
    }
    public class FileProgress
    {
        public int progress = 0;
        public DateTime copyStartTime;
        public DateTime copyFinishTime;
        // The full path of the file 
        public string fullPath;
        // The path of the file
        public string filePath;
        // Name of the file
        public string fileName;
        // Size of the file
        public long fileSize;
        // Status of the file
        public string status;
        /// <summary>
        /// Nothing here keeps copiedBytes plus remainingBytes equal to fileSize. Whoever updates
        /// one must update the other.
        /// </summary>
        public long copiedBytes;
        public long remainingBytes;
        public string elapsedTime;
        public string eta;




    }
}
