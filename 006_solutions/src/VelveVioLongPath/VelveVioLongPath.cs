// VelveVioLongPath: the product's long-path file system wrappers (File, Directory, FileInfo,
// DirectoryInfo, Path, Helpers, LongPathCommon) used by the copy engine. Each member hands on to System.IO.
using System;
using System.Linq;
using System.Security.AccessControl;

namespace VelveVioLongPath
{
    /// <summary>Creation disposition (the Win32 values, equal to System.IO.FileMode)</summary>
    public enum FileMode { Open = 3, OpenOrCreate = 4 }

    /// <summary>Desired access (the Win32 generic rights)</summary>
    [Flags]
    public enum FileAccess : uint { GenericRead = 0x80000000, GenericWrite = 0x40000000, ReadWrite = GenericRead | GenericWrite }

    /// <summary>Share mode (the Win32 values, equal to System.IO.FileShare)</summary>
    [Flags]
    public enum FileShare { None = 0, Read = 1, Write = 2 }

    /// <summary>
    /// Values match System.IO.SearchOption, so Directory.GetFiles casts this enum straight across.
    /// </summary>
    public enum SearchOption { TopDirectoryOnly = 0, AllDirectories = 1 }

    /// <summary>
    /// Converts a path between its plain form and its form with the \\?\ prefix. Every other class
    /// here strips the prefix before it calls System.IO.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The prefix is four characters long, which is why GetNormalPath cuts 4 characters, or 8
        /// when UNC\ follows.
        /// </summary>
        private const string LongPathPrefix = @"\\?\";

        /// <summary>Returns the path without its long-path prefix</summary>
        public static string GetNormalPath(string path)
        {
            // The UNC test must come first because a long UNC path also starts with the plain
            // prefix. \\?\UNC\server\share\a loses its first 8 characters and gets \\ back, giving
            // \\server\share\a; the next line alone would give UNC\server\share\a. A null path
            // throws NullReferenceException here.
            if (path.StartsWith(LongPathPrefix + @"UNC\")) return @"\\" + path.Substring(8);
            // \\?\C:\data becomes C:\data. A path without the prefix comes back unchanged, so
            // calling this on a plain path does nothing.
            return path.StartsWith(LongPathPrefix) ? path.Substring(4) : path;
        }

        /// <summary>Returns the path as the Win32 API takes it beyond 260 characters</summary>
        public static string GetLongWin32Path(string path)
        {
            // Off Windows, where the separator is not a backslash, the path is left alone. A path
            // that already has the prefix is not prefixed twice.
            if (System.IO.Path.DirectorySeparatorChar != '\\' || path.StartsWith(LongPathPrefix)) return path;
            // \\server\share\x becomes \\?\UNC\server\share\x and C:\x becomes \\?\C:\x. Anything
            // else, relative paths included, just gets the prefix in front.
            return path.StartsWith(@"\\") ? LongPathPrefix + @"UNC\" + path.Substring(2) : LongPathPrefix + path;
        }
    }

    public static class LongPathCommon
    {
        /// <summary>Returns the path without its drive or share</summary>
        public static string RemoveDrive(string path)
        {
            string normal = Helpers.GetNormalPath(path);
            // The root is measured on the plain path. On Windows, \\?\C:\data\a.txt has root C:\
            // (3 characters) and leaves data\a.txt, while \\server\share\x leaves \x with its
            // leading separator. A relative path has an empty root and comes back whole.
            return normal.Substring(System.IO.Path.GetPathRoot(normal).Length);
        }
    }

    public static class Path
    {
        /// <summary>Joins a folder and a relative path (a leading separator does not make it absolute)</summary>
        public static string Combine(string path1, string path2)
        {
            // System.IO.Path.Combine returns the second path alone when it is rooted, so its
            // leading separators are trimmed first: C:\dst with \sub\a.txt gives C:\dst\sub\a.txt,
            // not \sub\a.txt. Only the first path loses a long-path prefix.
            return System.IO.Path.Combine(Helpers.GetNormalPath(path1), path2.TrimStart('\\', '/'));
        }

        public static string GetFileName(string path)
        {
            return System.IO.Path.GetFileName(Helpers.GetNormalPath(path));
        }
    }

    /// <summary>
    /// Not static: GetAccessControl, Encrypt and Decrypt are instance methods and need a File
    /// object, while the other members are called on the type.
    /// </summary>
    public class File
    {
        /// <summary>
        /// Each call takes a path with or without the long prefix, because the prefix is removed
        /// before System.IO sees the path.
        /// </summary>
        public static bool Exists(string path) { return System.IO.File.Exists(Helpers.GetNormalPath(path)); }
        public static void Delete(string path) { System.IO.File.Delete(Helpers.GetNormalPath(path)); }
        public static System.IO.FileAttributes GetAttributes(string path) { return System.IO.File.GetAttributes(Helpers.GetNormalPath(path)); }
        public static void SetAttributes(string path, System.IO.FileAttributes attributes) { System.IO.File.SetAttributes(Helpers.GetNormalPath(path), attributes); }
        public static DateTime GetCreationTime(string path) { return System.IO.File.GetCreationTime(Helpers.GetNormalPath(path)); }
        public static DateTime GetLastWriteTime(string path) { return System.IO.File.GetLastWriteTime(Helpers.GetNormalPath(path)); }
        public static DateTime GetLastAccessTime(string path) { return System.IO.File.GetLastAccessTime(Helpers.GetNormalPath(path)); }
        public static void SetCreationTime(string path, DateTime time) { System.IO.File.SetCreationTime(Helpers.GetNormalPath(path), time); }
        public static void SetLastWriteTime(string path, DateTime time) { System.IO.File.SetLastWriteTime(Helpers.GetNormalPath(path), time); }
        public static void SetLastAccessTime(string path, DateTime time) { System.IO.File.SetLastAccessTime(Helpers.GetNormalPath(path), time); }

        public static System.IO.FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The Win32 generic rights sit in the top bits (0x80000000 and 0x40000000), while
            // System.IO.FileAccess uses Read=1 and Write=2. So the bits are mapped one by one
            // instead of cast: ReadWrite gives Read|Write, and a value with neither bit gives 0.
            System.IO.FileAccess ioAccess = (access & FileAccess.GenericRead) != 0 ? System.IO.FileAccess.Read : 0;
            if ((access & FileAccess.GenericWrite) != 0) ioAccess |= System.IO.FileAccess.Write;
            // Mode and share are cast directly because their values equal System.IO.FileMode and
            // System.IO.FileShare (Open=3, OpenOrCreate=4; None=0, Read=1, Write=2). The caller
            // owns the returned stream and must dispose it.
            return System.IO.File.Open(Helpers.GetNormalPath(path), (System.IO.FileMode)mode, ioAccess, (System.IO.FileShare)share);
        }

        public FileSecurity GetAccessControl(string path) { return System.IO.File.GetAccessControl(Helpers.GetNormalPath(path)); }
        public void Encrypt(string path) { System.IO.File.Encrypt(Helpers.GetNormalPath(path)); }
        public void Decrypt(string path) { System.IO.File.Decrypt(Helpers.GetNormalPath(path)); }
    }

