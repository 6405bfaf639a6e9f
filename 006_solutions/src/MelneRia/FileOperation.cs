/*
 * Runs one file-copy job from a source folder to a destination folder, optionally logging in, and
 * optionally using a remote block-level copy object reached over .NET Remoting TCP. The
 * constructor only stores the job settings and, for split logging, builds one log file path per
 * result category. CopyAllfilesofDirectory then drives the run in a fixed order: fix path casing,
 * apply the ROOT flag, connect the remote object, list and filter the source, create folders, copy
 * files, apply security and timestamps, then mirror or delete moved sources, and finally log and
 * report. A one-second timer reports progress while the copy runs. Result lists and counters are
 * shared across threads and guarded by the dedicated lock objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelveVio.DAL;
using static VelveVio.DAL.Enums;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using VelveVio.Common;
using System.Security.Principal;
using VelveVioLongPath;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;
using BlockCopyRemotableObjects;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using Microsoft.VisualBasic.Logging;
using System.Net.NetworkInformation;
using System.ServiceProcess;


namespace MelneRia
{
    public partial class FileOperation
    {
        #region "Private constants"

        /// <summary>
        /// Byte multiples; the constructor uses KILOBYTE to turn the block size, given in
        /// kilobytes, into bytes.
        /// </summary>
        private const int KILOBYTE = 1024;
        private const int MEGABYTE = 1048576;
        private const int GIGABYTE = 1073741824;

        /// <summary>
        /// Win32 error codes returned when another process holds a file open (32) or has locked
        /// part of it (33).
        /// </summary>
        private const int ERROR_SHARING_VIOLATION = 32;
        private const int ERROR_LOCK_VIOLATION = 33;

        #endregion "Private constants"

        #region "Private delegate and events"

        /// <summary>
        /// Signature of the progress event raised with the FileCopyArg of the run.
        /// </summary>
        public delegate void FileCopyProgressEventHandler(object sender, FileCopyArg e);
        public event FileCopyProgressEventHandler FileCopyProgress ;

        #endregion "Private delegate and events"

        #region "Private variables"

        /// <summary>
        /// Thread limit as passed to the constructor; it is kept apart from para, whose degree of
        /// parallelism is set to unbounded.
        /// </summary>
        private long thenumberofThreadAllowed;
        private string currentLogFile;

        //taskid
        private int invoketaskID;
        private FileCopyArg fileCopyArg;
        private List<string> skippedItems;
        /// <summary>
        /// Public so callers can cancel the run; its token is placed in para, so parallel loops run
        /// with para observe the cancellation.
        /// </summary>
        public CancellationTokenSource cts;
        private string thesourceDir;
        private string thedestainationDir;
        private string thefileInc;
        private string thefileExc;
        private string thedirInc;
        private string thedirExc;
        private string thecopyKeyOptions;
        private string thecopyFlags;
        private string thefullLogPath;
        private string theuserIdofSource;
        private string thepasswordofSource;
        private string theuserIdofDestination;
        private string thepasswordofDestination;
        private string thedomainofSource;
        private string thedomainofDestination;
        private VelveVio.DAL.Enums.TaskExecutionWay taskExecTypeCopyWay;
        /// <summary>
        /// Shared options for parallel loops, built once in the constructor with the token of cts.
        /// </summary>
        private ParallelOptions para;
        private string targetIPAddress;
        private int remotePortNo;
        private IBlockLevelCopyObject remoteBlockCopyObject;
        private TcpChannel clientChannel;
        /// <summary>
        /// Held in bytes, for example 64 from the constructor becomes 65536.
        /// </summary>
        private int minBlockSize;
        private bool useCompression;
        private bool useEncryption;
        private List<string> directoriesCopiedNotSynced;
        private System.Timers.Timer aTimer;
        private long totalBytesProcessed = 0;
        /// <summary>
        /// Volatile so that a flag set on one thread is seen by loops running on other threads
        /// without a lock.
        /// </summary>
        private volatile bool isCancelled = false;
        private VelveVio.Common.Logger logInfo = null;

        /// <summary>
        /// Serializes folder creation on the target in CreateDirectoryOnTarget when several threads
        /// reach the same folder.
        /// </summary>
        private readonly object listLock = new object();
        /// <summary>
        /// Guards the counter fields of fileCopyArg against the progress timer and worker threads
        /// writing at the same time.
        /// </summary>
        private readonly object fileCopyArgLock = new object();
        private readonly object filesAttributesNotSetLock = new object();
        private readonly object filesNotSyncedLock = new object();
        private readonly object filesLockedOnTargetLock = new object();
        private readonly object dirsNotSyncedLock = new object();
        private readonly object filesSyncedLock = new object();
        private readonly object dirsSyncedLock = new object();
        private readonly object filesNotDeletedLock = new object();
        private readonly object filesSecurityNotAppliedLock = new object();
        private readonly object dirsSecurityNotAppliedLock = new object();
        private readonly object progressLock = new object();

        private int hugetargetDirCount = 0;
        private List<VelveVioLongPath.DirectoryInfo> sourceDirectories = new List<VelveVioLongPath.DirectoryInfo>();
        private List<int> TaskProcessIds = new List<int>();
        private List<VelveVioLongPath.DirectoryInfo> targetDirectories = new List<VelveVioLongPath.DirectoryInfo>();
        private List<VelveVioLongPath.FileInfo> targetFiles = new List<VelveVioLongPath.FileInfo>();
        private List<VelveVioLongPath.DirectoryInfo> processedDirectories = new List<VelveVioLongPath.DirectoryInfo>();
        private int targetDirCount = 0;
        private string openFileAgentName = "";
        /// <summary>
        /// Starting buffer size of 5,000,000.
        /// </summary>
        private long currentBufferSize = 5000000;
        private bool useLongPaths = false;
        private bool logInSplitFiles = false;
        private string taskName = "";
        private string logFileDirectory = "";
        private bool useBlockLevelCopy = false;
        private int filesInProgress = 0;
        private bool isFileListPopulated = false;
        private int lastProgress = -1;
        private string lastStatus = "";
        /// <summary>
        /// Windows file attribute flag marking a reparse point, such as a junction or symbolic
        /// link.
        /// </summary>
        private const int FILE_ATTRIBUTE_REPARSE_POINT = 0x400;
        private List<VelveVioLongPath.FileInfo> sourceFiles = new List<VelveVioLongPath.FileInfo>();

        /// <summary>
        /// Row of TaskRunHistory that this run updates with its progress and statistics
        /// </summary>
        public int TaskRunHistoryID { get; set; }

        #endregion

        #region "Private lists"

        /// <summary>
        /// These lists stay null until CopyAllfilesofDirectory creates them, which is why
        /// LogSkippedItemsOntheSource checks each one for null.
        /// </summary>
        List<string> completeTargetNodes = null;
        List<string> skippedTargetNodes = null;
        List<string> completeSourceNodes = null;
        List<string> skippedSourceNodes = null;
        List<string> directDirToBAckup = null;
        List<string> filesSecurityNotApply = null;
        List<string> dirSecurityNotApply = null;
        List<string> filesNotDeletedOnSource = null;
        List<string> directDirToBAckupSkipped = null;
        List<string> filesSecurityNotApplySkipped = null;
        List<string> dirSecurityNotApplySkipped = null;
        List<string> directoriesNotSyncedOnTarget = null;
        List<string> filesSyncedOnTarget = null;
        List<string> directoriesSyncedOnTarget = null;
        /// <summary>
        /// Unlike the lists above, these are created with the object and are not reset at the start
        /// of a run.
        /// </summary>
        List<string> filesNotSyncedOnTarget = new List<string>();
        List<string> filesLockedOnTarget = new List<string>();
        List<string> filesNotCopiedInBlockCopy = new List<string>();
        List<string> filesAttributesNotSetOnTarget = new List<string>();
        List<string> sourceDirsDeleted = new List<string>();
        List<string> sourceFilesDeleted = new List<string>();
        #endregion "Private lists"

        #region CountersAll

        //Log File

        private string logdirectoriesSyncedButNotTmestampOnTarget = "";
        /// <summary>
        /// Log file paths stay empty unless logInSplitFiles is set in the constructor.
        /// </summary>
        private string LogfilesSyncedOnTarget = "";
        private string LogdirectoriesSyncedOnTarget = "";
        private string LogfilesLockedOnTarget = "";
        private string LogfilesAttributesOrSecurityNotSetOnTarget = "";
        private string LogfilesNotSyncedOnTarget = "";
        private string LogfilesNotDeletedOnSource = "";
        private string LogdirsSecurityNotAppliedOnTarget = "";
        private string LogfilesSecurityNotAppliedOnTarget = "";
        private string logDirectoriesNotSyncedOntarget = "";
        /// <summary>
        /// Running totals that LogSkippedItemsOntheSource copies into fileCopyArg at the end of the
        /// run.
        /// </summary>
        private int TotalFilesSyncedOnTarget = 0;
        private int TotalDirectoriesSyncedOnTarget = 0;
        private int totalFilesLockedOnTarget = 0;
        private int totalFilesAttributesOrSecurityNotSetOnTarget = 0;
        private int totalFilesSecurityNotAppliedOnTarget = 0;
        private int totalFilesNotSyncedOnTarget = 0;
        
        private int totalFilesNotDeletedOnSource = 0;
        private int totalDirsSecurityNotAppliedOnTarget = 0;
        private int totalDirsSyncedButTimestampNotAppliedOnTarget = 0;
        private int totalDirectoriesNotSyncedOnTarget = 0;
        private int totalFilesCopiedOnTarget = 0;

        #endregion CountersAll

        #region "Methods"

        #region Public Constructor

        /// <summary>
        /// Stores the job settings without touching the file system; copyKeyOptions and copyFlags
        /// must not be null, because Replace is called on them.
        /// </summary>
        public FileOperation(Logger log,int taskID,string sourceDir, string destainationDir, string fileInc,

                                    string fileExc, string dirInc, string dirExc, string copyKeyOptions, string copyFlags, int numberofThreadAllowed,
                                    string userIdofSource, string passwordofSource, string userIdofDestination, string passwordofDestination,
                                    string domainofSource, string domainofDestination, VelveVio.DAL.Enums.TaskExecutionWay taskExecWay,
                                    string ipAddress, int port,int minBlockSize,bool useCompression,bool useEncryption,
                                    bool logInSplitFiles,string taskName,string logFileDirectory)
        {

            this.taskName = taskName;

            this.logInSplitFiles = logInSplitFiles;

            this.logFileDirectory = logFileDirectory;

            logInfo = log;

            invoketaskID = taskID;
            thesourceDir = sourceDir;
            thedestainationDir = destainationDir;
            thefileInc = fileInc;

            thefileExc = fileExc;

            thedirInc = dirInc;
            thedirExc = dirExc;
            // Removes spaces so the options compare exactly and the flags split cleanly, for
            // example "/ROOT /SEC" becomes "/ROOT/SEC", which later splits into ROOT and SEC.
            thecopyKeyOptions = copyKeyOptions.Replace(" ", "");
            thecopyFlags = copyFlags.Replace(" ", "");
            thenumberofThreadAllowed = numberofThreadAllowed;

            theuserIdofSource = userIdofSource;
            thepasswordofSource = passwordofSource;
            theuserIdofDestination = userIdofDestination;
            thepasswordofDestination = passwordofDestination;
            thedomainofDestination = domainofDestination;
            thedomainofSource = domainofSource;
            taskExecTypeCopyWay = taskExecWay;
            targetIPAddress = ipAddress;
            remotePortNo = port;
            // Converts kilobytes to bytes.
            this.minBlockSize = minBlockSize * KILOBYTE;
            this.useCompression = useCompression;
            this.useEncryption = useEncryption;

            para = new ParallelOptions();
            cts = new CancellationTokenSource();
            para.CancellationToken = cts.Token;
            // A value of -1 leaves the degree of parallelism unbounded.
            para.MaxDegreeOfParallelism = -1;

            // Each category gets its own file named "<taskID>-<category>.txt", for example task 7
            // writes "7-Files Synced on Target.txt" inside logFileDirectory.
            if (this.logInSplitFiles)
            {

                LogfilesSyncedOnTarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Files Synced on Target.txt");
                LogdirectoriesSyncedOnTarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Folders Synced on Target.txt");
                LogfilesLockedOnTarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Files Locked on Target.txt");
                LogfilesAttributesOrSecurityNotSetOnTarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Files attributes not set on Target.txt");
                LogfilesNotSyncedOnTarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Files not Synced on Target.txt");
                LogfilesNotDeletedOnSource = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Files not Deleted on Source.txt");
                LogdirsSecurityNotAppliedOnTarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Folders Security not Copied on Target.txt");

                LogfilesSecurityNotAppliedOnTarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Files Security not Copied on Target.txt");
                logDirectoriesNotSyncedOntarget = System.IO.Path.Combine(logFileDirectory, taskID.ToString() + "-" + "Folders not Synced on Target.txt");
                
            }

        }

        #endregion Public Constructor

        #region"ProcessIdsOperation"

        /// <summary>
        /// Returns the live list, so callers see and can change the same instance the class uses.
        /// </summary>
        public List<int> ProcessIds
        { get { return TaskProcessIds; } }

            #endregion"ProcessIdsOperation" 
        #region "CopyFile"

        /// <summary>
        /// Null until CopyAllfilesofDirectory runs, and replaced by a new instance on each run.
        /// </summary>
        public FileCopyArg FileCopyArgument{
        
        
            get
            {
               return  fileCopyArg;
            }
        
        }

        /// <summary>
        /// Runs the job: lists the source, applies the folder and file filters, creates the folders
        /// and copies (or moves) the files on the destination, then mirrors, logs the summary and
        /// updates the run history.
        /// </summary>
        /// <returns>false when the copy stopped on an error or some files were not copied</returns>
        public bool CopyAllfilesofDirectory()
        {
            bool result = false;
            // A fresh progress record per run, marked Running with the current start time.
            fileCopyArg = new FileCopyArg(taskExecTypeCopyWay) { taskID = invoketaskID, startTime = DateTime.Now, status = "Running" };
            // Recreates the result lists so a repeated run does not carry over entries from the
            // previous one.
            completeTargetNodes = new List<string>(); skippedTargetNodes = new List<string>(); completeSourceNodes = new List<string>(); skippedSourceNodes = new List<string>();
            filesSecurityNotApply = new List<string>(); dirSecurityNotApply = new List<string>(); filesNotDeletedOnSource = new List<string>();
            directoriesNotSyncedOnTarget = new List<string>(); filesSyncedOnTarget = new List<string>(); directoriesSyncedOnTarget = new List<string>();
            // Turns a comma list into trimmed, non-empty entries, so null gives an empty array and
            // "a, ,b" gives ["a","b"].
            Func<string, string[]> split = value => (value ?? "").Split(',').Select(v => v.Trim()).Where(IsNotEmpty).ToArray();
            // Flags are matched later as whole elements, so "/ROOT/SEC" gives ROOT and SEC, and a
            // flag only matches when spelled exactly.
            string[] flags = thecopyFlags.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string[] dirInc = split(thedirInc), dirExc = split(thedirExc), fileInc = split(thefileInc), fileExc = split(thefileExc);
            try
            {
                logInfo.WriteAlways("Job " + taskName + " started: " + thecopyKeyOptions + " " + thecopyFlags + " from " + thesourceDir + " to " + thedestainationDir, false);
                // Validation runs only when a source or destination user is given; the null user
                // and domain values are passed as empty strings.
                if (!String.IsNullOrEmpty(theuserIdofSource) || !String.IsNullOrEmpty(theuserIdofDestination))
                    validate(thesourceDir, thedestainationDir, theuserIdofSource ?? "", thepasswordofSource, theuserIdofDestination ?? "", thepasswordofDestination, thedomainofSource ?? "", thedomainofDestination ?? "");
                string[] directories = { thesourceDir, thedestainationDir };
                // Both paths go through ParseDirectories together and are then read back, because
                // it may replace either entry with its on-disk casing.
                ParseDirectories(ref directories);
                thesourceDir = directories[0];
                thedestainationDir = directories[1];
                // Must run after path parsing and before listing, since ROOT changes the
                // destination every later step writes to.
                HandleDirectoryOperations(flags);
                // The assignment inside the condition also records the flag for later steps.
                if (useBlockLevelCopy = flags.Contains("USEBLOCKLEVELCOPY"))
                {
                    // The channel is registered process-wide and kept in clientChannel so the
                    // finally block can unregister it.
                    System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(clientChannel = new TcpChannel(new System.Collections.Hashtable { { "name", "" } }, null, null), false);
                    remoteBlockCopyObject = (IBlockLevelCopyObject)Activator.GetObject(typeof(IBlockLevelCopyObject), "tcp://" + targetIPAddress + ":" + remotePortNo + "/BlockLevelCopyObject");
                }
                if (flags.Contains("FL")) openFileAgentName = InitializeShadowInterface();
                // Invalid folder paths are dropped from both lists before any filter uses them.
                RemoveInvalidPaths(ref dirInc);
                RemoveInvalidPaths(ref dirExc);

                fileCopyArg.CurrentActivity = "Getting all directories of source folder";
                // Filtering order matters: list every source folder, apply the folder includes and
                // excludes, then the file includes and excludes, and only then build the per-file
                // status.
                getDirecototriesInfo(false);
                IncludeDirectories(dirInc, dirInc, true);
                ExcludeDirectories(dirInc, dirExc);
                if (dirInc.Length > 0) keepFilesOfListedFolders(fileExc);
                includeFilesFromList(dirInc, fileInc);
                excludeFilesFromList(fileExc);
                populateFileProcessStatus(fileExc, true);
                // Iterates over a copy, so the loop is not broken if getFileSize changes
                // sourceFiles.
                foreach (VelveVioLongPath.FileInfo file in sourceFiles.ToList()) getFileSize(file.FullName);

                // The System.Timers.Timer raises ProgressTimer_Elapsed every 1000 ms on a
                // thread-pool thread while folders and files are processed.
                aTimer = new System.Timers.Timer(1000);
                aTimer.Elapsed += ProgressTimer_Elapsed;
                aTimer.Start();
                fileCopyArg.CurrentActivity = "Creating directories on destination";
                CreateDirPath();
                // With /DIR only the folder tree is created and no files are copied.
                if (thecopyKeyOptions != "/DIR")
                {
                    fileCopyArg.CurrentActivity = "Copying files to destination";
                    CopyFiles(flags, thecopyKeyOptions);
                }
                // Runs for every key option, after the files are in place, and passes the SEC flag
                // for both of the security arguments.
                CopySecurityAndDirTimeStamp(thesourceDir, thedestainationDir, flags.Contains("DATE"), flags.Contains("SEC"), flags.Contains("SEC"), flags.Contains("ATTRIBUTE"));
                // Mirroring runs only after the copy, so items on the target that the source no
                // longer holds are removed last.
                if (thecopyKeyOptions == "/MIRROR")
                {
                    fileCopyArg.CurrentActivity = "Removing from destination what the source no longer holds";
                    SyncDirPath();
                    SyncAll(thesourceDir, thedestainationDir);
                }
                if (thecopyKeyOptions == "/MOVE")
                {
                    // Each successfully copied source file is deleted. The read-only flag is
                    // cleared first, because deleting a read-only file fails.
                    foreach (string moved in completeSourceNodes)
                    {
                        try
                        {
                            new VelveVioLongPath.FileInfo(moved).IsReadOnly = false;
                            VelveVioLongPath.File.Delete(moved);
                        }
                        catch (Exception ex)
                        {
                            // A failed delete is logged and recorded, and the loop goes on with
                            // the next file.
                            logInfo.WriteError(ex, "Error in deleting file from source after move - " + moved);
                            WriteTolist("_filesNotDeleteOnSourceAfterMove", ref filesNotDeletedOnSource, moved);
                        }
                    }
                    // Removes the source folders left empty by the move.
                    DeleteEmptyDirs(thesourceDir);
                }
                // The timer is stopped before the final ReportProgress, so a late timer tick does
                // not report over the end state.
                aTimer.Stop();
                ReportProgress();
                LogSkippedItemsOntheSource();
                GenerateCopySummary(true);
                UpdateTaskRunHistory();
                fileCopyArg.progress = 100;
                // Success means no target item was skipped; other failures are only logged and
                // counted.
                result = skippedTargetNodes.Count == 0;
            }
            catch (Exception ex)
            {
                // Any exception ends the run with result still false; the summary and run history
                // are not written on this path.
                logInfo.WriteError(ex, "Error in copying " + thesourceDir + " to " + thedestainationDir);
            }
            finally
            {
                // Runs on every path, so the timer stops and the remoting channel is released even
                // after an error.
                if (aTimer != null) aTimer.Stop();
                if (clientChannel != null) System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(clientChannel);
            }
            return result;
        }

        #endregion "CopyFile"

        #region "CommonMethods"

        /// <summary>
        /// For each path containing a backslash, drops one trailing backslash unless the path is a
        /// drive root such as "C:\". When the folder exists, it replaces the entry with the casing
        /// stored on disk. Paths without a backslash, such as empty ones, are left unchanged, and a
        /// failed lookup keeps the original entry.
        /// </summary>
        private void ParseDirectories(ref string[] directories)
        {
            int i=0;
            while(i<directories.Length){

                string dir = directories[i];
                string consistentDirString="";
                if (dir.Contains("\\"))
                {


                    if (dir.Substring(dir.Length - 1, 1) == "\\" && !dir.EndsWith(":\\")) dir = dir.Substring(0, dir.Length - 1);


                    if (System.IO.Directory.Exists(dir))
                    {
                        consistentDirString = GetCaseSensitiveName(new System.IO.DirectoryInfo(dir));
                        if(!String.IsNullOrEmpty(consistentDirString))directories[i] = consistentDirString;
                    }


                    
                }
                i++;

            }
          
        }

        /// <summary>
        /// Returns Same file name with consistent Case
        /// </summary>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private string GetCaseSensitiveName(System.IO.DirectoryInfo directoryInfo)
        {

            // Rebuilds the path from the root down; each level asks its parent for the entry
            // matching the name and takes the first match, whose Name carries the stored casing.
            var parent = directoryInfo.Parent;

            if (null == parent) return directoryInfo.Name;

            return System.IO.Path.Combine(GetCaseSensitiveName(parent), parent.GetDirectories(directoryInfo.Name)[0].Name);

        }

        /// <summary>
        /// Returns Same file name with consistent Case
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetCaseSensitiveFileName(string path)
        {

            // Same approach for a file: the folder part gets its stored casing, and the file name
            // comes from listing that folder with the name as the search pattern.
            System.IO.FileInfo file = new System.IO.FileInfo(path);

            var parent = file.DirectoryName;

            return System.IO.Path.Combine(GetCaseSensitiveName(new System.IO.DirectoryInfo(parent)), new System.IO.DirectoryInfo(parent).GetFiles(file.Name)[0].Name);


        }

        /// <summary>
        /// Log Skipped Directories/Files on Source
        /// </summary>
        private void LogSkippedItemsOntheSource()
        {
            // Copies each counter into fileCopyArg only when its list was created, under the same
            // lock used for the other fileCopyArg updates.
            lock (fileCopyArgLock)
            {

                if (dirSecurityNotApply != null) fileCopyArg.totalDirsSecurityNotCopiedtoTarget = totalDirsSecurityNotAppliedOnTarget;

                if (filesSecurityNotApply != null) fileCopyArg.totalfilesSecurityNotCopiedtoTarget = totalFilesSecurityNotAppliedOnTarget;

                if (directoriesSyncedOnTarget != null) fileCopyArg.totalSourceDirSynced = TotalDirectoriesSyncedOnTarget;

                if (directoriesNotSyncedOnTarget != null) fileCopyArg.totalDirssnotSyncDuetoError = totalDirectoriesNotSyncedOnTarget;

                if (filesSyncedOnTarget != null) fileCopyArg.totalSourceFilesSynced = TotalFilesSyncedOnTarget;

                if (filesNotDeletedOnSource != null) fileCopyArg.totalFilesNotDeletedFromSourceAfterMove = totalFilesNotDeletedOnSource;
            }
        }



        /// <summary>
        /// Depth-first: children are handled before their parent is checked, so a folder that only
        /// held empty folders is removed in the same pass. The starting folder itself is never
        /// deleted, and delete errors are logged without stopping the walk.
        /// </summary>
        private void DeleteEmptyDirs(string dir)
        {
            foreach (var d in VelveVioLongPath.Directory.GetDirectories(dir))
            {
                DeleteEmptyDirs(d);
                if (VelveVioLongPath.Directory.GetFiles(d).Length == 0 &&
                    VelveVioLongPath.Directory.GetDirectories(d).Length == 0)
                {
                    try
                    {


                        VelveVioLongPath.Directory.Delete(d, false);
                    }
                    catch (Exception ex)
                    {
                        logInfo.WriteError(ex, "Error in delete directory - " + d);
                    }
                }
            }
        }


        /// <summary>
        /// With the ROOT flag, the source folder name is appended to the destination, for example
        /// source D:\Data and destination E:\Backup give E:\Backup\Data, created when missing.
        /// </summary>
        private void HandleDirectoryOperations(string[] result)
        {
            if (result.Contains("ROOT"))
            {
                thedestainationDir = VelveVioLongPath.Path.Combine(thedestainationDir, new VelveVioLongPath.DirectoryInfo(thesourceDir).Name);
                if (!VelveVioLongPath.Directory.Exists(thedestainationDir))
                {
                    VelveVioLongPath.Directory.CreateDirectory(thedestainationDir);
                }
            }
        }

        private static VelveVioLongPath.DirectoryInfo ConvertDirectory(VelveVioLongPath.DirectoryInfo directory)
        {
            return directory;
        }

        /// <summary>
        /// Predicate helpers; IsNotEmpty filters the entries of the split lambda in
        /// CopyAllfilesofDirectory.
        /// </summary>
        private static bool IsNotNull<T>(T item) where T : class
        {
            return item != null;
        }

        private static bool IsNotEmpty(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Returns the destination folder of a source folder, creating it when missing
        /// </summary>
        private VelveVioLongPath.DirectoryInfo CreateDirectoryOnTarget(string fullName, string source, string destination)
        {
            // The target path is computed outside the lock; only creation is serialized through
            // listLock.
            VelveVioLongPath.DirectoryInfo target = FindValidTempInntermediateRoot(fullName, source, destination);
            lock (listLock) CreateDirectoryIgnoreErrors(target, false);
            return target;
        }

        /// <summary>
        /// Finds the progress entry of one file
        /// </summary>
        private sealed class FileProgressMatch
        {
            /// <summary>
            /// Matches by exact full-path string comparison, which is ordinal and case-sensitive,
            /// so the same file spelled with other casing does not match.
            /// </summary>
            public VelveVioLongPath.FileInfo source;

            public bool IsSameFile(FileProgress progress)
            {
                return progress.fullPath == source.FullName;
            }
        }

        #endregion "CommonMethods"

        #endregion "Methods"

    }
}
