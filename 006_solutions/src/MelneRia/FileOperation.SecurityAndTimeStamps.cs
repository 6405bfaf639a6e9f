/*
 * Copies directory security and timestamps from a source tree to a destination tree, compares file
 * access rules and owners, picks a shadow-copy helper name for the running Windows version, runs
 * external commands with captured output, tests files for exclusive locks and reads the processor
 * count. CopySecurityAndDirTimeStamp drives the directory work: it walks sourceDirectories, maps
 * each entry to its destination through FindValidTempInntermediateRoot and calls the security and
 * timestamp helpers. Most failures are caught and written to logInfo. Sources found missing are
 * recorded in sourceDirsDeleted or sourceFilesDeleted, and destinations whose security could not
 * be applied go to dirSecurityNotApply through WriteTolist.
 */
using System;
using System.Security.AccessControl;
using System.Security;
using System.IO;
using System.Security.Principal;
using System.Management;
using System.Diagnostics;
using VelveVio;
using VelveVio.BlockCopyEngine;
using VelveVio.Common;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Net.NetworkInformation;

namespace MelneRia
{
    public partial class FileOperation
    {

        #region Private Methods

        /// <summary>
        /// Replaces the destination folder's explicit rules with the source's rules. Inheritance on
        /// the destination is switched off and inherited rules are discarded. Existing explicit
        /// rules are removed, then every source rule, inherited ones included, is added as a new
        /// explicit rule. The result is written back in one call.
        /// </summary>
        private void CopySecurityForFolderInternal(string sourcePath, string destPath)
        {
            string errorMessage = string.Empty;
            try
            {
                // The source ACL is read before the destination is touched, so later changes to
                // the destination cannot alter what is copied.
                DirectorySecurity dirSecurity = Directory.GetAccessControl(sourcePath);

                DirectorySecurity curDestDirSecurity = Directory.GetAccessControl(destPath);
                // Passing true then false protects the ACL from its parent and drops the inherited
                // entries instead of keeping copies. The ACL is read again right after the write,
                // so the removal loop below sees the stored state.
                curDestDirSecurity.SetAccessRuleProtection(true, false);
                Directory.SetAccessControl(destPath, curDestDirSecurity);
                curDestDirSecurity = Directory.GetAccessControl(destPath);

                // Both explicit and inherited rules are returned, with identities translated to
                // account names, which is why the loop filters on IsInherited.
                foreach (FileSystemAccessRule acc in curDestDirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (!acc.IsInherited)
                    {
                        // The rule is rebuilt with its rights passed through
                        // GenericRight.MapGenericRightsToFileSystemRights, and that rebuilt rule
                        // is what RemoveAccessRule is given.
                        var newFileSystemAccessRule = new FileSystemAccessRule(acc.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(acc.FileSystemRights), acc.InheritanceFlags, acc.PropagationFlags, acc.AccessControlType);
                        // A rule whose rights are exactly Synchronize is left on the destination.
                        // Any other explicit rule is removed.
                        if (newFileSystemAccessRule.FileSystemRights != FileSystemRights.Synchronize)
                            curDestDirSecurity.RemoveAccessRule(newFileSystemAccessRule);
                    }
                }

                foreach (FileSystemAccessRule dirAcc in dirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    try
                    {
                        // Each rebuilt rule is a fresh explicit rule, so rules the source only
                        // inherited become explicit on the destination.
                        var newFileSystemAccessRule = new FileSystemAccessRule(dirAcc.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(dirAcc.FileSystemRights), dirAcc.InheritanceFlags, dirAcc.PropagationFlags, dirAcc.AccessControlType);
                        curDestDirSecurity.AddAccessRule(newFileSystemAccessRule);
                    }
                    catch (Exception ex)
                    {
                        // Failures whose message holds this error-code text are ignored, and so is
                        // IdentityNotMappedException. Other messages are appended once each,
                        // because text already present in errorMessage is not added again.
                        if (!ex.Message.Contains("Method failed with unexpected error code 1317"))
                        {
                            if (!(ex is IdentityNotMappedException) && !errorMessage.Contains(ex.Message))
                            {
                                errorMessage = errorMessage + ex.Message + Environment.NewLine;
                            }
                        }
                    }
                }
                // Nothing reaches disk until this call, so the removals and additions above land
                // together.
                Directory.SetAccessControl(destPath, curDestDirSecurity);
            }
            catch (Exception ex)
            {
                // A message about invalid FileSystemRights usage only logs a short note naming the
                // source. Any other failure records the destination as not secured and adds the
                // message to the log text.
                if (!ex.Message.Contains(" is not valid for this usage of the type FileSystemRights"))
                {
                    WriteTolist("_dirsSecurityNotCopiedtoTarget", ref dirSecurityNotApply, destPath);
                    if (!errorMessage.Contains(ex.Message))
                        errorMessage = errorMessage + ex.Message + Environment.NewLine;
                }
                else
                {
                    logInfo.WriteError("Some invalid FileSystemRights found for " + sourcePath, false);
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    logInfo.WriteError("Error in Copy Security for parent directory " + destPath + Environment.NewLine + errorMessage, false);
                }
            }
        }

