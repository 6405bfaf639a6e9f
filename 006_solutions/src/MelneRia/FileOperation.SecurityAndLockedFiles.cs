/*
 * Copies a file's attribute, encryption and compression state and its NTFS owner and explicit
 * access rules from a source to a destination. It also lists directory trees while skipping
 * reparse points, and copies files that are held open by falling back to an external program. The
 * two GetSubDirectories overloads and GetSub_Directories all fill the shared processedDirectories
 * list and the skippedSourceNodes set, and parallel workers guard the list with listLock.
 * CopyLockedFile serialises its fallback through a process-wide monitor and a named global mutex.
 * ProcessSingleSecurityFile always finishes by calling RevokeAceFromFile on the target.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO.Compression;
using VelveVioLongPath;
using FileAttributes = System.IO.FileAttributes;
using System.Security.Cryptography;
using System.Threading;
using System.ServiceProcess;
using System.Management;
using VelveVio.Common;
using System.Security.Principal;
using System.Security.AccessControl;
using VelveVio.DAL;
using System.Runtime.Remoting;
using BlockCopyRemotableObjects;
using VelveVio.BlockCopyEngine;
using log4net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Linq;

namespace MelneRia
{
    public partial class FileOperation
    {
        #region Security
        /// <summary>
        /// Despite its name, this copies attribute flags rather than ACLs. All removal steps
        /// (decrypt, uncompress) run before all adding steps (encrypt, compress), because NTFS
        /// cannot hold a file both encrypted and compressed.
        /// </summary>
        private void CopySecurity(string sourcePath, string destinationPath)
        {
            // The source attributes are read once and used as the reference for every later
            // comparison.
            FileAttributes sourceAttributes = new FileInfo(sourcePath).Attributes;
            // Clearing every destination flag first means any flag the source lacks does not
            // survive the SetAttributes call below.
            new VelveVioLongPath.FileInfo(destinationPath).Attributes = 0;
            VelveVioLongPath.File.SetAttributes(destinationPath, sourceAttributes);

            // This is read back after the copy, so it shows whether the source's read-only flag
            // came across. That flag is lifted so that Decrypt, Encrypt and the read-write opens
            // below can succeed.
            bool wasReadOnly = (VelveVioLongPath.File.GetAttributes(destinationPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
            if (wasReadOnly)
                new VelveVioLongPath.FileInfo(destinationPath).IsReadOnly = false;

            FileAttributes source = sourceAttributes;
            FileAttributes destAttributes = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            if ((source & FileAttributes.Encrypted) != FileAttributes.Encrypted && (destAttributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
            {
                new VelveVioLongPath.File().Decrypt(destinationPath);
                // Attributes are re-read after each change so the next check sees the file's
                // current state, not the pre-change snapshot.
                destAttributes = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }
            if ((source & FileAttributes.Compressed) != FileAttributes.Compressed && (destAttributes & FileAttributes.Compressed) == FileAttributes.Compressed)
            {
                int rf = 0;
                // The destination is opened with FileShare.None, so no other handle can have the
                // file open while its compression state is switched off through
                // FSCTL_SET_COMPRESSION.
                using (System.IO.FileStream fs = VelveVioLongPath.File.Open(destinationPath, VelveVioLongPath.FileMode.Open, VelveVioLongPath.FileAccess.ReadWrite, VelveVioLongPath.FileShare.None))
                {
                    rf = StaticObjects.DeviceIoControl(fs.SafeFileHandle,
                        StaticObjects.FSCTL_SET_COMPRESSION,
                        ref StaticObjects.COMPRESSION_FORMAT_NONE,
                        2, IntPtr.Zero, 0, ref rf, IntPtr.Zero);
                }
                destAttributes = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }

            if ((source & FileAttributes.Encrypted) == FileAttributes.Encrypted && (destAttributes & FileAttributes.Encrypted) != FileAttributes.Encrypted)
            {
                // Encryption is applied only after any compression has been removed above, since
                // the two states exclude each other.
                new VelveVioLongPath.File().Encrypt(destinationPath);
                destAttributes = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }
            if ((source & FileAttributes.Compressed) == FileAttributes.Compressed && (destAttributes & FileAttributes.Compressed) != FileAttributes.Compressed)
            {
                int rf = 0;
                using (System.IO.FileStream fs = VelveVioLongPath.File.Open(destinationPath, VelveVioLongPath.FileMode.Open, VelveVioLongPath.FileAccess.ReadWrite, VelveVioLongPath.FileShare.None))
                {
                    rf = StaticObjects.DeviceIoControl(fs.SafeFileHandle,
                        StaticObjects.FSCTL_SET_COMPRESSION,
                        ref StaticObjects.COMPRESSION_FORMAT_DEFAULT,
                        2, IntPtr.Zero, 0, ref rf, IntPtr.Zero);
                }
                destAttributes = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }

            // This restores the read-only flag that was lifted before the encryption and
            // compression changes.
            if (wasReadOnly)
                new VelveVioLongPath.FileInfo(destinationPath).IsReadOnly = true;
            destAttributes = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
        }
        #endregion

        /// <summary>
        /// Resets the shared processedDirectories list and seeds it with the root's immediate
        /// children that are not reparse points. It then walks each child in parallel through
        /// GetSub_Directories. The root itself is never in the result, and directories that could
        /// not be listed are removed during the walk. On cancellation or thread abort, the partial
        /// list is returned without logging.
        /// </summary>
        private List<DirectoryInfo> GetSubDirectories(string path, bool includeFiles)
        {
            processedDirectories.Clear();

            DirectoryInfo rootDirInfo = new DirectoryInfo(path);
            // This listing is outside the try block, so an error reading the root itself
            // propagates to the caller.
            processedDirectories.AddRange(rootDirInfo.GetDirectories().Where(d => ((uint)d.Attributes & Constants.FILE_ATTRIBUTE_REPARSE_POINT) == 0));

            try
            {
                // A null TaskScheduler selects the default scheduler. para also carries the
                // cancellation token that GetSub_Directories checks.
                this.para.TaskScheduler = null;
                 this.para.MaxDegreeOfParallelism = Convert.ToInt32(this.thenumberofThreadAllowed);
                 // ToArray takes a snapshot because the workers append to processedDirectories
                 // while this loop runs, and enumerating a List that is being changed would throw.
                 System.Threading.Tasks.Parallel.ForEach(processedDirectories.ToArray(), para, new Action<DirectoryInfo>((subDir) =>
                {
                    if (((uint)subDir.Attributes & Constants.FILE_ATTRIBUTE_REPARSE_POINT) == 0)
                        GetSub_Directories(subDir.FullName, includeFiles);
                }));

            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                this.logInfo.WriteError(ex, "");
            }

            

            // Fresh DirectoryInfo objects are built from each FullName, so the caller does not
            // receive the instances held in the shared list.
            return processedDirectories.ConvertAll(a =>new DirectoryInfo(a.FullName));
        }

        /// <summary>
        /// Recursive worker: it adds a directory's non-reparse children to the shared list and then
        /// recurses into them in parallel. includeFiles only decides whether an access-denied path
        /// is recorded in skippedSourceNodes and logged.
        /// </summary>
        private void GetSub_Directories(string path, bool includeFiles)
        {
            // This check is outside the try block, so a cancellation raised here is not logged by
            // this call's catch handler.
            this.para.CancellationToken.ThrowIfCancellationRequested();

            DirectoryInfo rootDirInfo = null;
            try
            {
                rootDirInfo = new DirectoryInfo(path);

                DirectoryInfo[] subDirInfos = rootDirInfo.GetDirectories().Where(d => ((uint)d.Attributes & Constants.FILE_ATTRIBUTE_REPARSE_POINT) == 0).ToArray();
                // The lock is needed because sibling workers at every depth append to the same
                // list at the same time.
                lock (listLock) processedDirectories.AddRange(subDirInfos);
                // A new ParallelOptions is built at each level with the same thread cap but
                // without para's cancellation token, so each nested loop gets its own limit.
                ParallelOptions po = new ParallelOptions();
                po.MaxDegreeOfParallelism =Convert.ToInt32(this.thenumberofThreadAllowed);
                System.Threading.Tasks.Parallel.ForEach(subDirInfos, po, (subDir, state) =>
                {
                    GetSub_Directories(subDir.FullName, includeFiles);
                });
            }
            catch (Exception ex)
            {
                // Access-denied errors are recognised either by exception type or by message text,
                // and all other errors are only logged.
                if (!(ex is System.UnauthorizedAccessException || ex is System.Security.SecurityException || ex.Message.Contains("Access is denied : ")))
                    this.logInfo.WriteError(ex, "");
                else
                {
                    // For example, if listing C:\a\b is denied, b was already added by its
                    // parent's call. Here its path is recorded once and b is removed again so it
                    // is not returned.
                    if (includeFiles && !skippedSourceNodes.Contains(path))
                    {
                        skippedSourceNodes.Add(path);
                        this.logInfo.WriteError(ex,"Access not provided to " + path);
                    }
                    lock (listLock)
                    {
                        if (processedDirectories.Count > 0)
                            processedDirectories.RemoveAll(a => a.FullName == rootDirInfo.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Sequential recursive walk that collects directories whose lower-cased name matches the
        /// regex. It recurses into every non-reparse child whether or not that child matched, so
        /// matching descendants of non-matching folders are still found.
        /// </summary>
        private List<DirectoryInfo> GetSubDirectories(string path, string regex, Boolean addFirst)
        {
            DirectoryInfo rootDirInfo = new DirectoryInfo(path);
            Regex re = new Regex(regex, RegexOptions.IgnoreCase);
            // Only the top-level call passes true to start a new list, and recursive calls pass
            // false so they append to the same list, which is also the return value.
            if (addFirst)
                processedDirectories = new List<DirectoryInfo>();
            try
            {
                DirectoryInfo[] subDirInfos = rootDirInfo.GetDirectories();

                for (int i = 0; i < subDirInfos.Length; i++)
                {
                    DirectoryInfo subDir = subDirInfos[i];
                    if (((int)subDir.Attributes & FILE_ATTRIBUTE_REPARSE_POINT) != 0) continue;

                    if (re.IsMatch(subDir.Name.ToLower()))
                    {
                        processedDirectories.Add(subDir);
                    }
                    GetSubDirectories(subDir.FullName, regex, false);
                }
            }
            catch (Exception ex)
            {
                if (!(ex is System.UnauthorizedAccessException || ex is System.Security.SecurityException || ex.Message.Contains("Access is denied : ")))
                    this.logInfo.WriteError(ex, "");
                else
                {
                    // Unlike the parallel walk, this one records and logs every access-denied
                    // path, with no includeFiles condition.
                    if (!skippedSourceNodes.Contains(path))
                    {
                        skippedSourceNodes.Add(path);
                        this.logInfo.WriteError(ex, "Access not provided to " + path);
                    }
                    if (processedDirectories.Count > 0)
                        processedDirectories.RemoveAll(a => a.FullName == rootDirInfo.FullName);
                }
            }

            return processedDirectories;
        }

         #region CopyLockedFile
        /// <summary>
        /// Does nothing if the destination already exists. Otherwise it tries a normal block copy
        /// first. If that fails with a sharing, lock or native 5 error, it runs an external program
        /// to copy the file. Success is judged only by whether the destination exists afterwards,
        /// and that result drives the copy counters in fileCopyArg.
        /// </summary>
        private void CopyLockedFile(string sourcePath, string destinationPath, string openFileExePath)
        {
            string errMsg = "";
            FileInfo fiSource = new FileInfo(sourcePath);
            FileInfo fiTarget = new FileInfo(destinationPath);

            if(!fiTarget.Exists)
            {
                try
                {
                    //Copy the locked file
                    FileUtilities.CopyFile(new FileInfo(sourcePath), new FileInfo(destinationPath), false, remoteBlockCopyObject, logInfo, minBlockSize, useCompression, useEncryption, new BlockCopyFileCallback(BlockCopyProgressCallback));
                    if (File.Exists(destinationPath)) Interlocked.Increment(ref fileCopyArg.totalFilesCopiedNormally);
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    // Any other Win32 error is logged and the method returns without trying the
                    // external program.
                    if (e.NativeErrorCode == ERROR_SHARING_VIOLATION || e.NativeErrorCode == 5 || e.NativeErrorCode == ERROR_LOCK_VIOLATION)
                    {
                        logInfo.WriteAlways(e.Message + ". Invoking open file agent for copy file " + sourcePath,false);
                        Interlocked.Increment(ref fileCopyArg.totalLockedFilesFound);

                        // The monitor serialises locked-file copies within this process, and the
                        // named Global mutex below extends that to other processes as well.
                        bool lockTaken = false;
                            try
                            {
                                System.Threading.Monitor.Enter(StaticObjects._lockLockedFileObj, ref lockTaken);

                                // With an empty path, no external copy is attempted, so the
                                // existence check below fails and the error branch logs it.
                                if (openFileExePath.Length > 0)
                                {
                                    using (Mutex mut = new Mutex(false, @"Global\GSRichCopy360LockFile"))
                                    try
                                    {
                                        try
                                        {
                                            // An AbandonedMutexException means another owner
                                            // exited while holding the mutex. Ownership still
                                            // passes to this thread, so the catch below runs the
                                            // same copy.
                                            bool waitOne = mut.WaitOne();
                                            // The program path gets ".dll" appended and receives
                                            // the source folder, target folder and file name, each
                                            // quoted so that paths with spaces stay single
                                            // arguments. Its error text is returned in errMsg.
                                            ExecuteProcess(openFileExePath + ".dll", "\"" + fiSource.DirectoryName + "\" \"" + fiTarget.DirectoryName + "\" \"" + fiSource.Name + "\"", Environment.CurrentDirectory, 0, out errMsg);
                                        }
                                        catch (AbandonedMutexException)
                                        {
                                            ExecuteProcess(openFileExePath + ".dll", "\"" + fiSource.DirectoryName + "\" \"" + fiTarget.DirectoryName + "\" \"" + fiSource.Name + "\"", Environment.CurrentDirectory, 0, out errMsg);
                                        }
                                        catch (Exception ex)
                                        {
                                            logInfo.WriteError(ex);
                                        }
                                    }
                                    finally
                                    {
                                        mut.ReleaseMutex();
                                    }
                                }
                            }
                            finally
                            {
                                if (lockTaken) Monitor.Exit(StaticObjects._lockLockedFileObj);
                            }

                            // A new FileInfo is created because FileInfo caches its state, so the
                            // earlier instance would still report that the file does not exist.
                            fiTarget = new FileInfo(destinationPath);
                            if (fiTarget.Exists)
                            {
                                Interlocked.Increment(ref fileCopyArg.totalFilesCopiedLocked);
                                // The source length is added to both the parsed and the copied
                                // totals, so a locked file counts toward both sizes.
                                Interlocked.Add(ref fileCopyArg.totalParseSize, fiSource.Length);
                                Interlocked.Add(ref fileCopyArg.totalCopiedSize, fiSource.Length);
                            }
                            else
                            {
                                // errMsg is the external program's output. An "Access is denied"
                                // result adds a hint about encryption by another user.
                                if (errMsg.Contains("Access is denied"))
                                {
                                    logInfo.WriteError("VSS Error in copying locked file " + sourcePath + " Error : " + errMsg + Environment.NewLine + "Reason: Please check whether file is encrypted with some other user other than currently login user.", false);
                                }
                                else
                                    logInfo.WriteError("VSS Error in copying locked file " + sourcePath + " Error : " + errMsg, false);
                            }

                    }
                    else
                    {
                        logInfo.WriteError(e.Message + ". Error in CheckStateFile for copy file " + sourcePath, false);
                        return;
                    }
                }
                catch (System.Exception ex2)
                {
                    // errMsg is still empty here unless the exception came after the external
                    // program had run.
                    logInfo.WriteError(ex2, "Locked file copy Error in " + sourcePath + Environment.NewLine + errMsg);
                }
            }
        }
        #endregion CopyLockedFile

        #region Copysecurity files

        /// <summary>
        /// Makes the target's explicit access rules and owner match the source's, and skips paths
        /// over 260 characters or files that are missing. Explicit target rules are removed, the
        /// owner is aligned, and the source's explicit rules are added. The combined security
        /// object is then written once. Inheritance is re-checked afterwards even if the copy
        /// failed.
        /// </summary>
        private void ProcessSingleSecurityFile(string sourcePath, string targetFile)
        {
            string err = string.Empty;
            try
            {
                if (sourcePath.Length > 260 || targetFile.Length > 260) return;
                if (!System.IO.File.Exists(sourcePath) || !System.IO.File.Exists(targetFile)) return;
                var fileSecurity = System.IO.File.GetAccessControl(sourcePath);
                var targetFileSecurity = System.IO.File.GetAccessControl(targetFile);

                //First remove all explicit access rules from target file
                var trules = targetFileSecurity.GetAccessRules(true, true, typeof(NTAccount));
                // Only explicit rules are removed; inherited ones come from the target's parent
                // and are kept.
                foreach (FileSystemAccessRule rule in trules)
                {
                    if (!rule.IsInherited)
                    {
                        // Each rule is rebuilt from its identity, inheritance, propagation and
                        // type, with its rights passed through
                        // GenericRight.MapGenericRightsToFileSystemRights before being removed.
                        FileSystemAccessRule fsa = new FileSystemAccessRule(rule.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(rule.FileSystemRights), rule.InheritanceFlags, rule.PropagationFlags, rule.AccessControlType);
                        targetFileSecurity.RemoveAccessRule(fsa);
                    }
                }


                try
                {
                    // Owners are compared by account name, and the owner is changed only when the
                    // names differ.
                    if (fileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)).Value != targetFileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)).Value)
                    {
                        // ownerSecurity holds only the owner, so this write changes the owner
                        // alone, between pv.Enable() and Privilege.GetCurrentPrivilege.
                        // targetFileSecurity also gets the owner so the final write does not undo
                        // it.
                        FileSecurity ownerSecurity = new FileSecurity();
                        ownerSecurity.SetOwner(fileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)));
                        targetFileSecurity.SetOwner(fileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)));

                        Privilege pv = new Privilege();
                        pv.Enable();
                        System.IO.File.SetAccessControl(targetFile, ownerSecurity);
                        Privilege.GetCurrentPrivilege(pv.CurrentPrivilege);
                    }
                }
                catch (Exception)
                {
                    // If the owner cannot be read, mapped or written, BUILTIN\Administrators is
                    // set as owner and written at once.
                    var securityidentifier = new NTAccount("BUILTIN\\Administrators");
                    targetFileSecurity.SetOwner(securityidentifier);
                    System.IO.File.SetAccessControl(targetFile, targetFileSecurity);
                }
                var rules = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (!rule.IsInherited)
                    {
                        try
                        {
                            FileSystemAccessRule fsa = new FileSystemAccessRule(rule.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(rule.FileSystemRights), rule.InheritanceFlags, rule.PropagationFlags, rule.AccessControlType);
                            targetFileSecurity.AddAccessRule(fsa);
                        }
                        catch (Exception ex)
                        {
                            // Rules that fail with this error code or with an unmapped identity
                            // are skipped silently. Other messages are kept in err once each, and
                            // err is logged only from the outer catch.
                            if (ex.Message.Contains("Method failed with unexpected error code 1317"))
                            {
                                continue;
                            }
                            if (ex is System.Security.Principal.IdentityNotMappedException || err.Contains(ex.Message)) continue;
                            err = err + ex.Message + Environment.NewLine;
                        }
                    }
                }
                // This single write applies the removals, the owner and the added rules together.
                System.IO.File.SetAccessControl(targetFile, targetFileSecurity);
            }
            catch (Exception ex)
            {
                // If the source has disappeared, the failure is recorded and logged once per path,
                // under listLock because other workers share sourceFilesDeleted.
                if(!File.Exists(sourcePath))
                {
                    lock (listLock)
                    {
                        if(!this.sourceFilesDeleted.Contains(sourcePath))
                        {
                            this.sourceFilesDeleted.Add(sourcePath);
                            logInfo.WriteError(ex,"File not exists : "+sourcePath);
                        }
                    }
                }
                else if (!ex.Message.Contains(" is not valid for this usage of the type FileSystemRights"))
                {
                    // The target is recorded in filesSecurityNotApply through WriteTolist unless
                    // the error is the invalid-FileSystemRights message, which gets its own log
                    // line instead.
                    WriteTolist("_filesSecurityNotCopiedtoTarget", ref filesSecurityNotApply, targetFile);
                    if (!err.Contains(ex.Message))
                        err = err + ex.Message + Environment.NewLine;
                }
                else
                {
                    logInfo.WriteError("Some invalid FileSystemRights found for " + sourcePath, false);
                }


                if(!string.IsNullOrEmpty(err))
                logInfo.WriteError("Error in Copy Security for file " + targetFile + Environment.NewLine + err, false);
            }
            // This runs on both success and failure, so a target left with no rules at all still
            // gets inheritance switched back on.
            RevokeAceFromFile(targetFile);
        }
      
        /// <summary>
        /// If the file has no access rules at all, counting both explicit and inherited ones,
        /// protection is turned off so that the parent's rules flow in. A file with any rule is
        /// left unchanged. allowinherit only decides whether a failure is logged.
        /// </summary>
        private void RevokeAceFromFile(string targetFile,bool allowinherit=true)
        {
            try
            {
                if (targetFile.Length > 260 || !System.IO.File.Exists(targetFile)) return;
                var file = System.IO.File.GetAccessControl(targetFile);
                if (file.GetAccessRules(true, true, typeof(NTAccount)).Count == 0)
                {
                    // Passing false for isProtected allows inheritance, and the second argument is
                    // ignored when the file is not protected.
                    file.SetAccessRuleProtection(false, false);
                    System.IO.File.SetAccessControl(targetFile, file);
                }
            }
            catch (Exception)
            {
                if(allowinherit)
                logInfo.WriteError("Error in turning on permission inheritance for file " + targetFile, false);
            }
        }

        #endregion copysecurity files
    }
}