    public static class Directory
    {
        public static bool Exists(string path) { return System.IO.Directory.Exists(Helpers.GetNormalPath(path)); }
        public static void CreateDirectory(string path) { System.IO.Directory.CreateDirectory(Helpers.GetNormalPath(path)); }
        public static void Delete(string path, bool recursive) { System.IO.Directory.Delete(Helpers.GetNormalPath(path), recursive); }
        /// <summary>
        /// Entries are built from the stripped path, so they come back in plain form, without the
        /// long prefix.
        /// </summary>
        public static string[] GetDirectories(string path) { return System.IO.Directory.GetDirectories(Helpers.GetNormalPath(path)); }
        public static string[] GetFiles(string path) { return System.IO.Directory.GetFiles(Helpers.GetNormalPath(path)); }
        public static string[] GetFiles(string path, string pattern, SearchOption option) { return System.IO.Directory.GetFiles(Helpers.GetNormalPath(path), pattern, (System.IO.SearchOption)option); }
        public static DateTime GetCreationTime(string path) { return System.IO.Directory.GetCreationTime(Helpers.GetNormalPath(path)); }
        public static DateTime GetLastWriteTime(string path) { return System.IO.Directory.GetLastWriteTime(Helpers.GetNormalPath(path)); }
        public static DateTime GetLastAccessTime(string path) { return System.IO.Directory.GetLastAccessTime(Helpers.GetNormalPath(path)); }
        public static void SetCreationTime(string path, DateTime time) { System.IO.Directory.SetCreationTime(Helpers.GetNormalPath(path), time); }
        public static void SetLastWriteTime(string path, DateTime time) { System.IO.Directory.SetLastWriteTime(Helpers.GetNormalPath(path), time); }
        public static void SetLastAccessTime(string path, DateTime time) { System.IO.Directory.SetLastAccessTime(Helpers.GetNormalPath(path), time); }
    }

