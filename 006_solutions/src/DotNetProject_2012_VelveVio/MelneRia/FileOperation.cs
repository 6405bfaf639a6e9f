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
            c809fb60290f0861f2719961f6be74a7b.WriteAlways("Getting all directories of source folder " + ca66c6d355e7785030f1e86a10db1ed06, false);
            c01f13430ab7c19513d054b4e2577d26b = c99ae8d33ceb10e304da2e7f7580f4a2d(ca66c6d355e7785030f1e86a10db1ed06, true);
            cba1c34ccb8a789bfa863162b8d487f97.Clear();

            if (c01f13430ab7c19513d054b4e2577d26b == null)
                c01f13430ab7c19513d054b4e2577d26b = new List<DirectoryInfo>();
            else {
                c01f13430ab7c19513d054b4e2577d26b = c01f13430ab7c19513d054b4e2577d26b.Where(p => p != null).Distinct().Select(p => p).OrderBy(p => p.FullName).ToList();
                if (ForDestintion)
                {
                    c4fdfe6e4c8ce257806236fdcf79a6f4a.AddRange(c01f13430ab7c19513d054b4e2577d26b.ConvertAll(p => p.CreateSubdirectory(LongPathCommon.RemoveDrive(p.FullName), false)));
                }
            }

            if (c4cf1fd983137beadd2b1fa3db2eab597.Trim() != "/DIR")
            {
                c634cdca03357436c0a10d5b21ba21869.CurrentActivity = "Getting all files of source folder and sub folders";

                c809fb60290f0861f2719961f6be74a7b.WriteAlways("Getting all files of source folder and sub folders of " + ca66c6d355e7785030f1e86a10db1ed06, true);
                cf9aea60d033894fc83cbbbbcd91ea53b.AddRange(c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(ca66c6d355e7785030f1e86a10db1ed06, "*.*", SearchOption.TopDirectoryOnly)));

                try
                {
                    c6b91dc99c261ead8fbfaa78a02d236bf.TaskScheduler = null;
                    c6b91dc99c261ead8fbfaa78a02d236bf.MaxDegreeOfParallelism = Convert.ToInt32(c6b4036c9bd866c67c6425e85cd29f249);

                    Parallel.ForEach(c01f13430ab7c19513d054b4e2577d26b, c6b91dc99c261ead8fbfaa78a02d236bf, getFilesUnderEachFolders);
                }
                catch (OperationCanceledException)
                { }
                catch (ThreadAbortException)
                { }
                catch (Exception e)
                {
                    c809fb60290f0861f2719961f6be74a7b.WriteError(e, "");
                }
                c809fb60290f0861f2719961f6be74a7b.WriteAlways("Memory Usage Status : ", true);
            }
        }

        private void getFilesUnderEachFolders(DirectoryInfo FolderPath)
        {
            List<VelveVioLongPath.FileInfo> Files;
            try
            {
                c6b91dc99c261ead8fbfaa78a02d236bf.CancellationToken.ThrowIfCancellationRequested();
                Files = c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(FolderPath.FullName, "*.*", SearchOption.TopDirectoryOnly));
                lock (ca25890f4b9729eaf1158cd139b71e96d)
                {
                    cf9aea60d033894fc83cbbbbcd91ea53b.AddRange(Files);
                }
                Files.Clear();
            }
            catch (System.Security.SecurityException es)
            {
                if (!c6d0909f89ae7655498fdf1e97acfaf88.Contains(FolderPath.FullName))
                {
                    c6d0909f89ae7655498fdf1e97acfaf88.Add(FolderPath.FullName);
                    c809fb60290f0861f2719961f6be74a7b.WriteError(es, "Access not provided to " + FolderPath.FullName);
                }
            }
            catch (System.IO.IOException ie)
            {

                c809fb60290f0861f2719961f6be74a7b.WriteError(ie, "");
            }
            catch (UnauthorizedAccessException ue)
            {
                if (!c6d0909f89ae7655498fdf1e97acfaf88.Contains(FolderPath.FullName))
                {
                    c6d0909f89ae7655498fdf1e97acfaf88.Add(FolderPath.FullName);
                    c809fb60290f0861f2719961f6be74a7b.WriteError(ue, "Access not provided to " + FolderPath.FullName);
                }
            }
        }



        private void populateFileProcessStatus(string[] Exclude, bool updatewithDirectoryCount)
        {
            if (updatewithDirectoryCount)
            {
                c01f13430ab7c19513d054b4e2577d26b = c01f13430ab7c19513d054b4e2577d26b.Where(p => !c634cdca03357436c0a10d5b21ba21869.ExcludeDirectories.Contains(p.FullName)).Distinct().Select(p => p).OrderBy(p => p.FullName).ToList();
                cf9aea60d033894fc83cbbbbcd91ea53b = cf9aea60d033894fc83cbbbbcd91ea53b.Where(p => !cdc4fe448518da9517efb95eaa9e63d3b.Contains(p.FullName)).Distinct().Select(p => p).ToList();
            }

            String regInfocheck = "";
            if (VelveVio.Common.Encryption.GetRegistrationInformation(ref regInfocheck) == null)
            {
                List<VelveVioLongPath.FileInfo> filter = new List<VelveVioLongPath.FileInfo>();
                Hashtable h = new Hashtable();
                foreach (VelveVioLongPath.FileInfo fi in cf9aea60d033894fc83cbbbbcd91ea53b)
                {
                    if (h.ContainsKey(fi.DirectoryName.ToUpper()) && Convert.ToInt32(h[fi.DirectoryName.ToUpper()]) >= 5)
                        continue;
                    if (!h.ContainsKey(fi.DirectoryName.ToUpper()))
                        h.Add(fi.DirectoryName.ToUpper(), 1);
                    else
                        h[fi.DirectoryName.ToUpper()] = Convert.ToInt32(h[fi.DirectoryName.ToUpper()]) + 1;

                    filter.Add(fi);


                }
                cf9aea60d033894fc83cbbbbcd91ea53b = filter;
            }

            if (c4cf1fd983137beadd2b1fa3db2eab597.Trim() != "/DIR")
            {
                c634cdca03357436c0a10d5b21ba21869.totalFilestoProcess = cf9aea60d033894fc83cbbbbcd91ea53b.Count;
                c634cdca03357436c0a10d5b21ba21869.totalRemainingFilestoProcess = cf9aea60d033894fc83cbbbbcd91ea53b.Count;
            }
            c634cdca03357436c0a10d5b21ba21869.totalDirtoProcess = (c01f13430ab7c19513d054b4e2577d26b.Count());

            cc7bc9ecff4b14482acbbda48a798ebcf = true;
        }

        private void keepFilesOfListedFolders(string[] Exclude)
        {
            if (c01f13430ab7c19513d054b4e2577d26b.Count > 0)
            {
                List<string> folders = c01f13430ab7c19513d054b4e2577d26b.Select(p => p.FullName).ToList();
                folders.Add(ca66c6d355e7785030f1e86a10db1ed06);
                cf9aea60d033894fc83cbbbbcd91ea53b = cf9aea60d033894fc83cbbbbcd91ea53b.AsParallel().Join(folders.AsParallel(), p => p.DirectoryName, q => q, (p, q) => p).ToList();
            }
        }



        private void excludeFilesFromList(string[] Exclude)
        {
            
            if (Exclude.Length > 0 && c4cf1fd983137beadd2b1fa3db2eab597.Trim() != "/DIR")
            {
                c809fb60290f0861f2719961f6be74a7b.WriteAlways("Excluding files from source folder " + ca66c6d355e7785030f1e86a10db1ed06, false);

                List<VelveVioLongPath.FileInfo> exclude = new List<VelveVioLongPath.FileInfo>();
                foreach (string ex in Exclude)
                {
                    exclude.AddRange(c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(new DirectoryInfo(ca66c6d355e7785030f1e86a10db1ed06).FullName, ex, SearchOption.TopDirectoryOnly)));
                    foreach (VelveVioLongPath.DirectoryInfo cp in c4fdfe6e4c8ce257806236fdcf79a6f4a)
                    {
                        exclude.AddRange(c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(cp.FullName, ex, SearchOption.TopDirectoryOnly)));
                    }
                }
                if (exclude.Count > 0)
                {
                    List<string> excludeNames = exclude.Select(p => p.FullName).ToList();
                    cf9aea60d033894fc83cbbbbcd91ea53b = cf9aea60d033894fc83cbbbbcd91ea53b.Where(p => !excludeNames.Contains(p.FullName)).ToList();
                }
            }
        }


        
    

        private void includeFilesFromList(string[] InputPath , string[] Include )
        {
            if (Include.Length > 0 && c4cf1fd983137beadd2b1fa3db2eab597.Trim() != "/DIR")
            {
                c809fb60290f0861f2719961f6be74a7b.WriteAlways("Including files from source folder " + ca66c6d355e7785030f1e86a10db1ed06, false);
                List<VelveVioLongPath.FileInfo> include = new List<VelveVioLongPath.FileInfo>();
                foreach (string ex in Include)
                {
                    include.AddRange(c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(new DirectoryInfo(ca66c6d355e7785030f1e86a10db1ed06).FullName, ex, SearchOption.TopDirectoryOnly)));
                    foreach (VelveVioLongPath.DirectoryInfo cp in c4fdfe6e4c8ce257806236fdcf79a6f4a)
                    {
                        include.AddRange(c66e554ee366361bc7748218c2d71ebef(VelveVioLongPath.Directory.GetFiles(cp.FullName, ex, SearchOption.TopDirectoryOnly)));
                    }
                }
                if (include.Count > 0)
                {
                    List<string> includeNames = include.Select(p => p.FullName).ToList();
                    cf9aea60d033894fc83cbbbbcd91ea53b = cf9aea60d033894fc83cbbbbcd91ea53b.Where(p => includeNames.Contains(p.FullName)).ToList();
                }
                if (cf9aea60d033894fc83cbbbbcd91ea53b.Count > 0)
                {
                    List<string> fileFolders = cf9aea60d033894fc83cbbbbcd91ea53b.Select(p => p.DirectoryName).ToList();
                    c01f13430ab7c19513d054b4e2577d26b = c01f13430ab7c19513d054b4e2577d26b.Where(p => fileFolders.Contains(p.FullName)).ToList();
                }
            }

        }


        private void getFileSize(string FilePath)
        {
            
            if (File.Exists(FilePath))
            {
                long len = new FileInfo(FilePath).Length;
                lock (ca25890f4b9729eaf1158cd139b71e96d)
                {
                    c634cdca03357436c0a10d5b21ba21869.totalSize += len;
                }
            }
            else {
                lock (ca25890f4b9729eaf1158cd139b71e96d) {
                    cdc4fe448518da9517efb95eaa9e63d3b.Add(FilePath);
                }
            }
        }
        
	}//end Class
}//end namespace
