/*
 * Narrows the source file and folder lists kept on the shared FileOperation instance by include
 * and exclude entries, and turns copy callbacks into progress figures and time estimates.
 * RemoveInvalidPaths prunes an entry list, IncludeDirectories rebuilds sourceDirectories,
 * sourceFiles and targetDirectories from include entries, and ExcludeDirectories strips folders
 * and files at or below excluded folders. The two copy callbacks add byte counts into fileCopyArg
 * under progressLock. A timer handler takes the same lock, turns the totals into a percentage,
 * raises FileCopyProgress and writes run history when progress or status changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VelveVio.Common;
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using VelveVioLongPath;
using log4net;
using System.Security.AccessControl;
using VelveVio.BlockCopyEngine;
using DirectoryInfo = VelveVioLongPath.DirectoryInfo;
using FileInfo = VelveVioLongPath.FileInfo;
using System.IO;
using System.Management.Instrumentation;

namespace MelneRia
{
    public partial class FileOperation
    {
        /// <summary>
        /// includeList is not read here. An entry containing a separator is treated as a path, and
        /// that folder plus the subfolders GetSubDirectories returns are excluded. An entry without
        /// one is a name searched under thesourceDir, and only the returned matches are excluded.
        /// An empty exclude list returns before any list is touched.
        /// </summary>
        private void ExcludeDirectories(string[] includeList, string[] excludeList)
        {
            if (excludeList.Length <= 0)
                return;

            List<DirectoryInfo> excluded = new List<DirectoryInfo>();
            logInfo.WriteAlways("Excluding directories from source folder " + thesourceDir, false);

            foreach (string entry in excludeList)
            {
                List<DirectoryInfo> found;
                if (entry.Contains("\\") || entry.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    found = GetSubDirectories(entry, true);
                    if (found != null && found.Count > 0)
                        excluded.AddRange(found.ConvertAll<DirectoryInfo>(ConvertDirectory));
                    if (found != null)
                        found.Clear();
                    excluded.Add(new DirectoryInfo(entry));
                }
                else
                {
                    found = GetSubDirectories(thesourceDir, entry, true);
                    if (found != null && found.Count > 0)
                        excluded.AddRange(found.ConvertAll<DirectoryInfo>(ConvertDirectory));
                    if (found != null)
                        found.Clear();
                }
            }

            // Matches are set to null and filtered out afterwards with IsNotNull, so removal does
            // not shift indexes mid-loop. Both names are lowercased, and a folder matches when it
            // equals the excluded path or starts with it plus a separator. For example, excluded
            // C:\src\bin removes C:\src\bin\obj but not C:\src\binaries. TrimEnd keeps an excluded
            // path that already ends in a separator from doubling it.
            for (int index = sourceDirectories.Count - 1; index >= 0; index--)
            {
                DirectoryInfo dir = sourceDirectories[index];
                if (dir == null)
                    continue;
                foreach (DirectoryInfo ex in excluded)
                {
                    string dirName = dir.FullName.ToLower();
                    string exName = ex.FullName.ToLower();
                    if (dirName == exName || dirName.IndexOf(exName.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar) == 0)
                        sourceDirectories[index] = null;
                }
            }
            sourceDirectories = sourceDirectories.Where(IsNotNull).ToList();

            // Files are tested by their DirectoryName against the same rule, so a file directly in
            // an excluded folder or in any folder below it is dropped.
            for (int index = sourceFiles.Count - 1; index >= 0; index--)
            {
                FileInfo file = sourceFiles[index];
                if (file == null)
                    continue;
                foreach (DirectoryInfo ex in excluded)
                {
                    string fileDir = file.DirectoryName.ToLower();
                    string exName = ex.FullName.ToLower();
                    if (fileDir == exName || fileDir.IndexOf(exName.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar) == 0)
                        sourceFiles[index] = null;
                }
            }
            sourceFiles = sourceFiles.Where(IsNotNull).ToList();
        }

        /// <summary>
        /// sourceList is not read here. Instead of filtering the current lists, this replaces
        /// sourceFiles and sourceDirectories entirely, built only from the include entries, and
        /// then refills targetDirectories.
        /// </summary>
        private void IncludeDirectories(string[] sourceList, string[] includeList, bool keepIncluded)
        {
            if (includeList.Length <= 0)
                return;

            logInfo.WriteAlways("Including all accessible directories from source folder and sub folders " + thesourceDir, false);
            sourceFiles = new List<FileInfo>();
            sourceDirectories = new List<DirectoryInfo>();

            foreach (string entry in includeList)
            {
                List<DirectoryInfo> found;
                if (entry.Contains("\\") || entry.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    found = GetSubDirectories(entry, true);
                    if (found != null && found.Count > 0)
                        sourceDirectories.AddRange(found.ConvertAll<DirectoryInfo>(ConvertDirectory));
                    // A path entry is added itself even when GetSubDirectories returns null,
                    // whereas a bare-name entry contributes only the matches found.
                    sourceDirectories.Add(new DirectoryInfo(entry));
                }
                else
                {
                    found = GetSubDirectories(thesourceDir, entry, true);
                    if (found != null && found.Count > 0)
                        sourceDirectories.AddRange(found.ConvertAll<DirectoryInfo>(ConvertDirectory));
                }
            }

            // targetDirectories is cleared on every call, so with keepIncluded false it stays
            // empty.
            targetDirectories.Clear();
            if (keepIncluded)
                targetDirectories.AddRange(sourceDirectories.ConvertAll<DirectoryInfo>(ConvertDirectory));

            logInfo.WriteAlways("Including all files from source folder and sub folders " + thesourceDir, false);
            // each listed folder gives its own files: the folders under it are listed too, or left out by keepFilesOfListedFolders
            foreach (DirectoryInfo dir in sourceDirectories)
            {
                // Listing is top-directory only because the subfolders are already entries in
                // sourceDirectories, so deeper files arrive through their own folder's pass.
                sourceFiles.AddRange(VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(dir.FullName, "*.*", VelveVioLongPath.SearchOption.TopDirectoryOnly)));
            }
            // Files sitting directly in thesourceDir are added as well, whatever the include list
            // holds.
            sourceFiles.AddRange(VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(thesourceDir, "*.*", VelveVioLongPath.SearchOption.TopDirectoryOnly)));
        }

        /// <summary>
        /// Path-like entries survive only if the directory exists and its lowercased path begins
        /// with the lowercased thesourceDir. Bare names pass unchanged. Rejected entries are
        /// blanked, then the blanks are filtered out and the shortened array is written back
        /// through ref.
        /// </summary>
        private void RemoveInvalidPaths(ref string[] paths)
        {
            if (paths.Length <= 0)
                return;

            for (int index = 0; index < paths.Length; index++)
            {
                string path = paths[index];
                if (path.Contains("\\") || path.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    if (!(System.IO.Directory.Exists(path) && path.ToLower().StartsWith(thesourceDir.ToLower())))
                        paths[index] = string.Empty;
                }
            }
            paths = paths.Where(IsNotEmpty).ToArray();
        }

        private void ReportProgress()
        {
            if (fileCopyArg.totalSize != 0L)
            {
                // Percent is rounded up and held at 98 until the copy finishes. For 1 of 1000
                // bytes, 0.1 rounds up to 1. For 990 of 1000, 99 becomes 98. A zero totalSize
                // leaves progress unchanged rather than dividing by zero.
                int percent = (int)Math.Ceiling(fileCopyArg.totalParseSize * 1d / fileCopyArg.totalSize * 100d);
                if (percent >= 99)
                    percent = 98;
                fileCopyArg.progress = percent;
            }

            // The percentage above is stored even when no handler is attached.
            if (FileCopyProgress == null)
                return;

            // Counts are refreshed only while the file list is not yet marked populated. The
            // "/DIR" option leaves the file counts alone, and the folder count falls back to
            // processedDirectories when sourceDirectories is empty. Any exception here is
            // swallowed so that the event is still raised.
            if (!isFileListPopulated)
            {
                try
                {
                    if (thecopyKeyOptions.Trim() != "/DIR")
                    {
                        fileCopyArg.totalFilestoProcess = sourceFiles.Count;
                        fileCopyArg.totalRemainingFilestoProcess = sourceFiles.Count;
                    }
                    if (sourceDirectories.Count > 0)
                        fileCopyArg.totalDirtoProcess = sourceDirectories.Count;
                    else if (processedDirectories.Count > 0)
                        fileCopyArg.totalDirtoProcess = processedDirectories.Count;
                }
                catch (Exception)
                {
                }
            }

            FileCopyProgress.Invoke(this, fileCopyArg);

            // Run history is written only when progress or status differs from the last written
            // pair, which avoids a write on every tick.
            if (lastProgress != fileCopyArg.progress || lastStatus != fileCopyArg.status)
            {
                lastProgress = fileCopyArg.progress;
                lastStatus = fileCopyArg.status;
                UpdateTaskRunHistory(lastProgress.ToString(), lastStatus, "0");
            }
        }

        private void ProgressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (progressLock)
            {
                try
                {
                    // The timer is disabled while reporting so ticks cannot pile up behind the
                    // lock, and the finally block re-enables it even after an exception.
                    aTimer.Enabled = false;
                    ReportProgress();
                }
                catch (Exception)
                {
                }
                finally
                {
                    aTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Block-copy bytes are forwarded to CopyProgressCallback as the transferred count, with
        /// totalFileSize 0, which that method ignores. Re-entering progressLock there does not
        /// deadlock because a C# lock is reentrant on the same thread. A failing file name is
        /// recorded once.
        /// </summary>
        private CopyFileCallbackAction BlockCopyProgressCallback(FileInfo file, long copiedBytes, long savedBytes, bool hasError)
        {
            lock (progressLock)
            {
                if (savedBytes != 0L)
                    fileCopyArg.totalBytesSavedinBlockCopy += savedBytes;

                if (copiedBytes > 0L)
                    CopyProgressCallback(file, null, null, 0L, copiedBytes);

                if (hasError && !filesNotCopiedInBlockCopy.Contains(file.FullName))
                    filesNotCopiedInBlockCopy.Add(file.FullName);

                // Copying continues only while a token source exists and has not been cancelled; a
                // null cts yields Cancel.
                if (cts != null && !cts.IsCancellationRequested)
                    return CopyFileCallbackAction.Continue;
                return CopyFileCallbackAction.Cancel;
            }
        }

        private CopyFileCallbackAction CopyProgressCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred)
        {
            FileOperation.FileProgressMatch closure = new FileOperation.FileProgressMatch();
            closure.source = source;

            lock (progressLock)
            {
                // FileProgressMatch carries the source file so IsSameFile can find this file's
                // entry in fileProgressList.
                FileProgress fileProgress = fileCopyArg.fileProgressList.Where(closure.IsSameFile).FirstOrDefault();

                long elapsedTicks = DateTime.Now.Ticks - fileProgress.copyStartTime.Ticks;
                long remainingTicks = 0L;
                // Per-file ETA is elapsed time per byte times bytes left. For example, 10 s for
                // 100 of 400 bytes gives 10/100*300 = 30 s, shown as "0 Hr:0 Min:30 Sec". Days are
                // not shown in per-file strings.
                if (totalBytesTransferred != 0L)
                    remainingTicks = (long)Math.Floor(elapsedTicks * 1d / totalBytesTransferred * (fileProgress.fileSize - totalBytesTransferred));
                TimeSpan span = TimeSpan.FromTicks(remainingTicks);
                string fileEta = string.Format("{0} Hr:{1} Min:{2} Sec", span.Hours, span.Minutes, span.Seconds);

                // totalBytesTransferred is cumulative for the file, so the difference from the
                // stored copiedBytes is the new amount since the last call. That delta is what
                // feeds both overall totals, which means callers must pass running totals, not
                // chunk sizes.
                long delta = totalBytesTransferred - fileProgress.copiedBytes;
                fileProgress.copiedBytes = totalBytesTransferred;
                fileProgress.progress = (int)Math.Floor(totalBytesTransferred * 1d / closure.source.Length * 100d);
                if (fileProgress.progress < 0)
                    fileProgress.progress = 0;
                fileProgress.remainingBytes = closure.source.Length - totalBytesTransferred;
                fileProgress.eta = fileEta;
                span = new TimeSpan(elapsedTicks);
                fileProgress.elapsedTime = string.Format("{0} Hr:{1} Min:{2} Sec", span.Hours, span.Minutes, span.Seconds);

                Interlocked.Add(ref fileCopyArg.totalParseSize, delta);
                Interlocked.Add(ref fileCopyArg.totalCopiedSize, delta);

                elapsedTicks = DateTime.Now.Ticks - fileCopyArg.startTime.Ticks;
                // The overall ETA uses the same ratio over the whole job, and a Day field is added
                // once the estimate reaches one day.
                if (fileCopyArg.totalParseSize != 0L)
                    remainingTicks = (long)Math.Floor(elapsedTicks * 1d / fileCopyArg.totalParseSize * (fileCopyArg.totalSize - fileCopyArg.totalParseSize));
                span = TimeSpan.FromTicks(remainingTicks);
                if (span.Days > 0)
                    fileCopyArg.eta = string.Format("{0} Day:{1} Hr:{2} Min:{3} Sec", span.Days, span.Hours, span.Minutes, span.Seconds);
                else
                    fileCopyArg.eta = string.Format("{0} Hr:{1} Min:{2} Sec", span.Hours, span.Minutes, span.Seconds);

                if (cts != null && !cts.IsCancellationRequested)
                    return CopyFileCallbackAction.Continue;
                return CopyFileCallbackAction.Cancel;
            }
        }
    }
}
