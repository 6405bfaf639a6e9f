using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Accesss = VelveVio.DAL.Security.BlockPath;
using VelveVio.Common;
using vShadow;
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using VelveVio.DAL.Security;
using VelveVioLongPath;
using log4net;
using System.Security.AccessControl;
using VelveVio.BlockCopyEngine;
using Security;
using DirectoryInfo = VelveVioLongPath.DirectoryInfo;
using FileInfo = VelveVioLongPath.FileInfo;
using ConsoleApplication1;
using System.IO;
using System.Management.Instrumentation;

namespace MelneRia
{
    public partial class FileOperation
    {
        private void ExcludeDirectories(string[] includeList, string[] excludeList)
        {
            if (excludeList.Length <= 0)
                return;

            List<DirectoryInfo> excluded = new List<DirectoryInfo>();
            c809fb60290f0861f2719961f6be74a7b.WriteAlways("Excluding directories from source folder " + ca66c6d355e7785030f1e86a10db1ed06, false);

            foreach (string entry in excludeList)
            {
                List<DirectoryInfo> found;
                if (entry.Contains("\\"))
                {
                    found = c99ae8d33ceb10e304da2e7f7580f4a2d(entry, true);
                    if (found != null && found.Count > 0)
                        excluded.AddRange(found.ConvertAll<DirectoryInfo>(c84f88c977e1dc506ac93650671e486e3));
                    if (found != null)
                        found.Clear();
                    excluded.Add(new DirectoryInfo(entry));
                }
                else
                {
                    found = c3a738e79a7955dbb1719be75da20f9cc(ca66c6d355e7785030f1e86a10db1ed06, entry, true);
                    if (found != null && found.Count > 0)
                        excluded.AddRange(found.ConvertAll<DirectoryInfo>(cb95176d024b024b11128f56842dd3922));
                    if (found != null)
                        found.Clear();
                }
            }

            for (int index = c01f13430ab7c19513d054b4e2577d26b.Count - 1; index >= 0; index--)
            {
                DirectoryInfo dir = c01f13430ab7c19513d054b4e2577d26b[index];
                if (dir == null)
                    continue;
                foreach (DirectoryInfo ex in excluded)
                {
                    string dirName = dir.FullName.ToString().ToLower();
                    string exName = ex.FullName.ToString().ToLower();
                    if (dirName == exName || dirName.IndexOf(exName) == 0)
                        c01f13430ab7c19513d054b4e2577d26b[index] = null;
                }
            }
            c01f13430ab7c19513d054b4e2577d26b = c01f13430ab7c19513d054b4e2577d26b.Where(c6652e2cfbe00ba6037daf7a0132ec236).ToList();

            for (int index = cf9aea60d033894fc83cbbbbcd91ea53b.Count - 1; index >= 0; index--)
            {
                FileInfo file = cf9aea60d033894fc83cbbbbcd91ea53b[index];
                if (file == null)
                    continue;
                foreach (DirectoryInfo ex in excluded)
                {
                    string fileDir = file.DirectoryName.ToString().ToLower();
                    string exName = ex.FullName.ToString().ToLower();
                    if (fileDir == exName || fileDir.IndexOf(exName) == 0)
                        cf9aea60d033894fc83cbbbbcd91ea53b[index] = null;
                }
            }
            cf9aea60d033894fc83cbbbbcd91ea53b = cf9aea60d033894fc83cbbbbcd91ea53b.Where(c4b4def4b6e38db7832f5a674719b4a6e).ToList();
        }

