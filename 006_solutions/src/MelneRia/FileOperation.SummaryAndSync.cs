/*
 * Produces the end-of-run report for a copy or move job, stores the job's status and counts in the
 * database, and mirrors the target tree against the source by deleting extra files.
 * GenerateCopySummary reads the path collections filled during the run, plus counters held in
 * fileCopyArg and on this class, then logs the text and returns it. The two UpdateTaskRunHistory
 * overloads build UPDATE statements as plain text for the TaskRunHistory row keyed by
 * TaskRunHistoryID. SyncAll walks the destination recursively and records deletions and failures
 * in the same collections the summary reads. The summary reflects only what was recorded before it
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

using System.Management;
using Microsoft.VisualBasic.Devices;

using VelveVio.BlockCopyEngine;

using VelveVio.Common;
using VelveVio.DAL;



namespace MelneRia
{
    public partial class FileOperation
    {
        #region Generate Log Summary
        /// <summary>
        /// With printList false only the counter block is written. With printList true, a titled
        /// path list comes first for each collection that is non-null and has entries. The finished
        /// text is written to the log and also returned to the caller.
        /// </summary>
        public string GenerateCopySummary(bool printList)
        {
            var sb = new StringBuilder();

            //PrintList is set to True.. 
            if (printList == true)
            {
                //Display Error List

                if (filesSyncedOnTarget != null && filesSyncedOnTarget.Count > 0)
                {
                    // Each list section starts with a blank line and sits between matching "Start
                    // -" and "End -" lines, so one category's paths can be found in a long log.
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted files on target." + Environment.NewLine);
                    foreach (var file in filesSyncedOnTarget)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted files on target." + Environment.NewLine);
                }

                if (directoriesSyncedOnTarget != null && directoriesSyncedOnTarget.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted Dir on target." + Environment.NewLine);
                    foreach (var file in directoriesSyncedOnTarget)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted Dir on target." + Environment.NewLine);
                }


                // completeTargetNodes is titled as copied files, and skippedTargetNodes below it
                // as not copied. The error counter line further down points readers to that "not
                // copied" section by name.
                if (completeTargetNodes != null && completeTargetNodes.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of copied file." + Environment.NewLine);
                    foreach (var file in completeTargetNodes)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of copied file." + Environment.NewLine);
                }

                if (skippedTargetNodes != null && skippedTargetNodes.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not copied file." + Environment.NewLine);
                    foreach (var file in skippedTargetNodes)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not copied file." + Environment.NewLine);
                }

                // This section and the ones after it list paths that failed at a specific step: a
                // lock on the target, block copy, attributes, mirroring deletes, source deletes
                // after a move, or security.
                if (filesLockedOnTarget != null && filesLockedOnTarget.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not copied file due to lock on target." + Environment.NewLine);
                    foreach (var file in filesLockedOnTarget)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not copied file due to lock on target." + Environment.NewLine);
                }

                if (filesNotCopiedInBlockCopy != null && filesNotCopiedInBlockCopy.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not copied file due to error in Block Copy." + Environment.NewLine);
                    foreach (var file in filesNotCopiedInBlockCopy)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not copied file due to error in Block Copy." + Environment.NewLine);
                }


                if (filesAttributesNotSetOnTarget != null && filesAttributesNotSetOnTarget.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in Copying Attributes file on target." + Environment.NewLine);
                    foreach (var file in filesAttributesNotSetOnTarget)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in Copying Attributes file on target." + Environment.NewLine);
                }

                if (filesNotSyncedOnTarget != null && filesNotSyncedOnTarget.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in Syncing file on target." + Environment.NewLine);
                    foreach (var file in filesNotSyncedOnTarget)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in Syncing file on target." + Environment.NewLine);
                }


                if (filesNotDeletedOnSource != null && filesNotDeletedOnSource.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in deleting file from source after Move." + Environment.NewLine);
                    foreach (var file in filesNotDeletedOnSource)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in deleting file from source after Move." + Environment.NewLine);
                }

                // Security failures are kept apart for directories and files, and the counter
                // block reports them on separate lines.
                if (dirSecurityNotApply != null && dirSecurityNotApply.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not security copied on directories." + Environment.NewLine);
                    foreach (var file in dirSecurityNotApply)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not security copied on directories." + Environment.NewLine);
                }

                if (filesSecurityNotApply != null && filesSecurityNotApply.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not security copied on files." + Environment.NewLine);
                    foreach (var file in filesSecurityNotApply)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not security copied on files." + Environment.NewLine);
                }


                if (directoriesNotSyncedOnTarget != null && directoriesNotSyncedOnTarget.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in Syncing Dir on target." + Environment.NewLine);
                    foreach (var file in directoriesNotSyncedOnTarget)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in Syncing Dir on target." + Environment.NewLine);
                }

                // skippedSourceNodes holds folders the scan could not enter. The "Directories not
                // discovered" counter line refers back to this section's title.
                if (skippedSourceNodes != null && skippedSourceNodes.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not explored folders due to access error." + Environment.NewLine);
                    foreach (var file in skippedSourceNodes)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not explored folders due to access error." + Environment.NewLine);
                }

                // sourceDirsDeleted is filled, among other places, by SyncAll when a listing fails
                // and the matching source folder no longer exists. Its title explains that another
                // user or app may have removed it during the run.
                if (sourceDirsDeleted != null && sourceDirsDeleted.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted source folder in between copy operation. This file/folder may be deleted mean while the copy process by some other User/App." + Environment.NewLine);
                    foreach (var file in sourceDirsDeleted)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted source folder in between copy operation." + Environment.NewLine);
                }

                if (sourceFilesDeleted != null && sourceFilesDeleted.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted source files in between copy operation. This file/folder may be deleted mean while the copy process by some other User/App." + Environment.NewLine);
                    foreach (var file in sourceFilesDeleted)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted source files in between copy operation." + Environment.NewLine);
                }
            }

            // The counter block below is written whatever printList is. Two blank lines set it
            // apart from any lists above.
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("Dir to Process : " + fileCopyArg.totalDirtoProcess + Environment.NewLine);
            sb.Append("Dir Created : " + fileCopyArg.totalDirCreated + Environment.NewLine);
            sb.Append("Dir Skipped (Already Found) : " + fileCopyArg.totalDirCreationSkipped + Environment.NewLine);


            sb.Append(Environment.NewLine);
            sb.Append("File to Process : " + fileCopyArg.totalFilestoProcess + Environment.NewLine);
            sb.Append("File Copied/Moved : " + fileCopyArg.totalFilesCopied + Environment.NewLine);
            sb.Append("Files Skipped (No change found in file contents) : " + fileCopyArg.totalFilesSkipped + Environment.NewLine);
            // Byte totals go through fileCopyArg.GetBytesinGBMB rather than being printed raw. The
            // same conversion is used for the size columns in the database update.
            sb.Append("Total Data Size : " + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalSize) + Environment.NewLine);
            sb.Append("Total Data Processed : " + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalParseSize) + Environment.NewLine);
            sb.Append("Data Copied/Moved : " + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalCopiedSize) + Environment.NewLine);
            sb.Append("Data Skipped : " + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalSkippedSize) + Environment.NewLine + Environment.NewLine);
            sb.Append("Locked File found on Source : " + fileCopyArg.totalLockedFilesFound + Environment.NewLine);
            sb.Append("File Copied/Moved in Normal way : " + fileCopyArg.totalFilesCopiedNormally + Environment.NewLine);
            sb.Append("File Copied/Moved with VSS : " + fileCopyArg.totalFilesCopiedLocked + Environment.NewLine);

            // Block copy lines appear only when useBlockLevelCopy is set. Math.Max floors the
            // saved-bytes figure at zero, so a total of -4096 is reported as 0.
            if (useBlockLevelCopy) sb.Append("Saved bytes in data transfer using Block Copy : " + fileCopyArg.GetBytesinGBMB(Math.Max(fileCopyArg.totalBytesSavedinBlockCopy, 0L)) + Environment.NewLine);
            sb.Append(Environment.NewLine);
            // When logInSplitFiles is set, each line gets a pointer for the reader. The error line
            // names a section in this log, and the others name the separate log held in the
            // matching Log… field.
            sb.Append("File not Copied/Moved due to Error : " + fileCopyArg.totalFilesnotCopiedDuetoError + (logInSplitFiles ? " (refer \"Summary of not copied file\" section in this log file)" : "") + Environment.NewLine);
            sb.Append("File not Copied/Moved due to Locked on Target : " + fileCopyArg.totalFilesnotCopiedDuetoLockTarget + (logInSplitFiles ? " (refer " + LogfilesLockedOnTarget + ")" : "") + Environment.NewLine);
            if (useBlockLevelCopy) sb.Append("File not Copied/Moved due to Error in Block Copy : " + fileCopyArg.totalFilesnotCopiedDuetoErrorinBlockCopy + Environment.NewLine);
            sb.Append("Unable to Copy Security to Directories : " + totalDirsSecurityNotAppliedOnTarget + (logInSplitFiles ? " (refer " + LogdirsSecurityNotAppliedOnTarget + ")" : "") + Environment.NewLine);
            sb.Append("Unable to Copy Security to Files : " + totalFilesSecurityNotAppliedOnTarget + (logInSplitFiles ? " (refer " + LogfilesSecurityNotAppliedOnTarget + ")" : "") + Environment.NewLine);
            sb.Append("Unable to Copy Attributes to Files : " + totalFilesAttributesOrSecurityNotSetOnTarget + (logInSplitFiles ? " (refer " + LogfilesAttributesOrSecurityNotSetOnTarget + ")" : "") + Environment.NewLine);

            sb.Append(Environment.NewLine);
            // These three counts come straight from the collections' Count, not from fileCopyArg
            // counters.
            sb.Append("Directory Deleted from Source in Mid of copy Operation : " + sourceDirsDeleted.Count + Environment.NewLine);
            sb.Append("Directories not discovered due to no access : " + skippedSourceNodes.Count + (logInSplitFiles ? " (refer \"Summary of not explored folders due to access error\" section in this log file)" : "") + Environment.NewLine);
            sb.Append("Files Deleted from Source in Mid of copy Operation : " + sourceFilesDeleted.Count + Environment.NewLine);


            sb.Append(Environment.NewLine);
            sb.Append("Directory Deleted from Target for Mirroring : " + TotalDirectoriesSyncedOnTarget + (logInSplitFiles ? " (refer " + LogdirectoriesSyncedOnTarget + ")" : "") + Environment.NewLine);
            sb.Append("Directory Not Deleted from Target for Mirroring : " + totalDirectoriesNotSyncedOnTarget + (logInSplitFiles ? " (refer " + logDirectoriesNotSyncedOntarget + ")" : "") + Environment.NewLine);
            sb.Append("Files Deleted from Target for Mirroring : " + TotalFilesSyncedOnTarget + (logInSplitFiles ? " (refer " + LogfilesSyncedOnTarget + ")" : "") + Environment.NewLine);
            sb.Append("Files Not Deleted from Target for Mirroring : " + totalFilesNotSyncedOnTarget + (logInSplitFiles ? " (refer " + LogfilesNotSyncedOnTarget + ")" : "") + Environment.NewLine);
            sb.Append("Files Not Deleted from Source After Move : " + totalFilesNotDeletedOnSource + (logInSplitFiles ? " (refer " + LogfilesNotDeletedOnSource + ")" : "") + Environment.NewLine);
            sb.Append(Environment.NewLine);
            // The same built text is sent to the log and returned.
            logInfo.WriteAlways(sb.ToString(), false);
            return (sb.ToString());
        }

        /// <summary>
        /// Writes a progress update to the TaskRunHistory row. ProgSymbol goes into [Status] and
        /// statusDescription into [Progress]. [ErrorCount] is set only when errorCount is not
        /// exactly the string "0": "3" writes ErrorCount='3', while "0" leaves the stored value as
        /// it is. The test is a string comparison, so "00" still writes the column.
        /// </summary>
        private void UpdateTaskRunHistory(string statusDescription, string ProgSymbol, string errorCount)
        {
            StringBuilder sbrpt = new StringBuilder("Update TaskRunHistory Set ");
            sbrpt.Append("[Status]='" + EscapeSqlValue(ProgSymbol) + "',");
            if (errorCount != "0")
            {
                sbrpt.Append("[Progress]='" + EscapeSqlValue(statusDescription) + "',");
                sbrpt.Append("[ErrorCount]='" + EscapeSqlValue(errorCount) + "'");
            }
            else
                sbrpt.Append("[Progress]='" + EscapeSqlValue(statusDescription) + "'");
            // TaskRunHistoryID is appended without quotes, so the WHERE clause compares it as a
            // number.
            sbrpt.Append(" Where TaskRunHistoryid =" + TaskRunHistoryID);

            // A negative result from RunQuery counts as failure and is only logged, not thrown. A
            // result of zero rows is not treated as an error.
            int rowsaffected = new VelveVioRepository().RunQuery(sbrpt.ToString());
            if (rowsaffected < 0)
            {
                logInfo.WriteError("Error in updating Job Progress and Status in database", false);
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '…' SQL literal: it's becomes
        /// it''s. A null input returns null, and concatenating null gives an empty string, so the
        /// column receives ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes the final figures for the run to the same row. EndTime uses the database server's
        /// GetDate(), not the local clock. Every value is sent as a quoted literal, and the size
        /// columns hold the formatted text from GetBytesinGBMB. The columns match the summary's
        /// counter block, so a counter added there needs a column here too.
        /// </summary>
        private void UpdateTaskRunHistory()
        {
            StringBuilder sbrpt = new StringBuilder("Update TaskRunHistory Set ");
            sbrpt.Append("EndTime=GetDate()," +
            "DirtoProcess='" + fileCopyArg.totalDirtoProcess.ToString() + "'," +
            "DirCreated='" + fileCopyArg.totalDirCreated.ToString() + "'," +
            "DirSkipped='" + fileCopyArg.totalDirCreationSkipped.ToString() + "'," +
            "FiletoProcess='" + fileCopyArg.totalFilestoProcess.ToString() + "'," +
            "FileCopiedMoved='" + fileCopyArg.totalFilesCopied.ToString() + "'," +
            "FilesSkipped='" + fileCopyArg.totalFilesSkipped.ToString() + "'," +
            "TotalDataSize='" + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalSize) + "'," +
            "TotalDataProcessed='" + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalParseSize) + "'," +
            "DataCopiedMoved='" + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalCopiedSize) + "'," +
            "DataSkipped='" + fileCopyArg.GetBytesinGBMB(fileCopyArg.totalSkippedSize) + "'," +
            "LockedFilefoundonSource='" + fileCopyArg.totalLockedFilesFound.ToString() + "'," +
            "FileCopiedMovedinNormalway='" + fileCopyArg.totalFilesCopiedNormally.ToString() + "'," +
            "FileCopiedMovedwithVSS='" + fileCopyArg.totalFilesCopiedLocked.ToString() + "'," +
            "FilenotCopiedMovedduetoError='" + fileCopyArg.totalFilesnotCopiedDuetoError.ToString() + "'," +
            "FilenotCopiedMovedduetoLockedonTarget='" + fileCopyArg.totalFilesnotCopiedDuetoLockTarget.ToString() + "'," +
            "UnabletoCopySecuritytoDirectories='" + totalDirsSecurityNotAppliedOnTarget.ToString() + "'," +
            "UnabletoCopySecuritytoFiles='" + totalFilesSecurityNotAppliedOnTarget.ToString() + "'," +
            "UnabletoCopyAttributestoFiles='" + totalFilesAttributesOrSecurityNotSetOnTarget.ToString() + "'," +
            "DirectoryDeletedfromSourceinMidofcopyOperation='" + sourceDirsDeleted.Count.ToString() + "'," +
            "Directoriesnotdiscoveredduetonoaccess='" + skippedSourceNodes.Count.ToString() + "'," +
            "FilesDeletedfromSourceinMidofcopyOperation='" + sourceFilesDeleted.Count.ToString() + "'," +
            "DirectoryDeletedfromTargetforMirroring='" + TotalDirectoriesSyncedOnTarget.ToString() + "'," +
            "DirectoryNotDeletedfromTargetforMirroring='" + totalDirectoriesNotSyncedOnTarget.ToString() + "'," +
            "FilesDeletedfromTargetforMirroring='" + TotalFilesSyncedOnTarget.ToString() + "'," +
            "FilesNotDeletedfromTargetforMirroring='" + totalFilesNotSyncedOnTarget.ToString() + "'," +
            "FilesNotDeletedfromSourceAfterMove='" + totalFilesNotDeletedOnSource.ToString() + "'");
            // Only the row for this run's TaskRunHistoryID is updated.
            sbrpt.Append(" Where TaskRunHistoryid=" + TaskRunHistoryID);

            // Failure is handled the same way as in the other overload: a negative count is logged
            // and the run continues.
            int rowsaffected = new VelveVioRepository().RunQuery(sbrpt.ToString());
            if (rowsaffected < 0)
            {
                logInfo.WriteError("Error in updating Job Detailed Status in database", false);
            }
        }
       
        #endregion

        /// <summary>
        /// Mirrors one destination folder against its source folder, then recurses. The walk
        /// follows the destination tree, and each child's source path is built by adding the
        /// child's folder name to sourcePath. Only files are deleted. Extra directories on the
        /// target are not removed here.
        /// </summary>
        private void SyncAll(string sourcePath, string destPath)
        {
            // filename holds the file being handled so the outer catch can report it. If it is
            // still empty, the failure came before any file, such as the listing itself, and
            // destPath is reported instead.
            string filename = "";
            // Cancellation is checked on entry to every recursive call, so a cancelled run unwinds
            // without listing further folders.
            if (para.CancellationToken.IsCancellationRequested) return;

            try
            {

                // Lists only this folder's own files. Subfolders are handled by the second try
                // block below.
                string[] files = VelveVioLongPath.Directory.GetFiles(destPath);

                foreach (string file in files)
                {
                    if (para.CancellationToken.IsCancellationRequested) break;
                    filename = file;

                    // Files are matched by name only. For destination file D:\t\a\x.txt and
                    // sourcePath C:\s\a, the check is for C:\s\a\x.txt. A file that exists in both
                    // places is left alone here, even if its contents differ.
                    string sourcefile = sourcePath + "\\" + VelveVioLongPath.Path.GetFileName(file);
                    if (!VelveVioLongPath.File.Exists(sourcefile))
                    {
                        VelveVioLongPath.FileInfo fi = new VelveVioLongPath.FileInfo(file);

                        try
                        {
                            // The read-only flag is cleared before the delete so it doesn't make
                            // the delete fail.
                            fi.IsReadOnly = false;
                            VelveVioLongPath.File.Delete(file);

                            // Only successful deletes are recorded in filesSyncedOnTarget. These
                            // feed the deleted-files section and the mirroring counters of the
                            // summary.
                            WriteTolist("_filesSyncOnTarget", ref filesSyncedOnTarget, filename);
                        }
                        catch (Exception e1)
                        {
                            // A failed delete is recorded and logged, and the loop goes on to the
                            // next file. The counter is increased with Interlocked so that
                            // concurrent updates are not lost.
                            WriteTolist("_filesNotSyncOnTarget", ref filesNotSyncedOnTarget, filename);
                            Interlocked.Increment(ref fileCopyArg.totalFilesnotSyncDuetoError);
                            logInfo.WriteError(e1, "Error in deleting file for sync - " + filename);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // When the listing or loop fails, the reason is chosen by whether the source
                // folder still exists. If it is gone, it is recorded once in sourceDirsDeleted,
                // because the Contains check skips duplicates. Otherwise the failure is counted as
                // a sync error.
                if (!VelveVioLongPath.Directory.Exists(sourcePath))
                {
                    if (!sourceDirsDeleted.Contains(sourcePath))
                        sourceDirsDeleted.Add(sourcePath);
                }
                else
                {
                    // This adds to filesNotSyncedOnTarget directly rather than through WriteTolist
                    // as the per-file path does.
                    filesNotSyncedOnTarget.Add(filename != "" ? filename : destPath);

                    Interlocked.Increment(ref fileCopyArg.totalFilesnotSyncDuetoError);
                    logInfo.WriteError(e, "Error in syncing directory - " + sourcePath);
                }
            }

            // This is a separate try so that subfolders are still visited even if this folder's
            // file phase failed.
            try
            {
                // The destination folder may be gone by this point, and then there is nothing to
                // recurse into.
                if (VelveVioLongPath.Directory.Exists(destPath))
                {
                    string[] folders = VelveVioLongPath.Directory.GetDirectories(destPath);

                    foreach (string folder in folders)
                    {
                        // The matching source subfolder need not exist. If it doesn't, File.Exists
                        // is false for every file under it, so all of that subtree's files on the
                        // target are deleted.
                        SyncAll(sourcePath + "\\" + VelveVioLongPath.Path.GetFileName(folder), folder);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure caught here is only logged. It is not added to the not-synced
                // collections or counters, and any remaining subfolders of this folder are not
                // visited.
                logInfo.WriteError(e, "Error in SyncAll for Directory " + destPath);
            }
        }
    }
}
