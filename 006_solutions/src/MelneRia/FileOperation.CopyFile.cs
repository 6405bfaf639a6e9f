/*
 * Copies or moves one source file into the matching target directory and records the outcome in
 * shared progress lists and counters. The method first registers a progress entry under two locks.
 * It then branches on the copy option. The copy-like options compare size and last-write time to
 * decide whether to copy; /MOVE always copies. When the normal copy leaves no target and the "FL"
 * flag is present, the method falls back to CopyLockedFile. The finally block always updates the
 * fileCopyArg totals under listLock and marks the file's progress entry complete, which also runs
 * after the early returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockCopyRemotableObjects;
using VelveVioLongPath;
using VelveVio.Common;
using System.Threading;
using System.Management;
using System.ComponentModel;
using VelveVio.DAL;

namespace MelneRia
{
    public partial class FileOperation
    {
        #region MyRegion

        /// <summary>
        /// Handles one file per call. Counters, lists and fileCopyArg are shared with other
        /// threads, so every update goes through Interlocked or a lock. The option is compared
        /// after Trim and is case-sensitive. Any value other than /COPYALL, /COPYCHANGES, /MIRROR
        /// or /MOVE copies nothing and only reaches the finally bookkeeping.
        /// </summary>
        private void CopyFilesToDestination(string file, string[] copyingAttributes, string copyOption, string openFileAgent)
        {
            // Starts as null so the catch blocks can tell whether the FileInfo was ever built
            // before they read its FullName or Length.
            FileInfo fileInfo = null;
            try
            {
                // This increment is inside the try, and the finally always decrements it. A
                // cancellation thrown on the next line is caught by the general handler below,
                // which still records the file.
                Interlocked.Increment(ref filesInProgress);

                //Make sure we aren't Canceled
                para.CancellationToken.ThrowIfCancellationRequested();

                // Both locks are held while the entry is built and the list is pruned. Any other
                // path that holds both locks must take them in the same order, or two threads can
                // deadlock.
                lock (fileCopyArgLock)
                {
                    lock (progressLock)
                    {
                        // Reading Length throws when the source has vanished. The general catch
                        // then finds the file missing and records it in sourceFilesDeleted.
                        fileInfo = new FileInfo(file);

                        var fileProgress = new FileProgress();
                        fileProgress.copyStartTime = DateTime.Now;
                        fileProgress.filePath = fileInfo.DirectoryName;
                        fileProgress.fileName = fileInfo.Name;
                        fileProgress.fullPath = fileInfo.FullName;
                        fileProgress.fileSize = fileInfo.Length;
                        fileProgress.copiedBytes = 0;
                        fileProgress.progress = 0;
                        fileProgress.status = "Copying";

                        // Drops entries that are both finished and stamped at or before this start
                        // time. Example: an entry finished at 10:00:01 with progress 100 is
                        // removed when this file starts at 10:00:05. An in-flight entry keeps its
                        // unset finish time but has progress below 100, so it stays.
                        fileCopyArg.fileProgressList.RemoveAll(delegate(FileProgress f)
                        {
                            return f.copyFinishTime <= fileProgress.copyStartTime && f.progress>=100;
                        });

                        fileCopyArg.fileProgressList.Add(fileProgress);
                    }
                }

                //Copy the file
                DirectoryInfo targetFileDirectory = CreateDirectoryOnTarget(fileInfo.DirectoryName, thesourceDir, thedestainationDir);

                // The target path is the created or existing target directory plus the unchanged
                // source file name.
                var destinationFile = Path.Combine(targetFileDirectory.FullName, fileInfo.Name);

                bool fileNeedToCopy = false;
                // /COPYALL copies unconditionally. /COPYCHANGES and /MIRROR copy only changed or
                // missing files. /MOVE is handled in the else-if branch further down.
                if (copyOption.Trim() == "/COPYALL" || copyOption.Trim() == "/COPYCHANGES" || copyOption.Trim() == "/MIRROR")
                {
                    // Check if file exists.
                    if (copyOption.Trim() == "/COPYCHANGES" || copyOption.Trim() == "/MIRROR")
                    {
                        if (File.Exists(destinationFile))
                        {
                            // Length is checked first, and last-write time only when the lengths
                            // match. Example: two files of 4096 bytes where the source was written
                            // later still copy; equal length and equal time skip the copy.
                            fileNeedToCopy = fileInfo.Length != new FileInfo(destinationFile).Length;
                            if (!fileNeedToCopy)
                                fileNeedToCopy = File.GetLastWriteTime(fileInfo.FullName) != File.GetLastWriteTime(destinationFile);

                            if (fileNeedToCopy)
                                logInfo.WriteInfo("Attributes Length/Modified Date mismatch found for file " + fileInfo.FullName, false);
                        }
                        else
                        {
                            // A missing target always needs a copy, whatever its attributes.
                            fileNeedToCopy = true;
                            logInfo.WriteInfo("File not found on target machine - " + fileInfo.FullName, false);
                        }
                    }
                    else
                        fileNeedToCopy = true;

                    // An unchanged target still gets its security and timestamps refreshed from
                    // the source when "SEC" or "DATE" is requested.
                    if (!fileNeedToCopy && File.Exists(destinationFile))
                    {
                        if (copyingAttributes.Contains("SEC"))
                        {
                            ProcessSingleSecurityFile(fileInfo.FullName, destinationFile);
                        }

                        if (copyingAttributes.Contains("DATE"))
                        {
                            CloneFileTimeStampWithLongPath(destinationFile, fileInfo.FullName);
                        }
                    }

                    if (fileNeedToCopy)
                    {

                        //check if file exists in target and its locked
                        if (File.Exists(destinationFile) && CheckIfFileInUseByAnotherProcess(destinationFile))
                        {
                            // Monitor.Enter with a ref flag releases listLock in the finally only
                            // if it was actually acquired.
                            bool obtaintargetLogFileLock = false;
                            try
                            {
                                Monitor.Enter(listLock, ref obtaintargetLogFileLock);
                                logInfo.WriteError("File not copied due to lock on target file " + destinationFile, false);
                                // The file counts toward the parsed size even though it is not
                                // copied, so the progress totals can still reach the full size.
                                // The return skips the rest but not the outer finally.
                                WriteTolist("_filesLockedOnTarget", ref filesLockedOnTarget, destinationFile);
                                Interlocked.Increment(ref fileCopyArg.totalFilesnotCopiedDuetoLockTarget);
                                Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);
                            }
                            finally
                            {
                                if (obtaintargetLogFileLock)
                                    Monitor.Exit(listLock);
                            }

                            return;
                        }

                        try
                        {
                            try
                            {
                                // Without block-level copy, an existing target is deleted first.
                                // The read-only flag is cleared because File.Delete fails on a
                                // read-only file. With block-level copy the existing target is
                                // kept for the copy call.
                                if (!useBlockLevelCopy && File.Exists(destinationFile))
                                {
                                    new FileInfo(destinationFile).IsReadOnly = false;
                                    File.Delete(destinationFile);

                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed delete is only logged, and the copy below still runs
                                // against the existing target.
                                logInfo.WriteError("Error in deleting file " + destinationFile, false);
                            }

                            // Files larger than currentBufferSize take the overload with
                            // COPY_FILE_NO_BUFFERING. Example: with a 1 MB buffer, a 5 MB file is
                            // copied unbuffered and a 200 KB file takes the plain overload.
                            logInfo.WriteInfo("Copying file " + fileInfo.FullName, false);

                            //Normal File Copy - it will also log
                            if (fileInfo.Length > currentBufferSize)
                                FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile), 
                                    CopyFileOptions.None, CopyProgressCallback, CopyFileOptions.COPY_FILE_NO_BUFFERING, 
                                    useBlockLevelCopy, remoteBlockCopyObject, 
                                    logInfo, minBlockSize, useCompression, useEncryption, 
                                    new BlockCopyFileCallback(BlockCopyProgressCallback));
                            else
                                FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile),
                                    CopyFileOptions.None, CopyProgressCallback,
                                    useBlockLevelCopy, remoteBlockCopyObject,
                                    logInfo, minBlockSize, useCompression, useEncryption,
                                    new BlockCopyFileCallback(BlockCopyProgressCallback));

                            // Counted only when the chosen CopyFile call returns without throwing.
                            Interlocked.Increment(ref fileCopyArg.totalFilesCopiedNormally);
                        }
                        catch (System.ComponentModel.Win32Exception Win32ex)
                        {
                            // SocketException derives from Win32Exception, so it is tested before
                            // the native error codes. The target is left as is. Under "FL" nothing
                            // is logged here because the fallback below can still run.
                            if (Win32ex is System.Net.Sockets.SocketException)
                            {
                                Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);
                                
                                if(!copyingAttributes.Contains("FL"))
                                    logInfo.WriteError("Socket Error - File not copied " + fileInfo.FullName, false);
                            }
                            else if (Win32ex.Message.ToUpper().Contains("THE PROCESS CANNOT ACCESS THE FILE BECAUSE IT IS BEING USED BY ANOTHER PROCESS")
                                || Win32ex.NativeErrorCode == ERROR_SHARING_VIOLATION
                                || Win32ex.NativeErrorCode == 5
                                || Win32ex.NativeErrorCode == ERROR_LOCK_VIOLATION)
                            {
                                // Lock and sharing failures are logged and counted only when "FL"
                                // is absent. A partial target is deleted so the existence check
                                // below runs the fallback or records the file as not copied.
                                if (!copyingAttributes.Contains("FL"))
                                {
                                    logInfo.WriteError("Error in Copying Locked file " + fileInfo.FullName, false);
                                    Interlocked.Increment(ref fileCopyArg.totalLockedFilesFound);
                                }
                                if (File.Exists(destinationFile))
                                {
                                    new FileInfo(destinationFile).IsReadOnly = false;
                                    File.Delete(destinationFile);
                                }
                            }
                            else
                            {
                                // Any other Win32 failure is logged with its exception, and the
                                // partial target is removed for the same reason.
                                logInfo.WriteError(Win32ex, "Error in Copying file " + fileInfo.FullName);
                                if (File.Exists(destinationFile))
                                {
                                    new FileInfo(destinationFile).IsReadOnly = false;
                                    File.Delete(destinationFile);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // For other exceptions, a partial target is removed only for an
                            // IOException during block-level copy with "FL", so that the fallback
                            // copy runs. Otherwise the target is left in place.
                            if (ex is System.IO.IOException && useBlockLevelCopy
                                && copyingAttributes.Contains("FL") && File.Exists(destinationFile))
                            {
                                new FileInfo(destinationFile).IsReadOnly = false;
                                File.Delete(destinationFile);
                            }
                            logInfo.WriteError(ex, "Error in Copying file " + fileInfo.FullName);
                        }
                    }
                    else
                    {
                        // A skipped file still counts toward the parsed size, so the progress
                        // totals stay complete.
                        Interlocked.Increment(ref fileCopyArg.totalFilesSkipped);
                        Interlocked.Add(ref fileCopyArg.totalSkippedSize, fileInfo.Length);
                        Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);
                    }

                    //Below condition - if file doesnt copy normally then try vShadow
                    if (fileNeedToCopy)
                    {
                        // The fallback runs only with "FL" and only when no target exists after
                        // the normal attempt.
                        if (copyingAttributes.Contains("FL") && !File.Exists(destinationFile))
                        {
                            logInfo.WriteAlways("File was not copied with normal copy process so trying volume shadow copy for file "
                                + fileInfo.FullName, false);

                            CopyLockedFile(fileInfo.FullName, destinationFile, openFileAgentName);

                            lock (progressLock)
                            {
                                // The fallback produced a target, so the file is taken off the
                                // block-copy failure list. That list is read under progressLock
                                // here.
                                if (filesNotCopiedInBlockCopy.Contains(fileInfo.FullName) && File.Exists(destinationFile))
                                {
                                    filesNotCopiedInBlockCopy.Remove(fileInfo.FullName);
                                }
                            }
                        }
                        // Success is judged by whether the target exists, not by which exceptions
                        // were caught above.
                        if (File.Exists(destinationFile))
                        {
                            // A file still on the block-copy failure list is not reported as
                            // copied, but it still gets security and timestamps applied below.
                            if (!filesNotCopiedInBlockCopy.Contains(fileInfo.FullName))
                            {
                                WriteTolist("_filesCopiedOnTarget", ref completeTargetNodes, fileInfo.FullName);
                                logInfo.WriteInfo("File was copied successfully " + fileInfo.FullName, false);
                            }

                            if (copyingAttributes.Contains("SEC"))
                            {
                                ProcessSingleSecurityFile(fileInfo.FullName, destinationFile);
                            }

                            if (copyingAttributes.Contains("DATE"))
                            {
                                CloneFileTimeStampWithLongPath(destinationFile, fileInfo.FullName);
                            }
                        }
                        else
                        {
                            // No target exists after both attempts. The file is recorded under
                            // listLock and its size is added to the parsed total.
                            logInfo.WriteError("File not copied " + fileInfo.FullName, false);
                            lock (listLock) skippedTargetNodes.Add(fileInfo.FullName);
                            Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);
                        }
                    }
                }
                else if (copyOption.Trim() == "/MOVE")
                {
                    //check if file exists in target and its locked
                    if (File.Exists(destinationFile) && CheckIfFileInUseByAnotherProcess(destinationFile))
                    {
                        // Same target-lock check as the copy branch. A busy target is recorded,
                        // counted and left untouched.
                        bool obtaintargetLogFileLock = false;
                        try
                        {
                            Monitor.Enter(listLock, ref obtaintargetLogFileLock);
                            logInfo.WriteError("File not copied due to lock on target file " + destinationFile, false);
                            WriteTolist("_filesLockedOnTarget", ref filesLockedOnTarget, destinationFile);
                            Interlocked.Increment(ref fileCopyArg.totalFilesnotCopiedDuetoLockTarget);
                            Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);
                        }
                        finally
                        {
                            if (obtaintargetLogFileLock)
                                Monitor.Exit(listLock);
                        }

                        return;
                    }

                    try
                    {
                       // Unlike the copy branch, an existing target is deleted here whether or not
                       // block-level copy is enabled.
                       if (File.Exists(destinationFile))
                        {
                            new FileInfo(destinationFile).IsReadOnly = false;
                            File.Delete(destinationFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        logInfo.WriteError("Error in deleting file " + destinationFile, false);
                    }

                    try
                    {
                        // The size threshold for the unbuffered overload works the same way as in
                        // the copy branch.
                        logInfo.WriteInfo("Copying file " + fileInfo.FullName, false);

                        //Normal File Copy - it will also log
                        if (fileInfo.Length > currentBufferSize)
                            FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile),
                                CopyFileOptions.None, CopyProgressCallback, CopyFileOptions.COPY_FILE_NO_BUFFERING, useBlockLevelCopy, 
                                remoteBlockCopyObject, logInfo, minBlockSize, useCompression, useEncryption,
                                new BlockCopyFileCallback(BlockCopyProgressCallback));
                        else
                            FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile),
                                CopyFileOptions.None, CopyProgressCallback, useBlockLevelCopy,
                                remoteBlockCopyObject, logInfo, minBlockSize, useCompression, useEncryption,
                                new BlockCopyFileCallback(BlockCopyProgressCallback));
                        Interlocked.Increment(ref fileCopyArg.totalFilesCopiedNormally);

                    }
                    catch (Win32Exception Win32ex)
                    {
                        // There is no separate socket case here. Lock and sharing failures are
                        // counted only without "FL", and every other Win32 failure is logged.
                        if (Win32ex.Message.ToUpper().Contains("THE PROCESS CANNOT ACCESS THE FILE BECAUSE IT IS BEING USED BY ANOTHER PROCESS")
                                || Win32ex.NativeErrorCode == ERROR_SHARING_VIOLATION
                                || Win32ex.NativeErrorCode == 5
                                || Win32ex.NativeErrorCode == ERROR_LOCK_VIOLATION)
                        {
                            if (!copyingAttributes.Contains("FL"))
                            {
                                logInfo.WriteError("Error in Copying Locked file " + fileInfo.FullName, false);
                                Interlocked.Increment(ref fileCopyArg.totalLockedFilesFound);
                            }
                        }
                        else
                            logInfo.WriteError(Win32ex, "Error in Copying file " + fileInfo.FullName);

                        // a target left by the failed copy is not the source's copy: remove it, so the source is not taken as moved
                        if (File.Exists(destinationFile))
                        {
                            new FileInfo(destinationFile).IsReadOnly = false;
                            File.Delete(destinationFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Non-Win32 failures leave any partial target in place.
                        logInfo.WriteError(ex, "Error in Copying file " + fileInfo.FullName);

                    }

                    // Unlike the copy branch, this fallback passes the openFileAgent argument.
                    if (copyingAttributes.Contains("FL") && !File.Exists(destinationFile))
                    {
                        logInfo.WriteAlways("File was not copied with normal copy process so trying volume shadow copy for file "
                            + fileInfo.FullName, false);

                        CopyLockedFile(fileInfo.FullName, destinationFile, openFileAgent);
                    }

                    // As in the copy branch, the outcome rests on whether the target exists.
                    if (File.Exists(destinationFile))
                    {
                        if (!filesNotCopiedInBlockCopy.Contains(fileInfo.FullName))
                        {
                            WriteTolist("_filesCopiedOnTarget", ref completeTargetNodes, fileInfo.FullName);
                            logInfo.WriteInfo("File was copied successfully " + fileInfo.FullName, false);
                        }

                        if (copyingAttributes.Contains("SEC"))
                        {
                            ProcessSingleSecurityFile(fileInfo.FullName, destinationFile);
                        }

                        if (copyingAttributes.Contains("DATE"))
                        {
                            CloneFileTimeStampWithLongPath(destinationFile, fileInfo.FullName);
                        }

                        // A source that still exists is queued in completeSourceNodes under
                        // listLock. The source file is not deleted in this method.
                        if (File.Exists(fileInfo.FullName))
                        {
                            lock (listLock) completeSourceNodes.Add(fileInfo.FullName);
                        }
                    }
                    else
                    {
                        // The move failed, so the source is left where it is and the file is
                        // recorded as skipped.
                        logInfo.WriteError("File not moved " + fileInfo.FullName, false);
                        lock (listLock) skippedTargetNodes.Add(fileInfo.FullName);
                        Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);
                    }
                }
            }
            catch (System.IO.PathTooLongException ptle)
            {
                // Records the path only if FileInfo was built. The Contains check keeps the path
                // from being added, and its size counted, a second time.
                lock (listLock)
                {
                    if (fileInfo != null && !skippedTargetNodes.Contains(fileInfo.FullName))
                    {
                        skippedTargetNodes.Add(fileInfo.FullName);
                        Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                // A general failure splits into two cases. A source that no longer exists goes to
                // sourceFilesDeleted. Otherwise the file is counted as skipped, unless it is
                // already on the block-copy failure list.
                try
                {
                    lock (listLock)
                    {
                        if (!File.Exists(file))
                        {
                            if (!sourceFilesDeleted.Contains(file))
                            {
                                sourceFilesDeleted.Add(file);
                            }
                        }
                        else
                        {
                            if (!skippedTargetNodes.Contains(file) && File.Exists(file))
                            {
                                // A file already on the block-copy failure list is not added again
                                // as skipped, but its size still counts toward the parsed total.
                                if (!filesNotCopiedInBlockCopy.Contains(file))
                                    skippedTargetNodes.Add(file);

                                if (fileInfo != null)
                                    Interlocked.Add(ref fileCopyArg.totalParseSize, fileInfo.Length);

                                // The log entry has the exception with an empty message.
                                logInfo.WriteError(ex, "");
                            }
                        }
                    }
                }
                catch (Exception innerEx)
                {
                    // If the bookkeeping itself throws, only the original exception is logged.
                    logInfo.WriteError(ex, "");
                }

            }
            finally
            {
                // This finally runs after every path, including the early returns for locked
                // targets, so each file is counted exactly once.
                bool obtainLogFileLock = false;

                try
                {
                    Monitor.Enter(listLock, ref obtainLogFileLock);

                    fileCopyArg.lastFileProcessed = file;
                    // The read-then-subtract is atomic only because listLock is held. Processed
                    // equals total minus remaining. Example: total 100 and remaining 40 become
                    // remaining 39 and processed 61.
                    fileCopyArg.totalRemainingFilestoProcess = Interlocked.Read(ref fileCopyArg.totalRemainingFilestoProcess) - 1;
                    fileCopyArg.totalProcessedFiles = Interlocked.Read(ref fileCopyArg.totalFilestoProcess) - Interlocked.Read(ref fileCopyArg.totalRemainingFilestoProcess);
                    // The not-copied and deleted totals come from the counts of the shared lists.
                    // The copied and locked-target totals come from separate counter fields.
                    if (skippedTargetNodes != null)

                        fileCopyArg.totalFilesnotCopiedDuetoError = skippedTargetNodes.Count;

                    if (filesLockedOnTarget != null)
                        fileCopyArg.totalFilesnotCopiedDuetoLockTarget = totalFilesLockedOnTarget;

                    if (filesNotCopiedInBlockCopy != null)
                        fileCopyArg.totalFilesnotCopiedDuetoErrorinBlockCopy = filesNotCopiedInBlockCopy.Count;

                    if (completeTargetNodes != null)
                        fileCopyArg.totalFilesCopied = totalFilesCopiedOnTarget;

                    if (sourceFilesDeleted != null)
                        fileCopyArg.totalSourceFilesDeletedinMidofOperation = sourceFilesDeleted.Count;

                    if (sourceDirsDeleted != null)
                        fileCopyArg.totalSourceDirDeletedinMidofOperation = sourceDirsDeleted.Count;

                    if (skippedSourceNodes != null)
                        fileCopyArg.totalDirectoriesNotDiscovered = skippedSourceNodes.Count;

                    // progressLock is taken while listLock is already held. This is a second
                    // nesting order, so other code must not take listLock while holding
                    // progressLock.
                    lock (progressLock)
                    {
                        // Picks this file's entry whose finish time has not been stamped; an unset
                        // time falls before the cutoff in the filter. An entry left from an
                        // earlier run of the same path already has a finish time, so it is
                        // skipped.
                        FileProgress fileProgress = fileCopyArg.fileProgressList.Where(delegate(FileProgress f)
                        {
                            return f.fullPath == file
                                && f.copyFinishTime.Date < new DateTime(2000, 01, 01);

                        }).FirstOrDefault();

                        if (fileProgress != null)
                        {

                            // Marks the entry finished even when the copy failed or was skipped.
                            // The pruning step above relies on progress 100 and this finish time.
                            fileProgress.progress = 100;
                            fileProgress.copyFinishTime = DateTime.Now;
                            fileProgress.remainingBytes = 0;
                            fileProgress.status = "Complete";

                        }
                    }

                    // Pairs with the increment at the start of the method, and runs while listLock
                    // is still held.
                    Interlocked.Decrement(ref filesInProgress);
                }
                finally
                {
                    if (obtainLogFileLock)
                        Monitor.Exit(listLock);
                }
            }
        }
        #endregion
    }
}