        private void IncludeDirectories(string[] sourceList, string[] includeList, bool keepIncluded)
        {
            if (includeList.Length <= 0)
                return;

            c809fb60290f0861f2719961f6be74a7b.WriteAlways("Including all accessible directories from source folder and sub folders " + ca66c6d355e7785030f1e86a10db1ed06, false);
            cf9aea60d033894fc83cbbbbcd91ea53b = new List<FileInfo>();
            c01f13430ab7c19513d054b4e2577d26b = new List<DirectoryInfo>();

            foreach (string entry in includeList)
            {
                List<DirectoryInfo> found;
                if (entry.Contains("\\"))
                {
                    found = c99ae8d33ceb10e304da2e7f7580f4a2d(entry, true);
                    if (found != null && found.Count > 0)
                        c01f13430ab7c19513d054b4e2577d26b.AddRange(found.ConvertAll<DirectoryInfo>(cedd364fb2f0f1938fe4f433d22487a4f));
                    c01f13430ab7c19513d054b4e2577d26b.Add(new DirectoryInfo(entry));
                }
                else
                {
                    found = c3a738e79a7955dbb1719be75da20f9cc(ca66c6d355e7785030f1e86a10db1ed06, entry, true);
                    if (found != null && found.Count > 0)
                        c01f13430ab7c19513d054b4e2577d26b.AddRange(found.ConvertAll<DirectoryInfo>(cdd0bde7ba6fcab46893a016943d7b0be));
                }
            }

            c4fdfe6e4c8ce257806236fdcf79a6f4a.Clear();
            if (keepIncluded)
                c4fdfe6e4c8ce257806236fdcf79a6f4a.AddRange(c01f13430ab7c19513d054b4e2577d26b.ConvertAll<DirectoryInfo>(c2b5c39bfe3c1c2cf7eabd14ef5e6be3b));

            c809fb60290f0861f2719961f6be74a7b.WriteAlways("Including all files from source folder and sub folders " + ca66c6d355e7785030f1e86a10db1ed06, false);
            foreach (DirectoryInfo dir in c01f13430ab7c19513d054b4e2577d26b)
            {
                cf9aea60d033894fc83cbbbbcd91ea53b.AddRange(c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(dir.FullName, "*.*", VelveVioLongPath.SearchOption.AllDirectories)));
            }
            cf9aea60d033894fc83cbbbbcd91ea53b.AddRange(c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(ca66c6d355e7785030f1e86a10db1ed06, "*.*", VelveVioLongPath.SearchOption.AllDirectories)));
        }

        private void RemoveInvalidPaths(ref string[] paths)
        {
            if (paths.Length <= 0)
                return;

            for (int index = 0; index < paths.Length; index++)
            {
                string path = paths[index];
                if (path.Contains("\\"))
                {
                    if (!(System.IO.Directory.Exists(path) && path.ToLower().StartsWith(ca66c6d355e7785030f1e86a10db1ed06.ToLower())))
                        paths[index] = string.Empty;
                }
            }
            paths = paths.Where(c778ba694b2c0a34fb4a975736688473d).ToArray();
        }

        private void ReportProgress()
        {
            if (c634cdca03357436c0a10d5b21ba21869.totalSize != 0L)
            {
                int percent = (int)Math.Ceiling(c634cdca03357436c0a10d5b21ba21869.totalParseSize * 1d / c634cdca03357436c0a10d5b21ba21869.totalSize * 100d);
                if (percent >= 99)
                    percent = 98;
                c634cdca03357436c0a10d5b21ba21869.progress = percent;
            }

            if (c3bd28d8a884e413d862a5ddd5367bdc6 == null)
                return;

            if (!cc7bc9ecff4b14482acbbda48a798ebcf)
            {
                try
                {
                    if (c4cf1fd983137beadd2b1fa3db2eab597.Trim() != "/DIR")
                    {
                        c634cdca03357436c0a10d5b21ba21869.totalFilestoProcess = cf9aea60d033894fc83cbbbbcd91ea53b.Count;
                        c634cdca03357436c0a10d5b21ba21869.totalRemainingFilestoProcess = cf9aea60d033894fc83cbbbbcd91ea53b.Count;
                    }
                    if (c01f13430ab7c19513d054b4e2577d26b.Count > 0)
                        c634cdca03357436c0a10d5b21ba21869.totalDirtoProcess = c01f13430ab7c19513d054b4e2577d26b.Count;
                    else if (cba1c34ccb8a789bfa863162b8d487f97.Count > 0)
                        c634cdca03357436c0a10d5b21ba21869.totalDirtoProcess = cba1c34ccb8a789bfa863162b8d487f97.Count;
                }
                catch (Exception)
                {
                }
            }

            c3bd28d8a884e413d862a5ddd5367bdc6.Invoke(this, c634cdca03357436c0a10d5b21ba21869);

            if (cf737d785fc24f170729e2c6d7e48ad55 != c634cdca03357436c0a10d5b21ba21869.progress || cbb528c7682664389f70cbb5d6d915a65 != c634cdca03357436c0a10d5b21ba21869.status)
            {
                cf737d785fc24f170729e2c6d7e48ad55 = c634cdca03357436c0a10d5b21ba21869.progress;
                cbb528c7682664389f70cbb5d6d915a65 = c634cdca03357436c0a10d5b21ba21869.status;
                c19d3bbbf3b29639db27984785bfdf609(cf737d785fc24f170729e2c6d7e48ad55.ToString(), cbb528c7682664389f70cbb5d6d915a65, "0");
            }
        }

        private void ProgressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (ca179ab6e8213cbc7de6b81250ab0cb62)
            {
                try
                {
                    c6e70f4020b7439a9f14f147b42a18d9a.Enabled = false;
                    ReportProgress();
                }
                catch (Exception)
                {
                }
                finally
                {
                    c6e70f4020b7439a9f14f147b42a18d9a.Enabled = true;
                }
            }
        }

        private CopyFileCallbackAction BlockCopyProgressCallback(FileInfo file, long copiedBytes, long savedBytes, bool completed)
        {
            lock (ca179ab6e8213cbc7de6b81250ab0cb62)
            {
                if (savedBytes != 0L)
                    c634cdca03357436c0a10d5b21ba21869.totalBytesSavedinBlockCopy += savedBytes;

                if (copiedBytes > 0L)
                    CopyProgressCallback(file, null, null, 0L, copiedBytes);

                if (completed && !c2acd412b3f9eef6db161a755c6f3f017.Contains(file.FullName))
                    c2acd412b3f9eef6db161a755c6f3f017.Add(file.FullName);

                if (cts != null && !cts.IsCancellationRequested)
                    return CopyFileCallbackAction.Continue;
                return CopyFileCallbackAction.Cancel;
            }
        }

        private CopyFileCallbackAction CopyProgressCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred)
        {
            FileOperation.cba3857b627cad2b2625d0831d44ab538 closure = new FileOperation.cba3857b627cad2b2625d0831d44ab538();
            closure.c11bc2c7a223eed66f331b357d62d02d0 = source;

            lock (ca179ab6e8213cbc7de6b81250ab0cb62)
            {
                FileProgress fileProgress = c634cdca03357436c0a10d5b21ba21869.fileProgressList.Where(closure.cfb42be6c9814660e7c53c26d683988b0).FirstOrDefault();

                long elapsedTicks = DateTime.Now.Ticks - fileProgress.copyStartTime.Ticks;
                long remainingTicks = 0L;
                if (totalBytesTransferred != 0L)
                    remainingTicks = (long)Math.Floor(elapsedTicks * 1d / totalBytesTransferred * (fileProgress.fileSize - totalBytesTransferred));
                TimeSpan span = TimeSpan.FromTicks(remainingTicks);
                string fileEta = string.Format("{0} Hr:{1} Min:{2} Sec", span.Hours, span.Minutes, span.Seconds);

                long delta = totalBytesTransferred - fileProgress.copiedBytes;
                fileProgress.copiedBytes = totalBytesTransferred;
                fileProgress.progress = (int)Math.Floor(totalBytesTransferred * 1d / closure.c11bc2c7a223eed66f331b357d62d02d0.Length * 100d);
                if (fileProgress.progress < 0)
                    fileProgress.progress = 0;
                fileProgress.remainingBytes = closure.c11bc2c7a223eed66f331b357d62d02d0.Length - totalBytesTransferred;
                fileProgress.eta = fileEta;
                span = new TimeSpan(elapsedTicks);
                fileProgress.elapsedTime = string.Format("{0} Hr:{1} Min:{2} Sec", span.Hours, span.Minutes, span.Seconds);

                Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalParseSize, delta);
                Interlocked.Add(ref c634cdca03357436c0a10d5b21ba21869.totalCopiedSize, delta);

                elapsedTicks = DateTime.Now.Ticks - c634cdca03357436c0a10d5b21ba21869.startTime.Ticks;
                if (c634cdca03357436c0a10d5b21ba21869.totalParseSize != 0L)
                    remainingTicks = (long)Math.Floor(elapsedTicks * 1d / c634cdca03357436c0a10d5b21ba21869.totalParseSize * (c634cdca03357436c0a10d5b21ba21869.totalSize - c634cdca03357436c0a10d5b21ba21869.totalParseSize));
                span = TimeSpan.FromTicks(remainingTicks);
                if (span.Days > 0)
                    c634cdca03357436c0a10d5b21ba21869.eta = string.Format("{0} Day:{1} Hr:{2} Min:{3} Sec", span.Days, span.Hours, span.Minutes, span.Seconds);
                else
                    c634cdca03357436c0a10d5b21ba21869.eta = string.Format("{0} Hr:{1} Min:{2} Sec", span.Hours, span.Minutes, span.Seconds);

                if (cts != null && !cts.IsCancellationRequested)
                    return CopyFileCallbackAction.Continue;
                return CopyFileCallbackAction.Cancel;
            }
        }
    }
}
