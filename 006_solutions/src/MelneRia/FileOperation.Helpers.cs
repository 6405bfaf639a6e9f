/*
 * Helpers for the partial FileOperation class. They check that source and destination paths can be
 * reached, using a remote connection or impersonation when credentials are given, and check
 * whether the process runs as an administrator. They copy a source directory's attributes onto its
 * target, including compression and encryption. They gather scanned paths into shared lists, save
 * and load directory lists as plain text files, and record per-category outcomes. State is shared
 * through instance fields: logInfo, sourceDirsDeleted, listLock, the per-category locks, the
 * counters, the log file paths and the logInSplitFiles switch. These let the helpers run from
 * several threads at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VelveVio.DAL;
using System.Security.Cryptography;
using VelveVio.Common;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using VelveVioLongPath;
using Microsoft.Win32.SafeHandles;
using System.ServiceProcess;
namespace MelneRia
{
    public partial class FileOperation
    {
        /// <summary>
        /// This method validates that all the source and destination locations are accessible if network credential are provided.
        /// </summary>
        /// <param name="_source"></param>
        /// <param name="_destination"></param>
        /// <param name="_credentialuser"></param>
        /// <param name="_credentialpassword"></param>
        /// <param name="_nwuser"></param>
        /// <param name="_nwpassword"></param>
        /// <param name="_nwdomain"></param>
        /// <param name="_localuser"></param>
        /// <returns></returns>
        private bool validate(string _source, string _destination, string _credentialuser,
                              string _credentialpassword, string _nwuser, string _nwpassword,
                              string _nwdomain, string _localuser)
        {
            // Each failed check appends one line to errors. The method returns true only if errors
            // stays empty, and it logs all collected messages once at the end.
            string errors = "";

            // The source check runs only when _credentialuser has non-blank text. Trim is called
            // outside any try block, so every string argument must be non-null.
            if (_credentialuser.Trim() != "")
            {
                try
                {
                    int i = 0;
                    string connectError = RemoteAccess.connectToRemote(_source, string.IsNullOrEmpty(_nwdomain.Trim()) ? _credentialuser : _nwdomain + @"\" + _credentialuser, _credentialpassword);
                    // Listing subdirectories is the actual access test. Any exception from the
                    // connect or the enumeration reaches the catch and adds the source error.
                    DirectoryInfo dir = new DirectoryInfo(_source);
                    //validate we can get the directory contents.
                    i = dir.GetDirectories().Count();
                }
                catch (Exception e)
                {
                    errors = errors + "Could not connect to " + _source + " using credentials." + Environment.NewLine;
                }
            }

            // The destination check runs only when a network user is given. Its error text is
            // independent of the source check, so both can be reported together.
            if (_nwuser.Trim() != "")
            {
                try
                {
                    ImpersonateUser iu = new ImpersonateUser();
                    // When _localuser is blank, "." is passed as the machine. While impersonating,
                    // the destination is created if missing; failures here are ignored because a
                    // second attempt follows after the remote connection.
                    if (iu.Impersonate(string.IsNullOrEmpty(_localuser.Trim()) ? "." : _localuser, _nwuser, _nwpassword))
                    {
                        try
                        {
                            if (!Directory.Exists(_destination))
                                CreateDirectory(new DirectoryInfo(_destination), true);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    // Undo runs whether or not Impersonate succeeded, so the rest of the method
                    // runs under the process identity plus the remote connection below.
                    if (iu != null)
                        iu.Undo();

                    // Here the account prefix is _localuser rather than _nwdomain; for example
                    // "HOST" and "svc" give "HOST\svc", or just "svc" when the local user is
                    // blank.
                    string connectError = RemoteAccess.connectToRemote(_destination, string.IsNullOrEmpty(_localuser.Trim()) ? _nwuser : _localuser + @"\" + _nwuser, _nwpassword);

                    // The destination is stored in the field before the creation and listing
                    // checks, so it is set even if those checks fail.
                    thedestainationDir = _destination;

                    // A second creation attempt. A failure adds the exception message to errors
                    // but does not stop the listing check that follows.
                    try
                    {
                        if (!Directory.Exists(_destination))
                            CreateDirectory(new DirectoryInfo(_destination), true);
                    }
                    catch (Exception ex)
                    {
                        errors = errors + "Could not create " + _destination + " using credentials: " + ex.Message + Environment.NewLine;
                    }
                    //Validate we can get the directory contents.
                    if (Directory.Exists(_destination))
                    {
                        // The count is only an access test: an exception here is caught by the
                        // outer catch and adds the connect error. If the destination still does
                        // not exist, no listing happens and only the create error is reported.
                        int j = new DirectoryInfo(_destination).GetDirectories().Count();
                    }
                }
                catch (Exception e)
                {
                    errors = errors + "Could not connect to " + _destination + " using credentials." + Environment.NewLine;
                }
            }

            // Logged with WriteAlways so credential failures are recorded whatever the log level.
            if (errors != string.Empty)
                logInfo.WriteAlways(errors, false);

            return errors == string.Empty;
        }

        /// <summary>
        /// Checks if Source and destination can be accessed.
        /// </summary>
        /// <param name="_fullname"></param>
        /// <returns></returns>
        bool CheckSourceDestination(string _fullname)
        {
            // Returns true only if the subdirectories of _fullname can be listed. A missing path,
            // a denied path or any other exception gives false.
            bool returnBool = true;
            try
            {
                int i = 0;
                //validate we can get the directory contents.
                i = new DirectoryInfo(_fullname).GetDirectories().Count();
            }
            catch (Exception e)
            {
                returnBool = false;
            }
            return returnBool;
        }

        /// <summary>
        /// Validates that the account accessing the account has elevated adminsitrative rights.
        /// </summary>
        /// <returns></returns>
        private bool VerifyUserIsAdmin()
        {
            bool isAdmin;
            try
            {
                // IsInRole checks the current process token. Under UAC a non-elevated token of an
                // administrator account reports false, and any exception also yields false.
                using (WindowsIdentity user = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(user);
                    isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                isAdmin = false;
            }
            catch (Exception ex)
            {
                isAdmin = false;
            }
            return isAdmin;
        }
        /// <summary>
        /// Copies the source directory's attributes onto the target. Compression and encryption
        /// cannot be set by attribute assignment, so they are reconciled separately: through the
        /// WMI Win32_Directory Uncompress and Compress methods, and through File.Encrypt and
        /// File.Decrypt.
        /// </summary>
        private void SetAttributesNormal(string srcdir, string dir)
        {
            try
            {
                DirectoryInfo sourceFolder = new DirectoryInfo(srcdir);
                DirectoryInfo targetFolder = new DirectoryInfo(dir);
                // Nothing is changed when either path equals its volume root as returned by
                // Helpers.GetNormalPath. The comparison ignores case, so "d:\" matches "D:\".
                if ((Helpers.GetNormalPath(sourceFolder.Root).ToUpper() == srcdir.ToUpper()) || (Helpers.GetNormalPath(targetFolder.Root).ToUpper() == dir.ToUpper()))
                    return;
                /************************SYNCING DIRECTORY ATTRIBUTES********************/
                targetFolder.Attributes = sourceFolder.Attributes;
                // The order matters because NTFS cannot keep a directory both compressed and
                // encrypted. Compression is removed before any encryption change, and it is
                // applied only at the end, after decryption.
                if (((sourceFolder.Attributes & System.IO.FileAttributes.Compressed) != System.IO.FileAttributes.Compressed) && ((targetFolder.Attributes & System.IO.FileAttributes.Compressed) == System.IO.FileAttributes.Compressed))
                {
                    //Uncompress if there is a compress attribute
                    ManagementObject objDirectory = new ManagementObject("Win32_Directory.Name=\"" + dir.Replace(@"\", "/") + "\"");
                    using (objDirectory)
                    {
                        ManagementBaseObject outParams = objDirectory.InvokeMethod("Uncompress", null, null);
                        uint ret = (uint)(outParams.Properties["ReturnValue"].Value);
                    }
                    // targetFolder is re-read after each change so the next condition sees the
                    // target's current attributes.
                    targetFolder = new DirectoryInfo(dir);
                }
                if (((sourceFolder.Attributes & System.IO.FileAttributes.Encrypted) != System.IO.FileAttributes.Encrypted) && ((targetFolder.Attributes & System.IO.FileAttributes.Encrypted) == System.IO.FileAttributes.Encrypted))
                {
                    // Decrypts the target when it is encrypted but the source is not, which also
                    // clears the way for compression later.
                    new File().Decrypt(dir);
                    targetFolder = new DirectoryInfo(dir);
                }
                // if sorce has encryption but not the destination then encrypt
                if (((sourceFolder.Attributes & System.IO.FileAttributes.Encrypted) == System.IO.FileAttributes.Encrypted) && ((targetFolder.Attributes & System.IO.FileAttributes.Encrypted) != System.IO.FileAttributes.Encrypted))
                {
                    new File().Encrypt(dir);
                    targetFolder = new DirectoryInfo(dir);
                }

                if (((sourceFolder.Attributes & System.IO.FileAttributes.Compressed) == System.IO.FileAttributes.Compressed) && ((targetFolder.Attributes & System.IO.FileAttributes.Compressed) != System.IO.FileAttributes.Compressed))
                {
                    // FILE_FLAG_BACKUP_SEMANTICS is what allows CreateFile to open a directory.
                    // The handle stays open, with read and write sharing, while WMI compresses the
                    // same directory.
                    using (Microsoft.Win32.SafeHandles.SafeFileHandle handle = StaticObjects.CreateFile(dir, VelveVioLongPath.FileAccess.GenericWrite,
                        VelveVioLongPath.FileShare.Read | VelveVioLongPath.FileShare.Write,
                        IntPtr.Zero, VelveVioLongPath.FileMode.OpenOrCreate,
                        StaticObjects.FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
                    {
                        ManagementObject objDirectory = new ManagementObject("Win32_Directory.Name=\"" + dir.Replace(@"\", "/") + "\"");
                        using (objDirectory)
                        {
                            ManagementBaseObject outParams = objDirectory.InvokeMethod("Compress", null, null);
                            uint ret = (uint)(outParams.Properties["ReturnValue"].Value);
                        }

                        targetFolder = new DirectoryInfo(dir);
                    }
                }
                /***********************************************************************/
            }
            catch (Exception ex)
            {
                // When the source has vanished in the meantime, it is recorded once in
                // sourceDirsDeleted, with duplicates skipped by Contains, instead of being logged
                // as an error.
                if (!Directory.Exists(srcdir))
                {
                    if (!sourceDirsDeleted.Contains(srcdir))
                    {
                        sourceDirsDeleted.Add(srcdir);
                    }
                }
                else
                    logInfo.WriteError(ex, "Error in copying Dir Attributes for directory " + srcdir);
            }
        }
        List<FileInfo> VerifyFilesWithSystemFile(String[] _files)
        {
            // Builds one FileInfo per input path, in input order. Paths whose FileInfo
            // construction throws are logged and left out, so the result can be shorter than
            // _files.
            List<FileInfo> fileinfolist = new List<FileInfo>();
            foreach (string file in _files)
            {
                try
                {
                    fileinfolist.Add(new FileInfo(file));
                }
                catch (Exception ex)
                {
                    logInfo.WriteError(ex, "error in " + file);
                }
            }
            return fileinfolist;

        }
        private DirectoryInfo FindValidTempInntermediateRoot(string _fullname, string _source, string UncPath)
        {
            // Maps _fullname onto the same relative location under UncPath. For example, _source
            // "C:\Data", _fullname "C:\Data\a\b" and UncPath "\\srv\share" give "a\b" and then
            // "\\srv\share\a\b".
            string remainingSourcePath = "";
            if (_fullname.StartsWith(_source, StringComparison.CurrentCultureIgnoreCase))
                remainingSourcePath = _fullname.Substring(_source.Length);
            // The leading separator is stripped so Path.Combine treats the remainder as relative.
            // When _fullname does not start with _source, the remainder is empty and UncPath
            // itself is returned.
            if (remainingSourcePath.Length > 0 && remainingSourcePath.Substring(0, 1) == (@"\"))
                remainingSourcePath = remainingSourcePath.Substring(1);
            DirectoryInfo di;
            di = new DirectoryInfo(Path.Combine(UncPath, remainingSourcePath));
            return di;
        }
        private Boolean ServiceExist(string ServiceName)
        {
            // Returns true only when the service exists and is currently Running. For an unknown
            // service, reading Status throws, and the exception leaves the result false.
            bool ServiceExist = false;
            try
            {
                using (ServiceController availableServiceController = new ServiceController(ServiceName))
                    ServiceExist = availableServiceController.Status == ServiceControllerStatus.Running;

            }
            catch (Exception ex)
            {

            }
            return ServiceExist;
        }
        private void CollectDirectory(String fullname, List<string> directoryCollection, List<string> filesCollection)
        {
            // Checking cancellation first lets a parallel scan stop at the next path it visits.
            para.CancellationToken.ThrowIfCancellationRequested();
            // Paths that are not existing directories, including ones deleted since they were
            // enumerated, go to filesCollection. Both lists share listLock, so adds to either list
            // are serialized.
            if (Directory.Exists(fullname))
            {
                lock (listLock)
                {
                    directoryCollection.Add(fullname);
                }
            }
            else
            {
                lock (listLock)
                {
                    filesCollection.Add(fullname);
                }
            }
        }
        #region "Serialize and Deserialize Objects for skiping the directory that has been scanned/Estimation/FileHandling"
        /// <summary>
        /// This function helps us to cache all the directory in application folder to host or skip all the directory that has been proccessed 
        /// </summary>
        /// <param name="filename">filename goes here - could be "backupList" or "SkipList" as of today but this function can be use for any object to serilize</param>
        /// <param name="obj">object type is a list as of today you can use serealize for any object as its generic type</param>
        /// <returns></returns>
        private bool Serialize(string filename, List<DirectoryInfo> obj)
        {
            // Writes one FullName per line and skips null entries. FileMode.Create overwrites any
            // earlier file. I/O errors propagate to the caller, so true is the only value ever
            // returned.
            System.IO.Stream fs = System.IO.File.Open(filename, System.IO.FileMode.Create);
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fs))
            {
                foreach (DirectoryInfo directory in obj)
                {
                    if (directory != null)
                        writer.WriteLine(directory.FullName);
                }
            }
            fs.Close();
            // The caller's list is emptied after saving, so the caller must reload it with
            // DeSerialize if it needs the entries again.
            obj.Clear();// here scope of object is locally. we need to clear otherwise memory intensive for the process. so destroying and renewing at a time.
            return true;
        }
        /// <summary>
        /// Deserializing stored object should read from disk. up after this point file blocked by the system unless explicitly Close() connection.
        /// </summary>
        /// <param name="filename">name of the file which is type of object.</param>
        /// <returns></returns>
        private List<DirectoryInfo> DeSerialize(string filename)
        {
            List<DirectoryInfo> obj = null;
            // FileMode.Open throws if the file is missing. Blank lines are skipped, so a file
            // written by Serialize reads back as the same non-null directories in the same order.
            System.IO.Stream fs = System.IO.File.Open(filename, System.IO.FileMode.Open);
            obj = new List<DirectoryInfo>();
            using (System.IO.StreamReader reader = new System.IO.StreamReader(fs))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                        obj.Add(new DirectoryInfo(line));
                }
            }
            fs.Close();
            return obj;
        }
        #endregion
        #region "Write To list | general function to add value to a global object with scope "

        /// <summary>
        /// listname selects a counter, a lock and a log file path. The counter is incremented
        /// atomically in every known case. The value goes into listReference when logInSplitFiles
        /// is false, and is appended to the category's log file otherwise.
        /// </summary>
        private void WriteTolist(string listname, ref  List<string> listReference, string value)
        {
            //here switch case with respective list sent as a string and reference by referene objec to append this value to its value
            switch (listname)
            {
                case "_filesNotAttributeSetOnTarget":
                    System.Threading.Interlocked.Increment(ref totalFilesAttributesOrSecurityNotSetOnTarget);
                    // Each category has its own lock, so writers of different categories do not
                    // block each other. Within one category, list adds and file appends are
                    // serialized so lines are not interleaved.
                    lock (filesAttributesNotSetLock)
                    {
                        if (logInSplitFiles == false)
                        {
                            listReference.Add(value);
                        }
                        else
                            WriteFilesOnFile(LogfilesAttributesOrSecurityNotSetOnTarget, value);
                    }
                    break;
                case "_filesNotSyncOnTarget":
                    System.Threading.Interlocked.Increment(ref totalFilesNotSyncedOnTarget);
                    lock (filesNotSyncedLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(LogfilesNotSyncedOnTarget, value);
                    }
                    break;
                case "_filesLockedOnTarget":
                    System.Threading.Interlocked.Increment(ref totalFilesLockedOnTarget);
                    lock (filesLockedOnTargetLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(LogfilesLockedOnTarget, value);
                    }
                    break;
                case "_dirsNotSyncOnTarget":
                    System.Threading.Interlocked.Increment(ref totalDirectoriesNotSyncedOnTarget);
                    lock (dirsNotSyncedLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(logDirectoriesNotSyncedOntarget, value);
                    }
                    break;
                case "_filesSyncOnTarget":
                    System.Threading.Interlocked.Increment(ref TotalFilesSyncedOnTarget);
                    lock (filesSyncedLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(LogfilesSyncedOnTarget, value);
                    }
                    break;
                case "_dirsSyncOnTarget":
                    System.Threading.Interlocked.Increment(ref TotalDirectoriesSyncedOnTarget);
                    lock (dirsSyncedLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(LogdirectoriesSyncedOnTarget, value);
                    }
                    break;
                case "_filesNotDeleteOnSourceAfterMove":
                    System.Threading.Interlocked.Increment(ref totalFilesNotDeletedOnSource);
                    lock (filesNotDeletedLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(LogfilesNotDeletedOnSource, value);
                    }
                    break;
                case "_filesSecurityNotCopiedtoTarget":
                    System.Threading.Interlocked.Increment(ref totalFilesSecurityNotAppliedOnTarget);
                    lock (filesSecurityNotAppliedLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(LogfilesSecurityNotAppliedOnTarget, value);
                    }
                    break;
                case "_dirsSecurityNotCopiedtoTarget":
                    System.Threading.Interlocked.Increment(ref totalDirsSecurityNotAppliedOnTarget);
                    lock (dirsSecurityNotAppliedLock)
                    {
                        if (logInSplitFiles == false)
                            listReference.Add(value);
                        else
                            WriteFilesOnFile(LogdirsSecurityNotAppliedOnTarget, value);
                    }
                    break;
                // This category only counts, and the value is not stored anywhere.
                case "_filesCopiedOnTarget":
                    System.Threading.Interlocked.Increment(ref totalFilesCopiedOnTarget);
                    break;
                default:
                    // An unknown list name is logged and no counter changes, so callers must pass
                    // one of the exact strings above.
                    logInfo.WriteError(listname + " list not found.", false);
                    break;
            }
        }

        private void WriteFilesOnFile(string listfilepath, string value)
        {
            try
            {
                // Each call opens the file, appends one line and closes it, creating the file if
                // needed. Any failure is swallowed, so that entry is silently dropped.
                using (System.IO.StreamWriter file = System.IO.File.AppendText(listfilepath))
                {
                    file.WriteLine(value);
                }
            }
            catch (Exception ex)
            {
                //if write on disks failed - don't write to the disk. maybe possible disk error.
            }
        }
        #endregion
        /// <summary>
        /// Check normal file for virtual attributes
        /// </summary>
        /// <param name="filePath">Provide a valid Long file path to get check info about file attribute </param>
        /// <returns></returns>
        private bool IsAttribVirtual(string filePath)
        {
            try
            {
                // The file is opened for reading only to get a FileStream for the overload below.
                // An open failure is logged and reported as not virtual.
                using (System.IO.FileStream fileStream = System.IO.File.OpenRead(filePath))
                {
                    return IsAttribVirtual(fileStream);
                }
            }
            catch (Exception ex)
            {
                logInfo.WriteError(ex);
            }
            return false;
        }

        /// <summary>
        /// Check stream of file and test for virtual attributes.
        /// </summary>
        /// <param name="inputStream">Provide a Stream to check info about file attribute </param>
        /// <returns></returns>
        private bool IsAttribVirtual(System.IO.Stream inputStream)
        {
            // the file system attributes of the stream's file
            System.IO.FileStream fileStream = inputStream as System.IO.FileStream;
            // Any stream that is not a FileStream has no file name to inspect, so it is treated as
            // not virtual.
            if (fileStream == null)
                return false;
            // Reads the attributes again through the stream's file name and tests only the
            // FILE_ATTRIBUTE_REPARSE_POINT bit. Files carrying other attribute bits along with it
            // still count as virtual.
            return ((int)new FileInfo(fileStream.Name).Attributes & FILE_ATTRIBUTE_REPARSE_POINT) == FILE_ATTRIBUTE_REPARSE_POINT;
        }
    }
}
