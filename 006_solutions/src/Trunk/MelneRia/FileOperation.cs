using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO.Compression;
using VelveVioLongPath;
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
        private void CopySecurity(string sourcePath, string destinationPath)
        {
            FileAttributes fa = new FileInfo(sourcePath).Attributes;
            new VelveVioLongPath.FileInfo(destinationPath).Attributes = 0;
            VelveVioLongPath.File.SetAttributes(destinationPath, fa);

            bool isr = (VelveVioLongPath.File.GetAttributes(destinationPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
            if (isr)
                new VelveVioLongPath.FileInfo(destinationPath).IsReadOnly = false;

            FileAttributes source = fa;
            FileAttributes desti = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            if ((source & FileAttributes.Encrypted) != FileAttributes.Encrypted && (desti & FileAttributes.Encrypted) == FileAttributes.Encrypted)
            {
                new VelveVioLongPath.File().Decrypt(destinationPath);
                desti = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }
            if ((source & FileAttributes.Compressed) != FileAttributes.Compressed && (desti & FileAttributes.Compressed) == FileAttributes.Compressed)
            {
                int rf = 0;
                using (System.IO.FileStream fs = VelveVioLongPath.File.Open(destinationPath, VelveVioLongPath.FileMode.Open, VelveVioLongPath.FileAccess.ReadWrite, VelveVioLongPath.FileShare.None))
                {
                    rf = StaticObjects.DeviceIoControl(fs.SafeFileHandle,
                        StaticObjects.FSCTL_SET_COMPRESSION,
                        ref StaticObjects.COMPRESSION_FORMAT_NONE,
                        2, IntPtr.Zero, 0, ref rf, IntPtr.Zero);
                }
                desti = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }

            if ((source & FileAttributes.Encrypted) == FileAttributes.Encrypted && (desti & FileAttributes.Encrypted) != FileAttributes.Encrypted)
            {
                new VelveVioLongPath.File().Encrypt(destinationPath);
                desti = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }
            if ((source & FileAttributes.Compressed) == FileAttributes.Compressed && (desti & FileAttributes.Compressed) != FileAttributes.Compressed)
            {
                int rf = 0;
                using (System.IO.FileStream fs = VelveVioLongPath.File.Open(destinationPath, VelveVioLongPath.FileMode.Open, VelveVioLongPath.FileAccess.ReadWrite, VelveVioLongPath.FileShare.None))
                {
                    rf = StaticObjects.DeviceIoControl(fs.SafeFileHandle,
                        StaticObjects.FSCTL_SET_COMPRESSION,
                        ref StaticObjects.COMPRESSION_FORMAT_DEFAULT,
                        2, IntPtr.Zero, 0, ref rf, IntPtr.Zero);
                }
                desti = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
            }

            if (isr)
                new VelveVioLongPath.FileInfo(destinationPath).IsReadOnly = true;
            desti = new VelveVioLongPath.FileInfo(destinationPath).Attributes;
        }
        #endregion

        private List<DirectoryInfo> GetSubDirectories(string path, bool includeFiles)
        {
            cba1c34ccb8a789bfa863162b8d487f97.Clear();

            DirectoryInfo rootDirInfo = new DirectoryInfo(path);
            cba1c34ccb8a789bfa863162b8d487f97.AddRange(rootDirInfo.GetDirectories().Where(d => ((uint)d.Attributes & Constants.FILE_ATTRIBUTE_REPARSE_POINT) == 0));

            try
            {
                this.c6b91dc99c261ead8fbfaa78a02d236bf.TaskScheduler = null;
                 this.c6b91dc99c261ead8fbfaa78a02d236bf.MaxDegreeOfParallelism = Convert.ToInt32(this.c6b4036c9bd866c67c6425e85cd29f249);
                 System.Threading.Tasks.Parallel.ForEach(cba1c34ccb8a789bfa863162b8d487f97, c6b91dc99c261ead8fbfaa78a02d236bf, new Action<DirectoryInfo>((subDir) =>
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
                this.c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "");
            }

            

            return cba1c34ccb8a789bfa863162b8d487f97.ConvertAll(a =>new DirectoryInfo(a.FullName));
        }

        private void GetSub_Directories(string path, bool includeFiles)
        {
            this.c6b91dc99c261ead8fbfaa78a02d236bf.CancellationToken.ThrowIfCancellationRequested();

            DirectoryInfo rootDirInfo = null;
            try
            {
                rootDirInfo = new DirectoryInfo(path);

                DirectoryInfo[] subDirInfos = rootDirInfo.GetDirectories();
                ParallelOptions po = new ParallelOptions();
                po.MaxDegreeOfParallelism =Convert.ToInt32(this.c6b4036c9bd866c67c6425e85cd29f249);
                System.Threading.Tasks.Parallel.ForEach(subDirInfos, po, (subDir, state) =>
                {
                    GetSub_Directories(subDir.FullName, includeFiles);
                });
            }
            catch (Exception ex)
            {
                if (!(ex is System.UnauthorizedAccessException || ex is System.Security.SecurityException || ex.Message.Contains("Access is denied : ")))
                    this.c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "");
                else
                {
                    if (includeFiles && !c6d0909f89ae7655498fdf1e97acfaf88.Contains(path))
                    {
                        c6d0909f89ae7655498fdf1e97acfaf88.Add(path);
                        this.c809fb60290f0861f2719961f6be74a7b.WriteError(ex,"Access not provided to " + path);
                    }
                    lock (ca25890f4b9729eaf1158cd139b71e96d)
                    {
                        if (cba1c34ccb8a789bfa863162b8d487f97.Count > 0)
                            cba1c34ccb8a789bfa863162b8d487f97.RemoveAll(a => a.FullName == rootDirInfo.FullName);
                    }
                }
            }
        }

        private List<DirectoryInfo> GetSubDirectories(string path, string regex, Boolean addFirst)
        {
            DirectoryInfo rootDirInfo = new DirectoryInfo(path);
            Regex re = new Regex(regex.ToLower());
            if (addFirst)
                cba1c34ccb8a789bfa863162b8d487f97 = new List<DirectoryInfo>();
            try
            {
                DirectoryInfo[] subDirInfos = rootDirInfo.GetDirectories();

                for (int i = 0; i < subDirInfos.Length; i++)
                {
                    DirectoryInfo subDir = subDirInfos[i];
                    if (((int)subDir.Attributes & cebdc712113594f4187e5d870d64c8f69) != 0) continue;

                    if (re.IsMatch(subDir.Name.ToLower()))
                    {
                        cba1c34ccb8a789bfa863162b8d487f97.Add(subDir);
                    }
                    GetSubDirectories(subDir.FullName, regex, false);
                }
            }
            catch (Exception ex)
            {
                if (!(ex is System.UnauthorizedAccessException || ex is System.Security.SecurityException || ex.Message.Contains("Access is denied : ")))
                    this.c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "");
                else
                {
                    if (!c6d0909f89ae7655498fdf1e97acfaf88.Contains(path))
                    {
                        c6d0909f89ae7655498fdf1e97acfaf88.Add(path);
                        this.c809fb60290f0861f2719961f6be74a7b.WriteError(ex, "Access not provided to " + path);
                    }
                    if (cba1c34ccb8a789bfa863162b8d487f97.Count > 0)
                        cba1c34ccb8a789bfa863162b8d487f97.RemoveAll(a => a.FullName == rootDirInfo.FullName);
                }
            }

            return cba1c34ccb8a789bfa863162b8d487f97;
        }

         #region CopyLockedFile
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
                    FileUtilities.CopyFile(new FileInfo(sourcePath), new FileInfo(destinationPath), false, cb9c3e931927c7f3e8a589b4baecfeb31, c809fb60290f0861f2719961f6be74a7b, cc6c295bdd88561d6429e04ce83fe4bc0, c15ef2ff381159d64fe285b70aff2d1c9, c1f257a3696d0f34514478989cc4fb0f3, new BlockCopyFileCallback(CallbackProgress));
                    if (File.Exists(destinationPath)) Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedNormally);
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    if (e.NativeErrorCode == c3c3492a8af24fcec92af147261c24a33 || e.NativeErrorCode == 5 || e.NativeErrorCode == c3b0fa0d3f981eb7f111db5bc724fca36)
                    {
                        c809fb60290f0861f2719961f6be74a7b.WriteAlways(e.Message + ". Invoking open file agent for copy file " + sourcePath,false);
                        Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalLockedFilesFound);

                        bool lockTaken = false;
                            try
                            {
                                System.Threading.Monitor.Enter(StaticObjects._lockLockedFileObj, ref lockTaken);

                                if (openFileExePath.Length > 0)
                                {
                                    Mutex mut = new Mutex(false, @"Global\GSRichCopy360LockFile");
                                    try
                                    {
                                        try
                                        {
                                            bool waitOne = mut.WaitOne();
                                            ExecuteProcess(openFileExePath + ".dll", "\"" + fiSource.DirectoryName + "\" \"" + fiTarget.DirectoryName + "\" \"" + fiSource.Name + "\"", Environment.CurrentDirectory, 0, out errMsg);
                                        }
                                        catch (AbandonedMutexException)
                                        {
                                            ExecuteProcess(openFileExePath + ".dll", "\"" + fiSource.DirectoryName + "\" \"" + fiTarget.DirectoryName + "\" \"" + fiSource.Name + "\"", Environment.CurrentDirectory, 0, out errMsg);
                                        }
                                        catch (Exception)
                                        {
                                            c809fb60290f0861f2719961f6be74a7b.WriteError(e);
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

                            fiTarget = new FileInfo(destinationPath);
                            if (fiTarget.Exists)
                            {
                                Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedLocked);
                                Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, fiSource.Length);
                                Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalCopiedSize, fiSource.Length);
                            }
                            else
                            {
                                if (errMsg.Contains("Access is denied"))
                                {
                                    c809fb60290f0861f2719961f6be74a7b.WriteError("VSS Error in copying locked file " + sourcePath + " Error : " + errMsg + Environment.NewLine + "Reason: Please check whether file is encrypted with some other user other than currently login user.", false);
                                }
                                else
                                    c809fb60290f0861f2719961f6be74a7b.WriteError("VSS Error in copying locked file " + sourcePath + " Error : " + errMsg, false);
                            }

                    }
                    else
                    {
                        c809fb60290f0861f2719961f6be74a7b.WriteError(e.Message + ". Error in CheckStateFile for copy file " + sourcePath, false);
                        return;
                    }
                }
                catch (System.Exception ex2)
                {
                    c809fb60290f0861f2719961f6be74a7b.WriteError(ex2, "Locked file copy Error in " + sourcePath + Environment.NewLine + errMsg);
                }
            }
        }
        #endregion CopyLockedFile

        #region Copysecurity files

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
                foreach (FileSystemAccessRule var in trules)
                {
                    if (!var.IsInherited)
                    {
                        FileSystemAccessRule fsa = new FileSystemAccessRule(var.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(var.FileSystemRights), var.InheritanceFlags, var.PropagationFlags, var.AccessControlType);
                        targetFileSecurity.RemoveAccessRule(fsa);
                    }
                }


                try
                {
                    if (fileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)).Value != targetFileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)).Value)
                    {
                        FileSecurity newTargetFileSecurity1 = new FileSecurity();
                        newTargetFileSecurity1.SetOwner(fileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)));
                        targetFileSecurity.SetOwner(fileSecurity.GetOwner(typeof(System.Security.Principal.NTAccount)));

                        Privilege pv = new Privilege();
                        pv.Enable();
                        System.IO.File.SetAccessControl(targetFile, newTargetFileSecurity1);
                        Privilege.GetCurrentPrivilege(pv.CurrentPrivilege);
                    }
                }
                catch (Exception)
                {
                    var securityidentifier = new NTAccount("BUILTIN\\Administrators");
                    targetFileSecurity.SetOwner(securityidentifier);
                    System.IO.File.SetAccessControl(targetFile, targetFileSecurity);
                }
                var rules = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule var in rules)
                {
                    if (!var.IsInherited)
                    {
                        try
                        {
                            FileSystemAccessRule fsa = new FileSystemAccessRule(var.IdentityReference, GenericRight.MapGenericRightsToFileSystemRights(var.FileSystemRights), var.InheritanceFlags, var.PropagationFlags, var.AccessControlType);
                            targetFileSecurity.AddAccessRule(fsa);
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("Method failed with unexpected error code 1317"))
                            {
                                continue;
                            }
                            if (ex is System.Security.Principal.IdentityNotMappedException || err.Contains(ex.Message)) continue;
                            err = err + ex.Message + Environment.NewLine;
                        }
                    }
                }
                System.IO.File.SetAccessControl(targetFile, targetFileSecurity);
            }
            catch (Exception ex)
            {
                if(!File.Exists(sourcePath))
                {
                    if(!this.cdc4fe448518da9517efb95eaa9e63d3b.Contains(sourcePath))
                    {
                        this.cdc4fe448518da9517efb95eaa9e63d3b.Add(sourcePath);
                        c809fb60290f0861f2719961f6be74a7b.WriteError(ex,"File not exists : "+sourcePath);
                    }
                }
                else if (!ex.Message.Contains(" is not valid for this usage of the type FileSystemRights"))
                {
                    c2b57781f893fb6c9d6078b410301671a("_filesSecurityNotCopiedtoTarget", ref c860c7645869877284857c94374ab79ea, targetFile);
                    if (!err.Contains(ex.Message))
                        err = err + ex.Message + Environment.NewLine;
                }
                else
                {
                    c809fb60290f0861f2719961f6be74a7b.WriteError("Some invalid FileSystemRights found for " + sourcePath, false);
                }


                if(!string.IsNullOrEmpty(err))
                c809fb60290f0861f2719961f6be74a7b.WriteError("Error in Copy Security for file " + targetFile + Environment.NewLine + err, false);
            }
            RevokeAceFromFile(targetFile);
        }
      
        private void RevokeAceFromFile(string targetFile,bool allowinherit=true)
        {
            try
            {
                if (targetFile.Length > 260 || !System.IO.File.Exists(targetFile)) return;
                var file = System.IO.File.GetAccessControl(targetFile);
                if (file.GetAccessRules(true, true, typeof(NTAccount)).Count == 0)
                {
                    file.SetAccessRuleProtection(false, false);
                    System.IO.File.SetAccessControl(targetFile, file);
                }
            }
            catch (Exception)
            {
                if(allowinherit)
                c809fb60290f0861f2719961f6be74a7b.WriteError("Error in turning on permission inheritance for file " + targetFile, false);
            }
        }

        #endregion copysecurity files
    }
}