        /// <summary>
        /// Differs from CopySecurityForFolderInternal in three ways. It returns at once when either
        /// path is longer than 260 characters. It mirrors the source's protection flags instead of
        /// forcing protection. It copies only the source's explicit rules, so the destination keeps
        /// whatever it inherits from its own parent. A failure on a source that no longer exists is
        /// recorded in sourceDirsDeleted rather than reported.
        /// </summary>
        private void CopySecurityForFolderInternalWithLongPath(string sourcePath, string destPath)
        {
            string errorMessage = string.Empty;
            try
            {
                if (sourcePath.Length > 260 || destPath.Length > 260) return;

                DirectorySecurity dirSecurity = Directory.GetAccessControl(sourcePath);

                DirectorySecurity curDestDirSecurity = Directory.GetAccessControl(destPath);
                // The source's AreAccessRulesProtected sets protection, and
                // AreAccessRulesCanonical is passed as the preserve-inheritance argument. When the
                // source is unprotected, protection is cleared and the second argument has no
                // effect.
                curDestDirSecurity.SetAccessRuleProtection(dirSecurity.AreAccessRulesProtected, dirSecurity.AreAccessRulesCanonical);
                Directory.SetAccessControl(destPath, curDestDirSecurity);
                curDestDirSecurity = Directory.GetAccessControl(destPath);

                foreach (FileSystemAccessRule acc in curDestDirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (!acc.IsInherited)
                    {
                        var newFileSystemAccessRule = new FileSystemAccessRule(acc.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(acc.FileSystemRights), acc.InheritanceFlags, acc.PropagationFlags, acc.AccessControlType);
                        if (newFileSystemAccessRule.FileSystemRights != FileSystemRights.Synchronize)
                            curDestDirSecurity.RemoveAccessRule(newFileSystemAccessRule);
                    }
                }

                foreach (FileSystemAccessRule dirAcc in dirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    // Inherited source rules are skipped here, unlike the root-folder variant,
                    // which copies them too.
                    if (!dirAcc.IsInherited)
                    {
                        try
                        {
                            var newFileSystemAccessRule = new FileSystemAccessRule(dirAcc.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(dirAcc.FileSystemRights), dirAcc.InheritanceFlags, dirAcc.PropagationFlags, dirAcc.AccessControlType);
                            curDestDirSecurity.AddAccessRule(newFileSystemAccessRule);
                        }
                        catch (Exception ex)
                        {
                            if (!ex.Message.Contains("Method failed with unexpected error code 1317"))
                            {
                                if (!(ex is IdentityNotMappedException) && !errorMessage.Contains(ex.Message))
                                {
                                    errorMessage = errorMessage + ex.Message + Environment.NewLine;
                                }
                            }
                        }
                    }
                }
                Directory.SetAccessControl(destPath, curDestDirSecurity);
            }
            catch (Exception ex)
            {
                // A source directory that vanished during the copy is added to sourceDirsDeleted
                // once and is not treated as a security failure. Rule-level messages gathered
                // earlier are still logged below.
                if (!VelveVioLongPath.Directory.Exists(sourcePath))
                {
                    if (!sourceDirsDeleted.Contains(sourcePath))
                    {
                        sourceDirsDeleted.Add(sourcePath);
                    }
                }
                else
                {
                    if (!ex.Message.Contains(" is not valid for this usage of the type FileSystemRights"))
                    {
                        WriteTolist("_dirsSecurityNotCopiedtoTarget", ref dirSecurityNotApply, destPath);
                        if (!errorMessage.Contains(ex.Message))
                            errorMessage = errorMessage + ex.Message + Environment.NewLine;
                    }
                    else
                    {
                        logInfo.WriteError("Some invalid FileSystemRights found for " + sourcePath, false);
                    }
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    logInfo.WriteError("Error in Copy Security for folder " + destPath + Environment.NewLine + errorMessage, false);
                }
            }
        }

