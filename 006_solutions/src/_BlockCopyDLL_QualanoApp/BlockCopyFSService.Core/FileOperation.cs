using System;
using System.Collections.Generic;
using System.Linq;
using BlockCopyRemotableObjects;
using VelveVioLongPath;
using BlockCopyEngine.Core;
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

        private void CopyFilesToDestination(string file, string[] copyingAttributes, string copyOption, string currentRunDirectoryName)
        {
            FileInfo fileInfo = null;
            try
            {
                //Make sure we aren't Canceled
                c6b91dc99c261ead8fbfaa78a02d236bf.CancellationToken.ThrowIfCancellationRequested();

                lock (c943b9e2b5476e4e68e4fd1bf39d3a6c5)
                {
                    lock (ca179ab6e8213cbc7de6b81250ab0cb62)
                    {
                        Interlocked.Increment(ref cac9c89a1ebed592412fb847f89a0bac3);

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

                        c634cdca03357436c0a10d5b21ba21869.fileProgressList.RemoveAll(delegate(FileProgress f)
                        {
                            return f.copyFinishTime <= fileProgress.copyStartTime && f.progress<100;
                        });

                        c634cdca03357436c0a10d5b21ba21869.fileProgressList.Add(fileProgress);
                    }
                }

                //Copy the file
                DirectoryInfo targetFileDirectory = CreateDirectoryOnTarget(fileInfo.DirectoryName, ca66c6d355e7785030f1e86a10db1ed06, cf8e3b67cedaaecfbe3978e16d9761984);

                var destinationFile = Path.Combine(targetFileDirectory.FullName, fileInfo.Name);

                bool fileNeedToCopy = false;
                if (copyOption.Trim() == "/COPYALL" || copyOption.Trim() == "/COPYCHANGES" || copyOption.Trim() == "/MIRROR")
                {
                    // Check if file exists.
                    if (copyOption.Trim() == "/COPYCHANGES" || copyOption.Trim() == "/MIRROR")
                    {
                        if (File.Exists(destinationFile))
                        {
                            fileNeedToCopy = fileInfo.Length != new FileInfo(destinationFile).Length;
                            if (!fileNeedToCopy)
                                fileNeedToCopy = File.GetLastWriteTime(fileInfo.FullName) != File.GetLastWriteTime(destinationFile);

                            if (fileNeedToCopy)
                                c809fb60290f0861f2719961f6be74a7b.WriteInfo("Attributes Length/Modified Date mismatch found for file " + fileInfo.FullName, false);
                        }
                        else
                        {
                            fileNeedToCopy = true;
                            c809fb60290f0861f2719961f6be74a7b.WriteInfo("File not found on target machine - " + fileInfo.FullName, false);
                        }
                    }
                    else
                        fileNeedToCopy = true;

                    if (!fileNeedToCopy && File.Exists(destinationFile))
                    {
                        if (copyingAttributes.Contains("SEC"))
                        {
                            CopySecurityAttributes(fileInfo.FullName, destinationFile);
                        }

                        if (copyingAttributes.Contains("DATE"))
                        {
                            CopyDateAttributes(destinationFile, fileInfo.FullName);
                        }
                    }

                    if (fileNeedToCopy)
                    {

                        //check if file exists in target and its locked
                        if (File.Exists(destinationFile) && IsFileLocked(destinationFile))
                        {
                            bool obtaintargetLogFileLock = false;
                            try
                            {
                                Monitor.Enter(ca25890f4b9729eaf1158cd139b71e96d, ref obtaintargetLogFileLock);
                                c809fb60290f0861f2719961f6be74a7b.WriteError("File not copied due to lock on target file " + destinationFile, false);
                                AddinList("_filesLockedOnTarget", ref c1c44625d2e738a79a968e28250042981, destinationFile);
                                Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoLockTarget);
                                Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);
                            }
                            finally
                            {
                                if (obtaintargetLogFileLock)
                                    Monitor.Exit(ca25890f4b9729eaf1158cd139b71e96d);
                            }

                            return;
                        }

                        try
                        {
                            try
                            {
                                if (!caf3f884a377cba4531a5c26e45580591 && File.Exists(destinationFile))
                                {
                                    new FileInfo(destinationFile).IsReadOnly = false;
                                    File.Delete(destinationFile);

                                }
                            }
                            catch (Exception ex)
                            {
                                c809fb60290f0861f2719961f6be74a7b.WriteError("Error in deleting file " + destinationFile, false);
                            }

                            c809fb60290f0861f2719961f6be74a7b.WriteInfo("Copying file " + fileInfo.FullName, false);

                            //Normal File Copy - it will also log
                            if (fileInfo.Length > c04b9a5cb868b4dc19c2ae45776a6a60e)
                                FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile), 
                                    CopyFileOptions.None, CopyProgress, CopyFileOptions.COPY_FILE_NO_BUFFERING, 
                                    caf3f884a377cba4531a5c26e45580591, cb9c3e931927c7f3e8a589b4baecfeb31, 
                                    c809fb60290f0861f2719961f6be74a7b, cc6c295bdd88561d6429e04ce83fe4bc0, c15ef2ff381159d64fe285b70aff2d1c9, c1f257a3696d0f34514478989cc4fb0f3, 
                                    new BlockCopyFileCallback(CopyFileProgress));
                            else
                                FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile),
                                    CopyFileOptions.None, CopyProgress,
                                    caf3f884a377cba4531a5c26e45580591, cb9c3e931927c7f3e8a589b4baecfeb31,
                                    c809fb60290f0861f2719961f6be74a7b, cc6c295bdd88561d6429e04ce83fe4bc0, c15ef2ff381159d64fe285b70aff2d1c9, c1f257a3696d0f34514478989cc4fb0f3,
                                    new BlockCopyFileCallback(CopyFileProgress));

                            Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedNormally);
                        }
                        catch (System.ComponentModel.Win32Exception Win32ex)
                        {
                            if (Win32ex is System.Net.Sockets.SocketException)
                            {
                                Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);
                                
                                if(!copyingAttributes.Contains("FL"))
                                    c809fb60290f0861f2719961f6be74a7b.WriteError("Socket Error - File not copied " + fileInfo.FullName, false);
                            }
                            else if (Win32ex.Message.ToUpper().Contains("THE PROCESS CANNOT ACCESS THE FILE BECAUSE IT IS BEING USED BY ANOTHER PROCESS")
                                || Win32ex.NativeErrorCode == c3c3492a8af24fcec92af147261c24a33
                                || Win32ex.NativeErrorCode == 5
                                || Win32ex.NativeErrorCode == c3b0fa0d3f981eb7f111db5bc724fca36)
                            {
                                if (!copyingAttributes.Contains("FL"))
                                {
                                    c809fb60290f0861f2719961f6be74a7b.WriteError("Error in Copying Locked file " + fileInfo.FullName, false);
                                    Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalLockedFilesFound);
                                }
                                else
                                {
                                    if (File.Exists(destinationFile))
                                    {
                                        new FileInfo(destinationFile).IsReadOnly = false;
                                        File.Delete(destinationFile);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is System.IO.IOException && caf3f884a377cba4531a5c26e45580591
                                && copyingAttributes.Contains("FL") && File.Exists(destinationFile))
                            {
                                new FileInfo(destinationFile).IsReadOnly = false;
                                File.Delete(destinationFile);
                            }
                            c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "Error in Copying file " + fileInfo.FullName);
                        }
                    }
                    else
                    {
                        Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesSkipped);
                        Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalSkippedSize, fileInfo.Length);
                        Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);
                    }

                    //Below condition - if file doesnt copy normally then try vShadow
                    if (fileNeedToCopy)
                    {
                        if (copyingAttributes.Contains("FL") && !File.Exists(destinationFile))
                        {
                            c809fb60290f0861f2719961f6be74a7b.WriteAlways("File was not copied with normal copy process so trying volume shadow copy for file "
                                + fileInfo.FullName, false);

                            CopyFileUsingVolumeShadowCopy(fileInfo.FullName, destinationFile, cbf3db9e46a734acc5a0bc1ceacc8e705);

                            if (c2acd412b3f9eef6db161a755c6f3f017.Contains(fileInfo.FullName) && File.Exists(destinationFile))
                            {
                                c2acd412b3f9eef6db161a755c6f3f017.Remove(fileInfo.FullName);
                            }
                        }
                        if (File.Exists(destinationFile))
                        {
                            if (!c2acd412b3f9eef6db161a755c6f3f017.Contains(fileInfo.FullName))
                            {
                                AddinList("_filesCopiedOnTarget", ref c5f1e0623ece97566e5ecf91c0cce4d75, fileInfo.FullName);
                                c809fb60290f0861f2719961f6be74a7b.WriteInfo("File was copied successfully " + fileInfo.FullName, false);
                            }

                            if (copyingAttributes.Contains("SEC"))
                            {
                                CopySecurityAttributes(fileInfo.FullName, destinationFile);
                            }

                            if (copyingAttributes.Contains("DATE"))
                            {
                                CopyDateAttributes(destinationFile, fileInfo.FullName);
                            }
                        }
                        else
                        {
                            c809fb60290f0861f2719961f6be74a7b.WriteError("File not copied " + fileInfo.FullName, false);
                            c7fe6b7ab7e160c8f736fdac39caea182.Add(fileInfo.FullName);
                            Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);
                        }
                    }
                }
                else if (copyOption.Trim() == "/MOVE")
                {
                    //check if file exists in target and its locked
                    if (File.Exists(destinationFile) && IsFileLocked(destinationFile))
                    {
                        bool obtaintargetLogFileLock = false;
                        try
                        {
                            Monitor.Enter(ca25890f4b9729eaf1158cd139b71e96d, ref obtaintargetLogFileLock);
                            c809fb60290f0861f2719961f6be74a7b.WriteError("File not copied due to lock on target file " + destinationFile, false);
                            AddinList("_filesLockedOnTarget", ref c1c44625d2e738a79a968e28250042981, destinationFile);
                            Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoLockTarget);
                            Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);
                        }
                        finally
                        {
                            if (obtaintargetLogFileLock)
                                Monitor.Exit(ca25890f4b9729eaf1158cd139b71e96d);
                        }

                        return;
                    }

                    try
                    {
                       if (File.Exists(destinationFile))
                        {
                            new FileInfo(destinationFile).IsReadOnly = false;
                            File.Delete(destinationFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        c809fb60290f0861f2719961f6be74a7b.WriteError("Error in deleting file " + destinationFile, false);
                    }

                    try
                    {
                        c809fb60290f0861f2719961f6be74a7b.WriteInfo("Copying file " + fileInfo.FullName, false);

                        //Normal File Copy - it will also log
                        if (fileInfo.Length > c04b9a5cb868b4dc19c2ae45776a6a60e)
                            FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile),
                                CopyFileOptions.None, CopyProgress, CopyFileOptions.COPY_FILE_NO_BUFFERING, caf3f884a377cba4531a5c26e45580591, 
                                cb9c3e931927c7f3e8a589b4baecfeb31, c809fb60290f0861f2719961f6be74a7b, cc6c295bdd88561d6429e04ce83fe4bc0, c15ef2ff381159d64fe285b70aff2d1c9, c1f257a3696d0f34514478989cc4fb0f3,
                                new BlockCopyFileCallback(CopyFileProgress));
                        else
                            FileUtilities.CopyFile(fileInfo, new FileInfo(destinationFile),
                                CopyFileOptions.None, CopyProgress, caf3f884a377cba4531a5c26e45580591,
                                cb9c3e931927c7f3e8a589b4baecfeb31, c809fb60290f0861f2719961f6be74a7b, cc6c295bdd88561d6429e04ce83fe4bc0, c15ef2ff381159d64fe285b70aff2d1c9, c1f257a3696d0f34514478989cc4fb0f3,
                                new BlockCopyFileCallback(CopyFileProgress));
                        Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedNormally);

                    }
                    catch (Win32Exception Win32ex)
                    {
                        if (Win32ex.Message.ToUpper().Contains("THE PROCESS CANNOT ACCESS THE FILE BECAUSE IT IS BEING USED BY ANOTHER PROCESS")
                                || Win32ex.NativeErrorCode == c3c3492a8af24fcec92af147261c24a33
                                || Win32ex.NativeErrorCode == 5
                                || Win32ex.NativeErrorCode == c3b0fa0d3f981eb7f111db5bc724fca36)
                        {
                            if (!copyingAttributes.Contains("FL"))
                            {
                                c809fb60290f0861f2719961f6be74a7b.WriteError("Error in Copying Locked file " + fileInfo.FullName, false);
                                Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalLockedFilesFound);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "Error in Copying file " + fileInfo.FullName);

                    }

                    if (copyingAttributes.Contains("FL") && !File.Exists(destinationFile))
                    {
                        c809fb60290f0861f2719961f6be74a7b.WriteAlways("File was not copied with normal copy process so trying volume shadow copy for file "
                            + fileInfo.FullName, false);

                        CopyFileUsingVolumeShadowCopy(fileInfo.FullName, destinationFile, currentRunDirectoryName);
                    }

                    if (File.Exists(destinationFile))
                    {
                        if (!c2acd412b3f9eef6db161a755c6f3f017.Contains(fileInfo.FullName))
                        {
                            AddinList("_filesCopiedOnTarget", ref c5f1e0623ece97566e5ecf91c0cce4d75, fileInfo.FullName);
                            c809fb60290f0861f2719961f6be74a7b.WriteInfo("File was copied successfully " + fileInfo.FullName, false);
                        }

                        if (copyingAttributes.Contains("SEC"))
                        {
                            CopySecurityAttributes(fileInfo.FullName, destinationFile);
                        }

                        if (copyingAttributes.Contains("DATE"))
                        {
                            CopyDateAttributes(destinationFile, fileInfo.FullName);
                        }

                        if (File.Exists(fileInfo.FullName))
                        {
                            cd97cbdb271f0e11f0f887114c9f2461b.Add(fileInfo.FullName);
                        }
                    }
                    else
                    {
                        c809fb60290f0861f2719961f6be74a7b.WriteError("File not moved " + fileInfo.FullName, false);
                        c7fe6b7ab7e160c8f736fdac39caea182.Add(fileInfo.FullName);
                        Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);
                    }
                }
            }
            catch (System.IO.PathTooLongException ptle)
            {
                if (fileInfo != null && !c7fe6b7ab7e160c8f736fdac39caea182.Contains(fileInfo.FullName))
                {
                    c7fe6b7ab7e160c8f736fdac39caea182.Add(fileInfo.FullName);
                    Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (!File.Exists(fileInfo.FullName))
                    {
                        if (!cdc4fe448518da9517efb95eaa9e63d3b.Contains(fileInfo.FullName))
                        {
                            cdc4fe448518da9517efb95eaa9e63d3b.Add(fileInfo.FullName);
                        }
                    }
                    else
                    {
                        if (fileInfo != null && !c7fe6b7ab7e160c8f736fdac39caea182.Contains(fileInfo.FullName) && File.Exists(fileInfo.FullName))
                        {
                            if (!c2acd412b3f9eef6db161a755c6f3f017.Contains(fileInfo.FullName))
                                c7fe6b7ab7e160c8f736fdac39caea182.Add(fileInfo.FullName);

                            Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fileInfo.Length);

                            c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "");
                        }
                    }
                }
                catch (Exception innerEx)
                {
                    c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "");
                }

            }
            finally
            {
                FlushLoggedDataToFile();

                bool obtainLogFileLock = false;

                try
                {
                    Monitor.Enter(ca25890f4b9729eaf1158cd139b71e96d, ref obtainLogFileLock);

                    c634cdca03357436c0a10d5b21ba21869.lastFileProcessed = file;
                    c634cdca03357436c0a10d5b21ba21869.totalRemainingFilestoProcess = Interlocked.Read(ref c634cdca03357436c0a10d5b21ba21869.totalRemainingFilestoProcess) - 1;
                    c634cdca03357436c0a10d5b21ba21869.totalProcessedFiles = Interlocked.Read(ref c634cdca03357436c0a10d5b21ba21869.totalFilestoProcess) - Interlocked.Read(ref c634cdca03357436c0a10d5b21ba21869.totalRemainingFilestoProcess);
                    if (c7fe6b7ab7e160c8f736fdac39caea182 != null)

                        c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoError = c7fe6b7ab7e160c8f736fdac39caea182.Count;

                    if (c1c44625d2e738a79a968e28250042981 != null)
                        c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoLockTarget = c7469593a8c955ea8ce7aa6a377063838;

                    if (c2acd412b3f9eef6db161a755c6f3f017 != null)
                        c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoErrorinBlockCopy = c2acd412b3f9eef6db161a755c6f3f017.Count;

                    if (c5f1e0623ece97566e5ecf91c0cce4d75 != null)
                        c634cdca03357436c0a10d5b21ba21869.totalFilesCopied = cb6108c565e32509fdb57a2a4f580ffe6;

                    if (cdc4fe448518da9517efb95eaa9e63d3b != null)
                        c634cdca03357436c0a10d5b21ba21869.totalSourceFilesDeletedinMidofOperation = cdc4fe448518da9517efb95eaa9e63d3b.Count;

                    if (c11fe8534ca9484e46fe8b6720576ada1 != null)
                        c634cdca03357436c0a10d5b21ba21869.totalSourceDirDeletedinMidofOperation = c11fe8534ca9484e46fe8b6720576ada1.Count;

                    if (c6d0909f89ae7655498fdf1e97acfaf88 != null)
                        c634cdca03357436c0a10d5b21ba21869.totalDirectoriesNotDiscovered = c6d0909f89ae7655498fdf1e97acfaf88.Count;

                    lock (ca179ab6e8213cbc7de6b81250ab0cb62)
                    {
                        FileProgress fileProgress = c634cdca03357436c0a10d5b21ba21869.fileProgressList.Where(delegate(FileProgress f)
                        {
                            return (f.fileSize==0?f.progress == 0 : f.progress>0)
                                && f.copyFinishTime.Date < new DateTime(2000, 01, 01);

                        }).FirstOrDefault();

                        if (fileProgress != null)
                        {

                            fileProgress.progress = 100;
                            fileProgress.copyFinishTime = DateTime.Now;
                            fileProgress.remainingBytes = 0;
                            fileProgress.status = "Complete";

                        }
                        CheckLogDescriptorsOnThisClass();
                    }

                    Interlocked.Decrement(ref cac9c89a1ebed592412fb847f89a0bac3);
                }
                finally
                {
                    if (obtainLogFileLock)
                        Monitor.Exit(ca25890f4b9729eaf1158cd139b71e96d);
                }
            }
        }
        #endregion
    }
}
