/*
 * Holds the settings of one task as an entity that tracks changes: most property setters set
 * IsModified only when the new value differs from the stored one. Four comma-separated pattern
 * strings (file and folder, include and exclude) are mirrored into the FilesLookup list through
 * AddFilesLookup each time one of them changes. A few runtime-only members (NextRunSchedule,
 * Progress, TaskThread, FileOperation, TaskConcurrency) are stored without marking the entity
 * modified. Several read-only Image properties pick an icon from JobStatus or IsMailActive. Clone
 * makes a copy with its own lookup list and recurrence, and without the original's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading;


namespace VelveVio.DAL
{
    /// <summary>
    /// Inherits IsModified from EntityBase; implements ICloneable through the Clone method at the
    /// end of the class.
    /// </summary>
    public class Task : EntityBase, ICloneable
    {
        #region Constructor

        /// <summary>
        /// Starts TaskID and RunAsUserID at -1, overriding the field initialisers (0 and -1). The
        /// lookup list and recurrence begin as null, and AddFilesLookup creates the list on first
        /// use.
        /// </summary>
        public Task()
        {
            // Assigning TaskID here, or anywhere else, does not set IsModified, because the TaskID
            // setter has no change check.
            this.TaskID = -1;
            this.RunAsUserID = -1;
            this.TaskRecurrence = null;
            this.FilesLookup = null;
            this.TaskThread = null;
        }

        #endregion //Constructor

        #region Properties

        /// <summary>
        /// The field initialisers give a new task its defaults before the constructor runs. String
        /// fields start empty rather than null, so AddFilesLookup can read their Length.
        /// </summary>
        private int _TaskID = 0;
        private string _Name = string.Empty;
        private string _Source = string.Empty;
        private string _Description = string.Empty;
        private int _SourceRunAsUserID = -1;
        private string _Destination = string.Empty;
        private int _DestinationRunAsUserID = -1;
        /// <summary>
        /// Each DateTime.Now initialiser is evaluated separately as the object is built, so
        /// StartDateTime, CreatedOn and ModifiedOn can differ by a few ticks.
        /// </summary>
        private DateTime _StartDateTime = DateTime.Now;
        private bool _Status = false;
        private bool _RunNow = false;
        private int _JobStatus = 0;
        private bool _RunManual = false;
        private bool _RecurrenceScheduled = false;
        private int _RunAsUserID = -1;
        private string _OptionKey = string.Empty;
        private string _OptionFlagValue = string.Empty;
        private string _OptionMiscValue = string.Empty;
        private int _LogSize = 0;
        private string _LogPath = string.Empty;
        private string _IpAddress = "localhost";
        private int _Port = 8000;
        private int _MinBlockSizeKB = 10000;
        private int _UseEncryption = 0;
        private int _UseCompression = 0;
        private string _FileExc = string.Empty; //lookup
        private string _FileInc = string.Empty; //lookup
        private string _FolderInc = string.Empty; //lookup
        private string _FolderExc = string.Empty; //lookup
        private bool _IsMailActive = false;
        private string _MailTO = string.Empty;
        private string _MailCC = string.Empty;
        private string _MailBCC = string.Empty;
        private string _CreatedBy = string.Empty;
        private DateTime _CreatedOn = DateTime.Now;
        private string _ModifiedBy = string.Empty;
        private DateTime _ModifiedOn = DateTime.Now;
        /// <summary>
        /// Until they are assigned, LastRun stays DateTime.MinValue and NextRunSchedule stays
        /// DateTime.MaxValue.
        /// </summary>
        private DateTime _LastRun = DateTime.MinValue;
        private DateTime _NextRunSchedule = DateTime.MaxValue;
        private string _Progress = "";
        /// <summary>
        /// The thread, the operation object and the concurrency value are runtime state only, and
        /// none of their setters touch IsModified.
        /// </summary>
        private Thread _TaskThread = null;
        private object _FileOperation = null;
        private int _TaskConcurrency = 4;
        private TaskRecurrence taskRecurrence;

        /// <summary>
        /// Holds the entries built by AddFilesLookup from the four pattern strings. It can also be
        /// replaced as a whole through the FilesLookup property.
        /// </summary>
        private List<FileLookup> filesLookup;


        public int TaskID
        {
            get { return _TaskID; }
            set { _TaskID = value; }
        }
        /// <summary>
        /// Same pattern as the following setters: IsModified is set only on a real change, so
        /// assigning the current value leaves the entity unmodified.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    IsModified = true;
                    _Name = value;
                }
            }
        }
        public string Source
        {
            get { return _Source; }
            set
            {
                if (_Source != value)
                {
                    IsModified = true;
                    _Source = value;
                }
            }
        }
        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    IsModified = true;
                    _Description = value;
                }
            }
        }
        public int SourceRunAsUserID
        {
            get { return _SourceRunAsUserID; }
            set 
            {
                if (_SourceRunAsUserID != value)
                {
                    IsModified = true;
                    _SourceRunAsUserID = value;
                }
            }
        }
        public string Destination
        {
            get { return _Destination; }
            set
            {
                if (_Destination != value)
                {
                    IsModified = true;
                    _Destination = value;
                }
            }
        }
        public int DestinationRunAsUserID
        {
            get { return _DestinationRunAsUserID; }
            set
            {
                if (_DestinationRunAsUserID != value)
                {
                    IsModified = true;
                    _DestinationRunAsUserID = value;
                }
            }
        }
        public DateTime StartDateTime
        {
            get { return _StartDateTime; }
            set
            {
                if (_StartDateTime != value)
                {
                    IsModified = true;
                    _StartDateTime = value;
                }
            }
        }
        public bool Status
        {
            get { return _Status; }
            set
            {
                if (_Status != value)
                {
                    IsModified = true;
                    _Status = value;
                }
            }
        }
        public bool RunNow
        {
            get { return _RunNow; }
            set
            {
                if (_RunNow != value)
                {
                    IsModified = true;
                    _RunNow = value;
                }
            }
        }
        public int JobStatus
        {
            get { return _JobStatus; }
            set
            {
                if (_JobStatus != value)
                {
                    IsModified = true;
                    _JobStatus = value;
                }
            }
        }
        public bool RunManual
        {
            get { return _RunManual; }
            set
            {
                if (_RunManual != value)
                {
                    IsModified = true;
                    _RunManual = value;
                }
            }
        }

        public bool RecurrenceScheduled
        {
            get { return _RecurrenceScheduled; }
            set
            {
                if (_RecurrenceScheduled != value)
                {
                    IsModified = true;
                    _RecurrenceScheduled = value;
                }
            }
        }
        public int RunAsUserID
        {
            get { return _RunAsUserID; }
            set
            {
                if (_RunAsUserID != value)
                {
                    IsModified = true;
                    _RunAsUserID = value;
                }
            }
        }
        public string OptionKey
        {
            get { return _OptionKey; }
            set
            {
                if (_OptionKey != value)
                {
                    IsModified = true;
                    _OptionKey = value;
                }
            }
        }
        public string OptionFlagValue
        {
            get { return _OptionFlagValue; }
            set
            {
                if (_OptionFlagValue != value)
                {
                    IsModified = true;
                    _OptionFlagValue = value;
                }
            }
        }
        public string OptionMiscValue
        {
            get { return _OptionMiscValue; }
            set
            {
                if (_OptionMiscValue != value)
                {
                    IsModified = true;
                    _OptionMiscValue = value;
                }
            }
        }
        public int LogSize
        {
            get { return _LogSize; }
            set
            {
                if (_LogSize != value)
                {
                    IsModified = true;
                    _LogSize = value;
                }
            }
        }
        public string LogPath
        {
            get { return _LogPath; }
            set
            {
                if (_LogPath != value)
                {
                    IsModified = true;
                    _LogPath = value;
                }
            }
        }
        public string IpAddress
        {
            get { return _IpAddress; }
            set
            {
                if (_IpAddress != value)
                {
                    IsModified = true;
                    _IpAddress = value;
                }
            }
        }
        public int Port
        {
            get { return _Port; }
            set
            {
                if (_Port != value)
                {
                    IsModified = true;
                    _Port = value;
                }
            }
        }
        public int MinBlockSizeKB
        {
            get { return _MinBlockSizeKB; }
            set
            {
                if (_MinBlockSizeKB != value)
                {
                    IsModified = true;
                    _MinBlockSizeKB = value;
                }
            }
        }
        public int UseEncryption
        {
            get { return _UseEncryption; }
            set
            {
                if (_UseEncryption != value)
                {
                    IsModified = true;
                    _UseEncryption = value;
                }
            }
        }
        public int UseCompression
        {
            get { return _UseCompression; }
            set
            {
                if (_UseCompression != value)
                {
                    IsModified = true;
                    _UseCompression = value;
                }
            }
        }
        /// <summary>
        /// IsModified is set and the field is assigned before AddFilesLookup runs, so the lookup is
        /// built from the new value. Entries made from an earlier value stay in the list.
        /// </summary>
        public string FileExc
        {
            get { return _FileExc; }
            set
            {
                if (_FileExc != value)
                {
                    IsModified = true;
                    _FileExc = value;

                    // Each call adds the comma-separated parts of the new value as
                    // "File"/"Exclude" entries.
                    AddFilesLookup(_FileExc, "File", "Exclude");
                }
            }
        }
        public string FileInc
        {
            get { return _FileInc; }
            set
            {
                if (_FileInc != value)
                {
                    IsModified = true;
                    _FileInc = value;

                    AddFilesLookup(_FileInc, "File", "Include");
                }
            }
        }

        /// <summary>
        /// Adds one FileLookup for each non-empty comma-separated part of value that is not already
        /// in the list with the same description, type and include/exclude tag. Strings are
        /// compared with Equals, so the match is ordinal and case-sensitive, and spaces around
        /// parts are kept. This method only adds entries and never removes them. The value must not
        /// be null, because its Length is read first.
        /// </summary>
        internal void AddFilesLookup(string value, string type, string include_exclude)
        {
            // An empty string adds nothing and leaves a null list as null.
            if (value.Length == 0) return;

            // New IDs continue from the number of entries that already share this type, whatever
            // their include/exclude tag. For example, with two "File" entries present, the next
            // new "File" entry gets ID 3.
            int maxID = 0;
            if (this.FilesLookup != null && this.FilesLookup.Count > 0)
                maxID = this.FilesLookup.Where(i => i.Type.Equals(type)).ToList<FileLookup>().Count;

            FileLookup fl = null;
            // Example: with two "File" entries already present, "a,,b" gives "a" ID 3, skips the
            // empty part, and gives "b" ID 4. If "a" already exists with the same type and tag, it
            // is skipped, maxID is not advanced, and "b" gets ID 3.
            foreach (string val in value.Split(','))
            {
                if (val.Length > 0)
                {
                    // The list is created lazily, only once a non-empty part is found.
                    if (this.FilesLookup == null)
                        this.FilesLookup = new List<FileLookup>();

                    // A duplicate is detected against the whole list, including entries added
                    // earlier in this same loop, so "a,a" adds a single entry.
                    fl = this.FilesLookup.Where(i => i.Description.Equals(val) && i.Type.Equals(type) && i.Include_Exclude.Equals(include_exclude)).FirstOrDefault();
                    if (fl == null)
                    {
                        FileLookup flTemp = new FileLookup()
                        {
                            ID = ++maxID,
                            Description = val,
                            Type = type,
                            Include_Exclude = include_exclude
                        };
                        this.FilesLookup.Add(flTemp);
                    }
                }
            }
        }

        /// <summary>
        /// Feeds the folder include patterns into the lookup list as "Folder"/"Include". IDs here
        /// are counted only among "Folder" entries.
        /// </summary>
        public string FolderInc
        {
            get { return _FolderInc; }
            set
            {
                if (_FolderInc != value)
                {
                    IsModified = true;
                    _FolderInc = value;

                    AddFilesLookup(_FolderInc, "Folder", "Include");
                }
            }
        }
        /// <summary>
        /// Feeds the folder exclude patterns into the lookup list as "Folder"/"Exclude". The
        /// "Folder" ID count is shared with FolderInc.
        /// </summary>
        public string FolderExc
        {
            get { return _FolderExc; }
            set
            {
                if (_FolderExc != value)
                {
                    IsModified = true;
                    _FolderExc = value;

                    AddFilesLookup(_FolderExc, "Folder", "Exclude");
                }
            }
        }

        public bool IsMailActive
        {
            get { return _IsMailActive; }
            set
            {
                if (_IsMailActive != value)
                {
                    IsModified = true;
                    _IsMailActive = value;
                }
            }
        }
        public string MailTO
        {
            get { return _MailTO; }
            set
            {
                if (_MailTO != value)
                {
                    IsModified = true;
                    _MailTO = value;
                }
            }
        }
        public string MailCC
        {
            get { return _MailCC; }
            set
            {
                if (_MailCC != value)
                {
                    IsModified = true;
                    _MailCC = value;
                }
            }
        }
        public string MailBCC
        {
            get { return _MailBCC; }
            set
            {
                if (_MailBCC != value)
                {
                    IsModified = true;
                    _MailBCC = value;
                }
            }
        }
        public string CreatedBy
        {
            get { return _CreatedBy; }
            set
            {
                if (_CreatedBy != value)
                {
                    IsModified = true;
                    _CreatedBy = value;
                }
            }
        }
        public DateTime CreatedOn
        {
            get { return _CreatedOn; }
            set
            {
                if (_CreatedOn != value)
                {
                    IsModified = true;
                    _CreatedOn = value;
                }
            }
        }
        public string ModifiedBy
        {
            get { return _ModifiedBy; }
            set
            {
                if (_ModifiedBy != value)
                {
                    IsModified = true;
                    _ModifiedBy = value;
                }
            }
        }
        public DateTime ModifiedOn
        {
            get { return _ModifiedOn; }
            set
            {
                if (_ModifiedOn != value)
                {
                    IsModified = true;
                    _ModifiedOn = value;
                }
            }
        }
        public DateTime LastRun
        {
            get { return _LastRun; }
            set
            {
                if (_LastRun != value)
                {
                    IsModified = true;
                    _LastRun = value;
                }
            }
        }

        /// <summary>
        /// Scheduling value that is stored without setting IsModified. The inequality check only
        /// skips a redundant assignment.
        /// </summary>
        public DateTime NextRunSchedule
        {
            get { return _NextRunSchedule; }
            set 
            {
                if (_NextRunSchedule != value)
                    _NextRunSchedule = value;
            }
        }

        /// <summary>
        /// Progress text is stored without setting IsModified.
        /// </summary>
        public string Progress
        {
            get { return _Progress; }
            set { if (_Progress != value) _Progress = value; }
        }

        /// <summary>
        /// Reference comparison; a null assignment clears the thread without marking the entity
        /// modified.
        /// </summary>
        public Thread TaskThread
        {
            get { return _TaskThread; }
            set { if (_TaskThread != value) _TaskThread = value; }
        }

        /// <summary>
        /// Held as a plain object reference. MemberwiseClone in Clone copies this reference, so a
        /// clone shares the same object.
        /// </summary>
        public object FileOperation
        {
            get { return _FileOperation; }
            set { if (_FileOperation != value) _FileOperation = value; }
        }

        /// <summary>
        /// Defaults to 4. Changes are not tracked by IsModified.
        /// </summary>
        public int TaskConcurrency
        {
            get { return _TaskConcurrency; }
            set { if (_TaskConcurrency != value) _TaskConcurrency = value; }
        }

        /// <summary>
        /// Computed on every read: JobStatus 0 gives the manual image, and any other value gives
        /// the disabled image.
        /// </summary>
        public Image StatusImage
        {
            get { return (this.JobStatus == 0) ? App.ImageResources.manual : App.ImageResources.disabled; }
        }

        /// <summary>
        /// JobStatus 0 gives the red image, and any other value gives the green image. This is the
        /// same test that StatusImage uses.
        /// </summary>
        public Image EnableDisableImage
        {
            get { return (this.JobStatus == 0) ? App.ImageResources.red : App.ImageResources.green; }
        }
        /// <summary>
        /// Follows IsMailActive: the "yes" icon when it is true, the "no" icon otherwise.
        /// </summary>
        public Image EmailImage
        {
            get { return (this.IsMailActive) ? App.ImageResources.emailYes : App.ImageResources.emailNo; }
        }

        /// <summary>
        /// Always returns the same resource image, whatever the task's state.
        /// </summary>
        public Image EditImage
        {
            get { return App.ImageResources.edit; }
        }

        /// <summary>
        /// Always returns the same resource image, whatever the task's state.
        /// </summary>
        public Image DelImage
        {
            get { return App.ImageResources.delete; }
        }

        #endregion //Properties

        #region Table Relations
        #region Many TaskRecurrence

        /// <summary>
        /// Plain getter and setter: replacing the recurrence does not set IsModified.
        /// </summary>
        public TaskRecurrence TaskRecurrence
        {
            get { return taskRecurrence; }
            set { taskRecurrence = value; }
        }

        #endregion //Many TaskRecurrence

        #region Many FileLookup

        /// <summary>
        /// Replacing the list through this setter does not set IsModified. A later pattern-string
        /// change appends to whatever list is set here, and numbers its IDs from that list's
        /// per-type counts.
        /// </summary>
        public List<FileLookup> FilesLookup
        {
            get { return filesLookup; }
            set { filesLookup = value; }
        }

        #endregion //Many FileLookup

        #endregion //Table Relations

        #region ICloneable Members


        /// <summary>
        /// MemberwiseClone copies every field, including the lookup list reference. The list is
        /// then swapped for a new one so the clone never adds to the original's list. As a result
        /// the clone's list holds only entries rebuilt from the four pattern strings, and any other
        /// entries in the original's list are not carried over.
        /// </summary>
        public object Clone()
        {
            Task cTask = (Task)MemberwiseClone();
            // The clone needs a fresh list here, before the AddFilesLookup calls below. Otherwise
            // the calls would add to the list shared with the original, and every part would match
            // an existing entry and be skipped.
            cTask.FilesLookup = new List<FileLookup>();

            cTask._FileExc = this._FileExc;
            cTask._FileInc = this._FileInc;
            cTask._FolderExc = this._FolderExc;
            cTask._FolderInc = this._FolderInc;
            // The rebuild order sets the IDs. Exclude entries of each type are numbered first, and
            // include entries continue after them. For example, FileExc "x" and FileInc "y,z" give
            // x=1, y=2, z=3.
            cTask.AddFilesLookup(cTask._FileExc, "File", "Exclude");
            cTask.AddFilesLookup(cTask._FileInc, "File", "Include");
            cTask.AddFilesLookup(cTask._FolderExc, "Folder", "Exclude");
            cTask.AddFilesLookup(cTask._FolderInc, "Folder", "Include");
            // The clone does not carry the original's thread reference, so the copy starts with no
            // running work attached.
            cTask._TaskThread = null;

            // The recurrence is copied through its own Clone when present. A null recurrence stays
            // null, because MemberwiseClone already copied the null reference.
            if (this.TaskRecurrence != null)
                cTask.TaskRecurrence = (TaskRecurrence)this.TaskRecurrence.Clone();

            return cTask;
        }

        #endregion
    }
}