    /// <summary>A file; two FileInfo of the same full name are equal</summary>
    public class FileInfo
    {
        /// <summary>
        /// Built from the plain path, so FullName, Name and DirectoryName never carry the long
        /// prefix.
        /// </summary>
        private readonly System.IO.FileInfo info;

        public FileInfo(string fileName) { info = new System.IO.FileInfo(Helpers.GetNormalPath(fileName)); }

        public string FullName { get { return info.FullName; } }
        public string Name { get { return info.Name; } }
        public string DirectoryName { get { return info.DirectoryName; } }
        public long Length { get { return info.Length; } }
        /// <summary>
        /// Refreshes first, so a file created or deleted since this object was built is seen.
        /// Length and IsReadOnly do not refresh and give what System.IO.FileInfo read on first use.
        /// </summary>
        public bool Exists { get { info.Refresh(); return info.Exists; } }
        public bool IsReadOnly { get { return info.IsReadOnly; } set { info.IsReadOnly = value; } }
        public System.IO.FileAttributes Attributes { get { info.Refresh(); return info.Attributes; } set { info.Attributes = value; } }
        public void Delete() { info.Delete(); }

        /// <summary>
        /// FullName is compared with ordinal, case-sensitive string equality, so C:\A.txt and
        /// c:\a.txt are not equal. GetHashCode uses the same string, so equal objects hash alike as
        /// dictionary or set keys.
        /// </summary>
        public override bool Equals(object obj) { return obj is FileInfo other && other.FullName == FullName; }
        public override int GetHashCode() { return FullName.GetHashCode(); }
        public override string ToString() { return FullName; }
    }

    /// <summary>A folder; two DirectoryInfo of the same full name are equal</summary>
    public class DirectoryInfo
    {
        private readonly System.IO.DirectoryInfo info;

        /// <summary>
        /// As in FileInfo, the wrapped object gets the plain path, so no name it hands out carries
        /// the long prefix.
        /// </summary>
        public DirectoryInfo(string path) { info = new System.IO.DirectoryInfo(Helpers.GetNormalPath(path)); }

        public string FullName { get { return info.FullName; } }
        public string Name { get { return info.Name; } }
        /// <summary>
        /// Null at a root such as C:\; otherwise a new wrapper around the parent's full name.
        /// </summary>
        public DirectoryInfo Parent { get { return info.Parent == null ? null : new DirectoryInfo(info.Parent.FullName); } }
        /// <summary>
        /// Returns a string, not a DirectoryInfo: C:\ for any folder on that drive.
        /// </summary>
        public string Root { get { return info.Root.FullName; } }
        public bool Exists { get { info.Refresh(); return info.Exists; } }
        public System.IO.FileAttributes Attributes { get { info.Refresh(); return info.Attributes; } set { info.Attributes = value; } }
        /// <summary>
        /// Returns only the immediate sub folders, each wrapped anew, so each compares equal to any
        /// other wrapper of the same full name.
        /// </summary>
        public DirectoryInfo[] GetDirectories() { return info.GetDirectories().Select(d => new DirectoryInfo(d.FullName)).ToArray(); }
        public void Delete(bool recursive) { info.Delete(recursive); }

        /// <summary>Returns the sub folder of the given relative path, creating it when asked</summary>
        public DirectoryInfo CreateSubdirectory(string path, bool create)
        {
            // Path.Combine trims leading separators, so \logs still lands under this folder rather
            // than at the drive root.
            DirectoryInfo sub = new DirectoryInfo(Path.Combine(FullName, path));
            // Directory.CreateDirectory makes every missing parent and leaves an existing folder
            // alone. With create false, nothing on disk changes and the returned folder may not
            // exist.
            if (create) Directory.CreateDirectory(sub.FullName);
            return sub;
        }

        /// <summary>
        /// Equality and hash both use FullName, case-sensitively, as in FileInfo.
        /// </summary>
        public override bool Equals(object obj) { return obj is DirectoryInfo other && other.FullName == FullName; }
        public override int GetHashCode() { return FullName.GetHashCode(); }
        public override string ToString() { return FullName; }
    }
}
