/*
 * Creates, mirrors and fills a destination directory tree from a source tree, with both roots held
 * in instance fields. CreateDirPath maps each collected source directory to a destination path and
 * builds it through CreateDirectory, which first creates missing parents by recursion and counts
 * created and skipped directories with Interlocked. SyncDirPath does the reverse for the mirror
 * option, deleting destination directories whose source counterpart no longer exists and recording
 * each result in the synced or not-synced lists. CopyFiles then hands every source file to
 * CopyFilesToDestination on parallel workers, sharing one options object that carries the
 * cancellation token.
 */
namespace MelneRia
{
    using VelveVio.BlockCopyEngine;
    using VelveVio.Common;
    using VelveVio.DAL;
    using VelveVioLongPath;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using FileAttributes = System.IO.FileAttributes;

    public partial class FileOperation
    {
        private void SyncDirPath()
        {
            List<DirectoryInfo> destinationDirectories = new List<DirectoryInfo>();
            try
            {
                this.logInfo.WriteAlways("Syncing directories for MIRROR option, so following additional directories will be remove from destination ", false);
                // The destination listing is copied through ConvertDirectory into a separate list
                // before any directory is deleted.
                List<DirectoryInfo> foundDirectories = this.GetSubDirectories(this.thedestainationDir, false);
                if ((foundDirectories != null) && (foundDirectories.Count > 0))
                {
                    destinationDirectories.AddRange(foundDirectories.ConvertAll<DirectoryInfo>(new Converter<DirectoryInfo, DirectoryInfo>(FileOperation.ConvertDirectory)));
                }
                string fullName = "";
                foreach (DirectoryInfo current in destinationDirectories)
                {
                    // Cancellation stops the loop between directories and does not undo deletions
                    // already made.
                    if (this.para.CancellationToken.IsCancellationRequested) break;
                    try
                    {
                        fullName = current.FullName;
                        // The DirectoryInfo returned for this destination path, with the roots
                        // passed in destination-then-source order, is checked as the matching
                        // source directory.
                        DirectoryInfo srcDir = this.FindValidTempInntermediateRoot(current.FullName, this.thedestainationDir, this.thesourceDir);
                        // Checking that the destination still exists matters because Delete is
                        // recursive. If a parent is deleted before its child comes up, the child
                        // fails this check, so it is neither deleted again nor recorded.
                        if (!Directory.Exists(srcDir.FullName) && Directory.Exists(fullName))
                        {
                            // Resetting attributes to Normal clears flags such as ReadOnly on this
                            // directory only, not on its contents, before the recursive delete.
                            current.Attributes = FileAttributes.Normal;
                            current.Delete(true);
                            this.WriteTolist("_dirsSyncOnTarget", ref this.directoriesSyncedOnTarget, fullName);
                        }
                    }
                    catch (Exception exception)
                    {
                        this.logInfo.WriteError(exception, "Error in Sync directory " + fullName);
                        this.WriteTolist("_dirsNotSyncOnTarget", ref this.directoriesNotSyncedOnTarget, fullName);
                    }
                }
            }
            catch (Exception exception)
            {
                this.logInfo.WriteError(exception, "Error in Sync directory " + this.thedestainationDir);
            }
        }

        private void CreateDirPath()
        {
            string path = "";
            try
            {
                foreach (DirectoryInfo current in this.sourceDirectories)
                {
                    if (this.para.CancellationToken.IsCancellationRequested) break;
                    // Here the roots are passed in source-then-destination order, so the source
                    // path becomes its destination counterpart.
                    DirectoryInfo destDir = this.FindValidTempInntermediateRoot(current.FullName, this.thesourceDir, this.thedestainationDir);
                    try
                    {
                        this.CreateDirectory(destDir, true);
                    }
                    catch (Exception exception)
                    {
                        this.logInfo.WriteError(exception, "Error in creating directory " + destDir.FullName);
                    }
                }
            }
            catch (Exception exception)
            {
                this.logInfo.WriteError(exception, "Error in creating directory " + Path.Combine(this.thedestainationDir, path));
            }
        }

        private void CreateDirectory(DirectoryInfo dir, bool countStats = true)
        {
            // A parent whose name is exactly "UNC" ends the recursion, so the walk never tries to
            // create that path segment.
            if ((dir.Parent != null) && (dir.Parent.ToString() != "UNC") && !dir.Parent.Exists)
            {
                this.CreateDirectory(dir.Parent, true);
            }
            // A drive or share root is never created, and like an existing directory it counts as
            // skipped. For example, if C:\a already exists and C:\a\b\c is requested, the
            // recursion adds 1 to skipped for C:\a, then 2 to created for C:\a\b and C:\a\b\c.
            if ((dir.FullName != dir.Root.ToString()) && !Directory.Exists(dir.FullName))
            {
                Directory.CreateDirectory(dir.FullName);
                StaticObjects.GetLastError();
                if (countStats)
                {
                    Interlocked.Increment(ref this.fileCopyArg.totalDirCreated);
                }
            }
            else if (countStats)
            {
                Interlocked.Increment(ref this.fileCopyArg.totalDirCreationSkipped);
            }
        }

        /// <summary>
        /// Works like CreateDirectory, except that a failed creation is swallowed.
        /// </summary>
        private void CreateDirectoryIgnoreErrors(DirectoryInfo dir, bool countStats = true)
        {
            if ((dir.Parent != null) && (dir.Parent.ToString() != "UNC") && !dir.Parent.Exists)
            {
                this.CreateDirectoryIgnoreErrors(dir.Parent, true);
            }
            if ((dir.FullName != dir.Root.ToString()) && !Directory.Exists(dir.FullName))
            {
                try
                {
                    Directory.CreateDirectory(dir.FullName);
                }
                catch (Exception)
                {
                    // A failed create counts as neither created nor skipped.
                    countStats = false;
                }
                StaticObjects.GetLastError();
                if (countStats)
                {
                    Interlocked.Increment(ref this.fileCopyArg.totalDirCreated);
                }
            }
            else if (countStats)
            {
                Interlocked.Increment(ref this.fileCopyArg.totalDirCreationSkipped);
            }
        }

        private void CopyFiles(string[] copyingAttributes, string copyOption)
        {
            try
            {
                this.logInfo.WriteAlways("Now Copying Files in destination directory on various threads", false);
                this.para.TaskScheduler = null;
                // Each worker runs CopyFilesToDestination for one file. The shared options object
                // carries both this limit and the cancellation token that the directory loops also
                // check.
                this.para.MaxDegreeOfParallelism = Convert.ToInt32(this.thenumberofThreadAllowed);
                Parallel.ForEach<FileInfo>(this.sourceFiles, this.para, delegate (FileInfo file)
                {
                    this.CopyFilesToDestination(file.FullName, copyingAttributes, copyOption, this.openFileAgentName);
                });
                this.logInfo.WriteAlways("Copying Files completed on various threads", false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                this.logInfo.WriteError(exception, "");
            }
        }
    }
}