        /// <summary>
        /// Copies creation, last-write and last-access times from source to destination, but only
        /// when the destination exists. A volume root on either side is skipped.
        /// </summary>
        private void CloneDirTimeStampWithLongPath(string source, string dest)
        {
            VelveVioLongPath.DirectoryInfo sourceDirInfo = new VelveVioLongPath.DirectoryInfo(source);
            VelveVioLongPath.DirectoryInfo destDirInfo = new VelveVioLongPath.DirectoryInfo(dest);

            // Roots are compared case-insensitively after normalisation. For source "D:\" the root
            // equals the path, so the method returns. For "D:\Data" the root "D:\" differs, so it
            // continues. This check sits outside the try, so exceptions from building the
            // DirectoryInfo objects reach the caller.
            if ((VelveVioLongPath.Helpers.GetNormalPath(sourceDirInfo.Root).ToUpper() == source.ToUpper()) ||
            (VelveVioLongPath.Helpers.GetNormalPath(destDirInfo.Root).ToUpper() == dest.ToUpper()))
                return;

            try
            {
                if (VelveVioLongPath.Directory.Exists(dest))
                {
                    VelveVioLongPath.Directory.SetCreationTime(dest, VelveVioLongPath.Directory.GetCreationTime(source));
                    VelveVioLongPath.Directory.SetLastWriteTime(dest, VelveVioLongPath.Directory.GetLastWriteTime(source));
                    VelveVioLongPath.Directory.SetLastAccessTime(dest, VelveVioLongPath.Directory.GetLastAccessTime(source));
                }
            }
            catch (Exception ex)
            {
                // A missing source is logged once, through the sourceDirsDeleted check. Any other
                // failure is logged against the destination every time.
                if (!VelveVioLongPath.Directory.Exists(source))
                {
                    if (!sourceDirsDeleted.Contains(source))
                    {
                        sourceDirsDeleted.Add(source);
                        logInfo.WriteError(ex, "Directory not exists : " + source);
                    }
                }
                else
                    logInfo.WriteError(ex, "Error in CloneDirTimeStamp for Dir - " + dest);
            }
        }

        /// <summary>
        /// Takes the destination first and the source second, the reverse of the directory version.
        /// A read-only destination is made writable so its times can be set, and the flag is
        /// restored afterwards.
        /// </summary>
        private void CloneFileTimeStampWithLongPath(string dest, string source)
        {
            try
            {
                if (VelveVioLongPath.File.Exists(dest))
                {
                    bool _readOnlyFlag = false;
                    VelveVioLongPath.FileInfo _fileInfo = new VelveVioLongPath.FileInfo(dest);
                    if (_fileInfo.IsReadOnly == true)
                    {
                        _fileInfo.IsReadOnly = false;
                        _readOnlyFlag = true;
                    }
                    VelveVioLongPath.File.SetCreationTime(dest, VelveVioLongPath.File.GetCreationTime(source));
                    VelveVioLongPath.File.SetLastWriteTime(dest, VelveVioLongPath.File.GetLastWriteTime(source));
                    VelveVioLongPath.File.SetLastAccessTime(dest, VelveVioLongPath.File.GetLastAccessTime(source));
                    if (_readOnlyFlag == true)
                        _fileInfo.IsReadOnly = true;
                }
            }
            catch (Exception ex)
            {
                if (!VelveVioLongPath.File.Exists(source))
                {
                    // The check-and-add on sourceFilesDeleted runs under listLock, so a missing
                    // source file is recorded and logged once.
                    lock (listLock)
                    {
                        if (!sourceFilesDeleted.Contains(source))
                        {
                            sourceFilesDeleted.Add(source);
                            logInfo.WriteError(ex, "File not exists : " + source);
                        }
                    }
                }
                else
                    logInfo.WriteError(ex, "Error in CloneFileTimeStamp for File - " + dest);
            }
        }

