/*
 * Wraps the Win32 calls that the file copy relies on: CopyFileEx flags and progress answers with
 * their callback delegates, kernel32 handle and compression calls, the mapping of generic access
 * bits to file system rights, privilege changes on the process token, connecting to a share and
 * impersonating a user. Privilege.Enable records each privilege's earlier state in
 * CurrentPrivilege, which GetCurrentPrivilege can later put back. ImpersonateUser keeps its
 * impersonation context between Impersonate and Undo, so the two calls are meant to be paired on
 * the same thread.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using FileInfo = VelveVioLongPath.FileInfo;

namespace MelneRia
{
    /// <summary>Flags of kernel32 CopyFileEx</summary>
    [Flags]
    public enum CopyFileOptions
    {
        None = 0,
        FailIfExists = 0x1,
        Restartable = 0x2,
        NoBuffering = 0x1000,
        /// <summary>
        /// This is the same bit as NoBuffering, so combining the two still sets a single flag.
        /// </summary>
        COPY_FILE_NO_BUFFERING = NoBuffering
    }

    /// <summary>Answers of the CopyFileEx progress routine (PROGRESS_CONTINUE, _CANCEL, _STOP, _QUIET)</summary>
    public enum CopyFileCallbackAction
    {
        /// <summary>
        /// These values equal the Win32 PROGRESS_ codes, so they can be returned straight from a
        /// progress routine: Continue goes on, Cancel ends the copy and deletes the target, Stop
        /// ends it so that a restartable copy can resume, and Quiet goes on with no further
        /// callbacks.
        /// </summary>
        Continue = 0,
        Cancel = 1,
        Stop = 2,
        Quiet = 3
    }

    public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred);

    public delegate CopyFileCallbackAction BlockCopyFileCallback(FileInfo file, long totalBytesTransferred, long bytesSaved, bool hasError);

    public static class Constants
    {
        public const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x400;
    }

    /// <summary>kernel32 calls and objects shared by all copies</summary>
    public static class StaticObjects
    {
        public static readonly object _lockLockedFileObj = new object();
        public const uint FSCTL_SET_COMPRESSION = 0x9C040;
        /// <summary>
        /// A directory handle can only be opened through CreateFile when this flag is passed.
        /// </summary>
        public const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        public static short COMPRESSION_FORMAT_NONE = 0;
        public static short COMPRESSION_FORMAT_DEFAULT = 1;

        /// <summary>Error code of the last platform call</summary>
        public static int GetLastError()
        {
            // The value is only meaningful after an import declared with SetLastError = true. It
            // has to be read before any other platform call overwrites it.
            return Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// lpInBuffer is a ref short so that one of the COMPRESSION_FORMAT values can be passed
        /// with FSCTL_SET_COMPRESSION, which takes a two-byte input buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, ref short lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// CharSet.Unicode binds CreateFileW, which accepts \\?\ long paths. On failure the
        /// returned SafeFileHandle has IsInvalid set.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(string lpFileName, VelveVioLongPath.FileAccess dwDesiredAccess, VelveVioLongPath.FileShare dwShareMode, IntPtr lpSecurityAttributes, VelveVioLongPath.FileMode dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
    }

    public static class GenericRight
    {
        /// <summary>Turns the generic rights bits of an access rule into the file system rights they stand for</summary>
        public static FileSystemRights MapGenericRightsToFileSystemRights(FileSystemRights rights)
        {
            int value = (int)rights;
            // Keeps the specific and standard rights and drops the four generic bits, which are
            // then translated below.
            FileSystemRights mapped = (FileSystemRights)(value & 0x0FFFFFFF);
            // The unchecked cast is needed because 0x80000000 is the sign bit of an int. For
            // example, 0xA0000000 (generic read and execute) maps to Read | ExecuteFile |
            // ReadAttributes | ReadPermissions | Synchronize.
            if ((value & unchecked((int)0x80000000)) != 0) mapped |= FileSystemRights.Read | FileSystemRights.Synchronize;
            if ((value & 0x40000000) != 0) mapped |= FileSystemRights.Write | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
            if ((value & 0x20000000) != 0) mapped |= FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
            if ((value & 0x10000000) != 0) mapped |= FileSystemRights.FullControl;
            return mapped;
        }
    }

    public class SystemInfo
    {
        public bool Is64Bit { get { return Environment.Is64BitOperatingSystem; } }
    }

    /// <summary>Enables the take-ownership and restore privileges of the process token</summary>
    public class Privilege
    {
        /// <summary>
        /// With Pack = 4, Luid sits at offset 4, giving the 16-byte layout of TOKEN_PRIVILEGES with
        /// one entry. Default packing would align the long to 8 and insert padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int length, ref TokenPrivileges previousState, ref int returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        /// <summary>State of the privileges before Enable</summary>
        public TokenPrivileges[] CurrentPrivilege { get; private set; }

        public void Enable()
        {
            string[] names = { "SeTakeOwnershipPrivilege", "SeRestorePrivilege" };
            CurrentPrivilege = new TokenPrivileges[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                long luid;
                if (!LookupPrivilegeValue(null, names[i], out luid)) throw new Win32Exception();
                // Attributes 2 is SE_PRIVILEGE_ENABLED. Adjust returns the privilege's state from
                // before this change, so CurrentPrivilege can later be passed to
                // GetCurrentPrivilege to restore it.
                CurrentPrivilege[i] = Adjust(new TokenPrivileges { Count = 1, Luid = luid, Attributes = 2 });
            }
        }

        /// <summary>Puts the privileges back in the given state</summary>
        public static void GetCurrentPrivilege(TokenPrivileges[] state)
        {
            // A null state, for example when Enable was never called, leaves the token unchanged.
            if (state == null) return;
            foreach (TokenPrivileges privilege in state) Adjust(privilege);
        }

        private static TokenPrivileges Adjust(TokenPrivileges state)
        {
            IntPtr token;
            // 0x28 is TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY. The token handle is closed in finally
            // even when the adjustment throws.
            if (!OpenProcessToken(GetCurrentProcess(), 0x28, out token)) throw new Win32Exception();
            try
            {
                TokenPrivileges previous = new TokenPrivileges();
                int length = 0;
                if (!AdjustTokenPrivileges(token, false, ref state, Marshal.SizeOf(state), ref previous, ref length)) throw new Win32Exception();
                return previous;
            }
            finally
            {
                StaticObjects.CloseHandle(token);
            }
        }
    }

    /// <summary>Logs on to a network share with the job's credentials</summary>
    public static class RemoteAccess
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NetResource
        {
            public int Scope;
            /// <summary>
            /// Type 1 is RESOURCETYPE_DISK.
            /// </summary>
            public int Type = 1;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NetResource resource, string password, string user, int flags);

        /// <summary>Connects to the share of the path; returns the error text, empty on success</summary>
        public static string connectToRemote(string remoteUNC, string username, string password)
        {
            // With no LocalName the share is connected without a drive letter, and flags 0 means
            // the connection is not remembered. WNetAddConnection2 returns its error code directly
            // instead of through the last-error value.
            int error = WNetAddConnection2(new NetResource { RemoteName = remoteUNC }, password, username, 0);
            return error == 0 ? string.Empty : new Win32Exception(error).Message;
        }
    }

    /// <summary>Runs the current thread as another Windows user</summary>
    public class ImpersonateUser
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int provider, out IntPtr token);

        private WindowsImpersonationContext context;

        public bool Impersonate(string domain, string user, string password)
        {
            IntPtr token;
            // Logon type 9 is LOGON32_LOGON_NEW_CREDENTIALS: the thread keeps its local identity
            // and uses the given credentials only for outbound network access. On failure this
            // returns false instead of throwing.
            if (!LogonUser(user, domain, password, 9, 0, out token)) return false;
            // the thread keeps its own reference to the token: the handles are closed here
            try
            {
                using (WindowsIdentity identity = new WindowsIdentity(token))
                    context = identity.Impersonate();
            }
            finally
            {
                StaticObjects.CloseHandle(token);
            }
            return true;
        }

        public void Undo()
        {
            // Returns the thread to its earlier identity. Clearing context makes a second Undo do
            // nothing.
            if (context != null) context.Undo();
            context = null;
        }
    }
}
