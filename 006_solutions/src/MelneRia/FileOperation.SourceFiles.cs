/*
 * Builds the source listing for a copy run. getDirecototriesInfo collects the sorted source
 * directories and, unless the key options are "/DIR", lists the top-level files of the root and of
 * each directory in parallel into sourceFiles. The exclude, include and keep-listed-folders steps
 * narrow sourceFiles by full-path or directory matches. populateFileProcessStatus then writes the
 * file and directory totals into fileCopyArg and sets isFileListPopulated. getFileSize adds to
 * fileCopyArg.totalSize and records files that no longer exist in sourceFilesDeleted, which
 * populateFileProcessStatus can drop from the list; listLock guards these shared updates from
 * parallel workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using VelveVioLongPath;


namespace MelneRia
	{
	public partial class FileOperation
	{
        private void getDirecototriesInfo(bool ForDestintion)
        {
            logInfo.WriteAlways("Getting all directories of source folder " + thesourceDir, false);
            // Recursive listing of the source tree; the root itself is handled separately below,
            // because its files are read directly from thesourceDir.
            sourceDirectories = GetSubDirectories(thesourceDir, true);
            processedDirectories.Clear();

            if (sourceDirectories == null)
                sourceDirectories = new List<DirectoryInfo>();
            else {
                // Null entries are dropped and the list is sorted by FullName, so later passes
                // walk directories in path order.
                sourceDirectories = sourceDirectories.Where(p => p != null).Distinct().Select(p => p).OrderBy(p => p.FullName).ToList();
                if (ForDestintion)
                {
                    // Each target entry comes from calling CreateSubdirectory on the source
                    // directory with its drive-stripped full path, so targetDirectories follows
                    // the order of sourceDirectories.
                    targetDirectories.AddRange(sourceDirectories.ConvertAll(p => p.CreateSubdirectory(LongPathCommon.RemoveDrive(p.FullName), false)));
                }
            }

            // With the "/DIR" option only directories are gathered and the file lists stay as they
            // are.
            if (thecopyKeyOptions.Trim() != "/DIR")
            {
                fileCopyArg.CurrentActivity = "Getting all files of source folder and sub folders";

                logInfo.WriteAlways("Getting all files of source folder and sub folders of " + thesourceDir, true);
                // Root files are added before the parallel pass, which only covers the
                // subdirectories in sourceDirectories.
                sourceFiles.AddRange(VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(thesourceDir, "*.*", SearchOption.TopDirectoryOnly)));

                try
                {
                    para.TaskScheduler = null;
                    para.MaxDegreeOfParallelism = Convert.ToInt32(thenumberofThreadAllowed);

                    // Cancellation ends the pass quietly; any other failure is logged and whatever
                    // files were already gathered are kept.
                    Parallel.ForEach(sourceDirectories, para, getFilesUnderEachFolders);
                }
                catch (OperationCanceledException)
                { }
                catch (ThreadAbortException)
                { }
                catch (Exception e)
                {
                    logInfo.WriteError(e, "");
                }
                logInfo.WriteAlways("Memory Usage Status : ", true);
            }
        }

        private void getFilesUnderEachFolders(DirectoryInfo FolderPath)
        {
            List<VelveVioLongPath.FileInfo> Files;
            try
            {
                // Each worker checks the shared token first, so directories that have not started
                // are skipped once cancellation is requested.
                para.CancellationToken.ThrowIfCancellationRequested();
                Files = VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(FolderPath.FullName, "*.*", SearchOption.TopDirectoryOnly));
                // sourceFiles is shared by all parallel workers, so the append must be done under
                // listLock.
                lock (listLock)
                {
                    sourceFiles.AddRange(Files);
                }
                Files.Clear();
            }
            catch (System.Security.SecurityException es)
            {
                // A folder that is denied is recorded in skippedSourceNodes and logged once, even
                // if it fails again.
                if (!skippedSourceNodes.Contains(FolderPath.FullName))
                {
                    skippedSourceNodes.Add(FolderPath.FullName);
                    logInfo.WriteError(es, "Access not provided to " + FolderPath.FullName);
                }
            }
            catch (System.IO.IOException ie)
            {

                logInfo.WriteError(ie, "");
            }
            catch (UnauthorizedAccessException ue)
            {
                if (!skippedSourceNodes.Contains(FolderPath.FullName))
                {
                    skippedSourceNodes.Add(FolderPath.FullName);
                    logInfo.WriteError(ue, "Access not provided to " + FolderPath.FullName);
                }
            }
        }



        private void populateFileProcessStatus(string[] Exclude, bool updatewithDirectoryCount)
        {
            if (updatewithDirectoryCount)
            {
                // Removes excluded directories and files recorded as deleted by getFileSize, then
                // re-sorts the directories by path.
                sourceDirectories = sourceDirectories.Where(p => !fileCopyArg.ExcludeDirectories.Contains(p.FullName)).Distinct().Select(p => p).OrderBy(p => p.FullName).ToList();
                sourceFiles = sourceFiles.Where(p => !sourceFilesDeleted.Contains(p.FullName)).Distinct().Select(p => p).ToList();
            }

            String regInfocheck = "";
            // When no registration information is returned, the list is cut to at most five files
            // per directory, kept in list order.
            if (VelveVio.Common.Encryption.GetRegistrationInformation(ref regInfocheck) == null)
            {
                List<VelveVioLongPath.FileInfo> filter = new List<VelveVioLongPath.FileInfo>();
                Hashtable h = new Hashtable();
                foreach (VelveVioLongPath.FileInfo fi in sourceFiles)
                {
                    // Counts are keyed by the upper-cased directory name, so "C:\a" and "c:\A"
                    // share one count; in a folder with seven files, the sixth and seventh are
                    // skipped.
                    if (h.ContainsKey(fi.DirectoryName.ToUpper()) && Convert.ToInt32(h[fi.DirectoryName.ToUpper()]) >= 5)
                        continue;
                    if (!h.ContainsKey(fi.DirectoryName.ToUpper()))
                        h.Add(fi.DirectoryName.ToUpper(), 1);
                    else
                        h[fi.DirectoryName.ToUpper()] = Convert.ToInt32(h[fi.DirectoryName.ToUpper()]) + 1;

                    filter.Add(fi);


                }
                sourceFiles = filter;
            }

            if (thecopyKeyOptions.Trim() != "/DIR")
            {
                fileCopyArg.totalFilestoProcess = sourceFiles.Count;
                fileCopyArg.totalRemainingFilestoProcess = sourceFiles.Count;
            }
            // The directory total is set in every mode, including "/DIR".
            fileCopyArg.totalDirtoProcess = (sourceDirectories.Count());

            isFileListPopulated = true;
        }

        private void keepFilesOfListedFolders(string[] Exclude)
        {
            if (sourceDirectories.Count > 0)
            {
                List<string> folders = sourceDirectories.Select(p => p.FullName).ToList();
                folders.Add(thesourceDir);
                // Keeps only files whose DirectoryName exactly equals a listed folder or the root;
                // the parallel join does not keep the original order.
                sourceFiles = sourceFiles.AsParallel().Join(folders.AsParallel(), p => p.DirectoryName, q => q, (p, q) => p).ToList();
            }
        }



        private void excludeFilesFromList(string[] Exclude)
        {
            
            // Each pattern is matched at the top level of the root and of every source directory;
            // one pattern with a root and two subdirectories makes three lookups.
            if (Exclude.Length > 0 && thecopyKeyOptions.Trim() != "/DIR")
            {
                logInfo.WriteAlways("Excluding files from source folder " + thesourceDir, false);

                List<VelveVioLongPath.FileInfo> exclude = new List<VelveVioLongPath.FileInfo>();
                foreach (string pattern in Exclude)
                {
                    exclude.AddRange(VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(new DirectoryInfo(thesourceDir).FullName, pattern, SearchOption.TopDirectoryOnly)));
                    foreach (VelveVioLongPath.DirectoryInfo folder in sourceDirectories)
                    {
                        exclude.AddRange(VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(folder.FullName, pattern, SearchOption.TopDirectoryOnly)));
                    }
                }
                if (exclude.Count > 0)
                {
                    List<string> excludeNames = exclude.Select(p => p.FullName).ToList();
                    // Matching is by exact full-path string, so a file is removed only if the
                    // pattern lookup returned the same path text.
                    sourceFiles = sourceFiles.Where(p => !excludeNames.Contains(p.FullName)).ToList();
                }
            }
        }


        
    

        private void includeFilesFromList(string[] InputPath , string[] Include )
        {
            // Uses the same per-folder pattern lookup as the exclude step, but keeps matches
            // instead of removing them.
            if (Include.Length > 0 && thecopyKeyOptions.Trim() != "/DIR")
            {
                logInfo.WriteAlways("Including files from source folder " + thesourceDir, false);
                List<VelveVioLongPath.FileInfo> include = new List<VelveVioLongPath.FileInfo>();
                foreach (string pattern in Include)
                {
                    include.AddRange(VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(new DirectoryInfo(thesourceDir).FullName, pattern, SearchOption.TopDirectoryOnly)));
                    foreach (VelveVioLongPath.DirectoryInfo folder in sourceDirectories)
                    {
                        include.AddRange(VerifyFilesWithSystemFile(VelveVioLongPath.Directory.GetFiles(folder.FullName, pattern, SearchOption.TopDirectoryOnly)));
                    }
                }
                if (Include.Length > 0)
                {
                    List<string> includeNames = include.Select(p => p.FullName).ToList();
                    sourceFiles = sourceFiles.Where(p => includeNames.Contains(p.FullName)).ToList();
                }
                // Directories are narrowed to those still holding a kept file; if no file matched,
                // sourceDirectories is left unchanged.
                if (sourceFiles.Count > 0)
                {
                    List<string> fileFolders = sourceFiles.Select(p => p.DirectoryName).ToList();
                    sourceDirectories = sourceDirectories.Where(p => fileFolders.Contains(p.FullName)).ToList();
                }
            }

        }


        /// <summary>
        /// Can run from several threads at once, which is why both branches update shared state
        /// only under listLock.
        /// </summary>
        private void getFileSize(string FilePath)
        {
            
            if (File.Exists(FilePath))
            {
                long len = new FileInfo(FilePath).Length;
                lock (listLock)
                {
                    fileCopyArg.totalSize += len;
                }
            }
            else {
                lock (listLock) {
                    // A file that has gone since listing is recorded here so
                    // populateFileProcessStatus can drop it from sourceFiles.
                    sourceFilesDeleted.Add(FilePath);
                }
            }
        }
        
	}//end Class
}//end namespace