        /// <summary>
        /// Runs up to two passes over sourceDirectories, and each pass stops early on cancellation.
        /// The first pass copies attributes when isCloneDirAttributes is set. The second runs when
        /// timestamps are requested or the privilege flag is set, and handles the root before and
        /// after the per-directory loop. Security is copied only when
        /// wasBackupRestorePrivilageApplied is true; isCloneSecurity only enables the final repeat
        /// on the root.
        /// </summary>
        private void CopySecurityAndDirTimeStamp(string sourcePath, string destPath, bool isCloneDirTimeStamp, bool wasBackupRestorePrivilageApplied, bool isCloneSecurity, bool isCloneDirAttributes)
        {
            fileCopyArg.CurrentActivity = "Copying Timestamp and Security Flag of directories for source to destination";
            if (isCloneDirAttributes)
            {
                fileCopyArg.CurrentActivity = "Copying Attributes of directories from source to destination";
                foreach (VelveVioLongPath.DirectoryInfo dirInfo in sourceDirectories)
                {
                    if (para.CancellationToken.IsCancellationRequested) break;
                    // The destination counterpart of each source directory is the FullName of what
                    // FindValidTempInntermediateRoot returns for it.
                    string replacedDestPath = FindValidTempInntermediateRoot(dirInfo.FullName, sourcePath, destPath).FullName;
                    SetAttributesNormal(dirInfo.FullName, replacedDestPath);
                }
            }
            if (isCloneDirTimeStamp || wasBackupRestorePrivilageApplied)
            {
                logInfo.WriteAlways("Copying Timestamp and Security Flag of directories from source to destination", false);
                fileCopyArg.CurrentActivity = "Copying Timestamp and Security Flag of directories from source to destination";
                if (wasBackupRestorePrivilageApplied)
                {
                    CopySecurityForFolderInternal(sourcePath, destPath);
                }
                if (isCloneDirTimeStamp)
                {
                    CloneDirTimeStampWithLongPath(sourcePath, destPath);
                }
                foreach (VelveVioLongPath.DirectoryInfo dirInfo in sourceDirectories)
                {
                    if (para.CancellationToken.IsCancellationRequested) break;
                    string replacedDestPath = FindValidTempInntermediateRoot(dirInfo.FullName, sourcePath, destPath).FullName;
                    if (wasBackupRestorePrivilageApplied)
                    {
                        // The root pair uses the full copy, including inherited rules and forced
                        // protection. Every other directory uses the long-path variant, which
                        // copies explicit rules only and skips paths over 260 characters.
                        if (dirInfo.FullName == sourcePath) CopySecurityForFolderInternal(dirInfo.FullName, replacedDestPath);
                        else CopySecurityForFolderInternalWithLongPath(dirInfo.FullName, replacedDestPath);
                    }
                    if (isCloneDirTimeStamp)
                    {
                        CloneDirTimeStampWithLongPath(dirInfo.FullName, replacedDestPath);
                    }
                }
                // The root is processed again after all its children have been handled.
                if (isCloneSecurity)
                {
                    if (wasBackupRestorePrivilageApplied) CopySecurityForFolderInternal(sourcePath, destPath);
                    if (isCloneDirTimeStamp) CloneDirTimeStampWithLongPath(sourcePath, destPath);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as either file holds any explicit rule, checking the destination
        /// first. It returns false only when both files carry inherited rules alone. Rule contents
        /// are not compared, and any error is logged and counted as a mismatch.
        /// </summary>
        private bool CheckForFileSecurityMismatch(string sourcePath, string destPath)
        {
            try
            {
                VelveVioLongPath.File FileObject = new VelveVioLongPath.File();
                FileSecurity source = FileObject.GetAccessControl(sourcePath);
                FileSecurity dest = FileObject.GetAccessControl(destPath);

                foreach (FileSystemAccessRule accessROW in dest.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (!accessROW.IsInherited)
                    {
                        return true;
                    }
                }

                foreach (FileSystemAccessRule accessROW in source.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (!accessROW.IsInherited)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logInfo.WriteError(ex, "Error in checking for different Security Mismatch for file " + sourcePath);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Owners are compared by their translated account names. Any failure to read or translate
        /// an owner is logged and reported as a mismatch.
        /// </summary>
        private bool CheckForFileOwnerMismatch(string sourcePath, string destPath)
        {
            try
            {
                VelveVioLongPath.File FileObject = new VelveVioLongPath.File();
                FileSecurity source = FileObject.GetAccessControl(sourcePath);
                FileSecurity dest = FileObject.GetAccessControl(destPath);

                //For Owner Mismatch
                if (source.GetOwner(typeof(NTAccount)).Value != dest.GetOwner(typeof(NTAccount)).Value)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logInfo.WriteError(ex, "Error in checking for different Owner Mismatch for file " + sourcePath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when each source rule has a destination rule with the same type, rights and
        /// identity. The check runs one way only: extra destination rules do not cause false, and
        /// an empty source ACL gives true. The destination rules are fetched again for every source
        /// rule.
        /// </summary>
        private bool CompareAllACl(FileSecurity srcClassFileSec, FileSecurity destClassFileSec)
        {
            foreach (FileSystemAccessRule srcACLRow in srcClassFileSec.GetAccessRules(true, true, typeof(NTAccount)))
            {
                bool isACLMatching = false;
                foreach (FileSystemAccessRule destACLRow in destClassFileSec.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (CompareACLRow(srcACLRow, destACLRow))
                    {
                        isACLMatching = true;
                        break;
                    }
                }
                if (!isACLMatching) return false;
            }
            return true;
        }

        /// <summary>
        /// Inheritance and propagation flags are not part of the comparison, so rules that differ
        /// only there count as equal.
        /// </summary>
        private bool CompareACLRow(FileSystemAccessRule srcACLRow, FileSystemAccessRule destACLRow)
        {
            if (srcACLRow.AccessControlType != destACLRow.AccessControlType) return false;
            if (srcACLRow.FileSystemRights != destACLRow.FileSystemRights) return false;
            // IdentityReference overloads the inequality operator, so this compares identity
            // values rather than object references.
            if (srcACLRow.IdentityReference != destACLRow.IdentityReference) return false;
            return true;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Maps the OS version and bitness to a helper name. Non-NT platforms, major versions 3 and
        /// 4, and 5.0 log an error and return an empty string. Versions 5.2 and 6.x share one pair
        /// of names; 6.1 on a 64-bit system gives "copy2k864". Majors above 6 return "" without
        /// logging.
        /// </summary>
        public string InitializeShadowInterface()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                logInfo.WriteError("Volume Shadow Copy not supported on this O/S.", false);
            }
            else
            {
                // Only Is64Bit is read from this object, and only for versions 5.1, 5.2 and 6.
                SystemInfo system = new SystemInfo();
                switch (Environment.OSVersion.Version.Major)
                {
                    case 3:
                        logInfo.WriteError("Volume Shadow Copy not supported on this O/S.", false);
                        break;
                    case 4:
                        logInfo.WriteError("Volume Shadow Copy not supported on this O/S.", false);
                        break;
                    case 5:
                        switch (Environment.OSVersion.Version.Minor)
                        {
                            case 0:
                                logInfo.WriteError("Volume Shadow Copy not supported on this O/S.", false);
                                break;
                            case 1:
                                if (system.Is64Bit)
                                    return "copyxp64";
                                else
                                    return "copyxp32";
                            case 2:
                                if (system.Is64Bit)
                                    return "copy2k864";
                                else
                                    return "copy2k832";
                        }
                        // After the 5.0 break, control reaches the empty-string return at the end,
                        // as do the other logging cases.
                        break;
                    case 6:
                        if (system.Is64Bit)
                            return "copy2k864";
                        else
                            return "copy2k832";
                    default:
                        return "";
                }
            }
            return string.Empty;
        }

        public int ExecuteProcess(string cmd, string cmdParams, string workingDirectory, int timeout, out string stdOutput)
        {
            // Create process 
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();

            //strCommand is path and file name of command to run
            pProcess.StartInfo.FileName = cmd;

            //strCommandParameters are parameters to pass to program
            pProcess.StartInfo.Arguments = cmdParams;

            // UseShellExecute must be false for standard output to be redirected.
            pProcess.StartInfo.WorkingDirectory = workingDirectory;

            pProcess.StartInfo.UseShellExecute = false;

            //Set output of program to be written to process output stream
            pProcess.StartInfo.RedirectStandardOutput = true;

            //Optional
            pProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

            //Optional
            pProcess.StartInfo.CreateNoWindow = true;

            //Optional
            pProcess.StartInfo.Verb = "runas";

            //Start the process
            pProcess.Start();

            // The process id stays in TaskProcessIds only while the process is running; the
            // finally block removes it. If Start throws, nothing is added.
            TaskProcessIds.Add(pProcess.Id);
            try
            {
                //Get program output
                System.Threading.Tasks.Task<string> output = pProcess.StandardOutput.ReadToEndAsync();

                //Wait for process to finish: at most timeout milliseconds (0 or less: until it ends), then it is ended
                if (!pProcess.WaitForExit(timeout > 0 ? timeout : -1))
                    pProcess.Kill();
                // After a Kill, this unbounded wait holds the method until the process has
                // actually ended, so ExitCode can be read.
                pProcess.WaitForExit();
                // Starting the read before waiting keeps a child with a lot of output from
                // blocking on a full pipe. Result then blocks until the stream closes.
                stdOutput = output.Result;

                //Receive the exit code
                return pProcess.ExitCode;
            }
            finally
            {
                // The id is removed and the process disposed even when waiting, reading or killing
                // throws.
                TaskProcessIds.Remove(pProcess.Id);
                pProcess.Dispose();
            }
        }

        /// <summary>
        /// Detects a lock by opening the file read-write with no sharing, which fails while another
        /// handle is open. A missing file, a successful open, or any other kind of failure returns
        /// false.
        /// </summary>
        private bool CheckIfFileInUseByAnotherProcess(string filePath)
        {
            if (VelveVioLongPath.File.Exists(filePath))
            {
                try
                {
                    using (VelveVioLongPath.File.Open(filePath, VelveVioLongPath.FileMode.Open, VelveVioLongPath.FileAccess.ReadWrite, VelveVioLongPath.FileShare.None)) { }
                }
                catch (Exception ex)
                {
                    // Keeping the low 16 bits of the HRESULT leaves the Win32 error code; for
                    // example, 0x8007ABCD masked with 0xFFFF gives 0xABCD.
                    int errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                    if (ex.Message.Contains("The process cannot access the file because it is being used by another process") || (ex is IOException && (errorCode == ERROR_SHARING_VIOLATION || errorCode == ERROR_LOCK_VIOLATION)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads NUMBER_OF_PROCESSORS and falls back to 1 when the variable is missing or cannot be
        /// parsed. A value such as "0" parses and is returned unchanged.
        /// </summary>
        private int GetLogicalProcessorCount()
        {
            int processorCount = 1;
            try
            {
                string envProcCount = System.Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS");
                if (envProcCount != null)
                    processorCount = int.Parse(envProcCount);
            }
            catch (Exception)
            {

            }
            return processorCount;
        }

        #endregion Public Methods

    }
}
