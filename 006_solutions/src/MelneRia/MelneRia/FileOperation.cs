namespace MelneRia
{
    using VelveVio.BlockCopyEngine;
    using VelveVio.Common;
    using VelveVio.DAL;
    using VelveVio.FilePath;
    using VelveVioLongPath;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using vssWrapper;

    public partial class FileOperation
    {
        private void SyncDirPath()
        {
            List<DirectoryInfo> source = new List<DirectoryInfo>();
            try
            {
                this.c809fb60290f0861f2719961f6be74a7b.WriteAlways("Syncing directories for MIRROR option, so following additional directories will be remove from destination ", false);
                List<DirectoryInfo> list2 = this.BuildDirectoryList(this.cf8e3b67cedaaecfbe3978e16d9761984, false);
                if ((list2 != null) && (list2.Count > 0))
                {
                    source.AddRange(list2.ConvertAll<DirectoryInfo>(new Converter<DirectoryInfo, DirectoryInfo>(FileOperation.ConvertDirectory)));
                }
                string fullName = "";
                foreach (DirectoryInfo current in source)
                {
                    try
                    {
                        fullName = current.FullName;
                        DirectoryInfo srcDir = this.GetPathRoot(current.FullName, this.cf8e3b67cedaaecfbe3978e16d9761984, this.ca66c6d355e7785030f1e86a10db1ed06);
                        if (!Directory.Exists(srcDir.FullName) && Directory.Exists(fullName))
                        {
                            current.Attributes = FileAttributes.Normal;
                            current.Delete(true);
                            this.AddDirsIntoList("_dirsSyncOnTarget", ref this.cd1b4fc8eaded36a2b9342d17f194dbce, fullName);
                        }
                    }
                    catch (Exception exception)
                    {
                        this.c809fb60290f0861f2719961f6be74a7b.WriteError(exception, "Error in Sync directory " + fullName);
                        this.AddDirsIntoList("_dirsNotSyncOnTarget", ref this.c55f1119b369828b375b2747c0f1cb36e, fullName);
                    }
                }
            }
            catch (Exception exception)
            {
                this.c809fb60290f0861f2719961f6be74a7b.WriteError(exception, "Error in Sync directory " + this.cf8e3b67cedaaecfbe3978e16d9761984);
            }
        }

        private void CreateDirPath()
        {
            string path = "";
            try
            {
                foreach (DirectoryInfo current in this.c01f13430ab7c19513d054b4e2577d26b)
                {
                    DirectoryInfo destDir = this.GetPathRoot(current.FullName, this.ca66c6d355e7785030f1e86a10db1ed06, this.cf8e3b67cedaaecfbe3978e16d9761984);
                    this.CreateDirectory(destDir, true);
                }
            }
            catch (Exception exception)
            {
                this.c809fb60290f0861f2719961f6be74a7b.WriteError(exception, "Error in creating directory " + Path.Combine(this.cf8e3b67cedaaecfbe3978e16d9761984, path));
            }
        }

        private void CreateDirectory(DirectoryInfo dir, bool countStats = true)
        {
            if ((dir.Parent != null) && (dir.Parent.ToString() != "UNC") && !dir.Parent.Exists)
            {
                this.CreateDirectory(dir.Parent, true);
            }
            if ((dir.FullName != dir.Root.ToString()) && !Directory.Exists(dir.FullName))
            {
                Directory.CreateDirectory(dir.FullName);
                StaticObjects.GetLastError();
                if (countStats)
                {
                    Interlocked.Increment(ref this.c634cdca03357436c0a10d5b21ba21869.totalDirCreated);
                }
            }
            else if (countStats)
            {
                Interlocked.Increment(ref this.c634cdca03357436c0a10d5b21ba21869.totalDirCreationSkipped);
            }
        }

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
                }
                StaticObjects.GetLastError();
                if (countStats)
                {
                    Interlocked.Increment(ref this.c634cdca03357436c0a10d5b21ba21869.totalDirCreated);
                }
            }
            else if (countStats)
            {
                Interlocked.Increment(ref this.c634cdca03357436c0a10d5b21ba21869.totalDirCreationSkipped);
            }
        }

        private void CopyFiles(string[] patterns, string destination)
        {
            try
            {
                this.c809fb60290f0861f2719961f6be74a7b.WriteAlways("Now Copying Files in destination directory on various threads", false);
                this.c6b91dc99c261ead8fbfaa78a02d236bf.TaskScheduler = null;
                this.c6b91dc99c261ead8fbfaa78a02d236bf.MaxDegreeOfParallelism = Convert.ToInt32(this.c6b4036c9bd866c67c6425e85cd29f249);
                Parallel.ForEach<FileInfo>(this.cf9aea60d033894fc83cbbbbcd91ea53b, this.c6b91dc99c261ead8fbfaa78a02d236bf, delegate (FileInfo file)
                {
                    this.CopyFile(file, patterns, destination);
                });
                this.c809fb60290f0861f2719961f6be74a7b.WriteAlways("Copying Files completed on various threads", false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                this.c809fb60290f0861f2719961f6be74a7b.WriteError(exception, "");
            }
        }
    }
}
