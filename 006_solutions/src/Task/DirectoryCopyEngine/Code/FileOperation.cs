using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

using FileCopyPara;
using VelveVio.FilePath;
using System.Management;
using Microsoft.VisualBasic.Devices;

using VelveVio.BlockCopyEngine;

using VelveVio.Common;
using VelveVio.DAL;

using VelveVioLongPath = VelveVio.FilePath.Alphaleonis.Win32.Filesystem;


namespace MelneRia
{
    public partial class FileOperation
    {
        #region Generate Log Summary
        public string GenerateCopySummary(bool printList)
        {
            var sb = new StringBuilder();

            //PrintList is set to True.. 
            if (printList == true)
            {
                //Display Error List

                if (c4cbcd53e9da0d50670a0d767a9e3e44a != null && c4cbcd53e9da0d50670a0d767a9e3e44a.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted files on target." + Environment.NewLine);
                    foreach (var file in c4cbcd53e9da0d50670a0d767a9e3e44a)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted files on target." + Environment.NewLine);
                }

                if (cd1b4fc8eaded36a2b9342d17f194dbce != null && cd1b4fc8eaded36a2b9342d17f194dbce.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted Dir on target." + Environment.NewLine);
                    foreach (var file in cd1b4fc8eaded36a2b9342d17f194dbce)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted Dir on target." + Environment.NewLine);
                }


                if (c5f1e0623ece97566e5ecf91c0cce4d75 != null && c5f1e0623ece97566e5ecf91c0cce4d75.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of copied file." + Environment.NewLine);
                    foreach (var file in c5f1e0623ece97566e5ecf91c0cce4d75)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of copied file." + Environment.NewLine);
                }

                if (c7fe6b7ab7e160c8f736fdac39caea182 != null && c7fe6b7ab7e160c8f736fdac39caea182.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not copied file." + Environment.NewLine);
                    foreach (var file in c7fe6b7ab7e160c8f736fdac39caea182)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not copied file." + Environment.NewLine);
                }

                if (c1c44625d2e738a79a968e28250042981 != null && c1c44625d2e738a79a968e28250042981.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not copied file due to lock on target." + Environment.NewLine);
                    foreach (var file in c1c44625d2e738a79a968e28250042981)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not copied file due to lock on target." + Environment.NewLine);
                }

                if (c2acd412b3f9eef6db161a755c6f3f017 != null && c2acd412b3f9eef6db161a755c6f3f017.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not copied file due to error in Block Copy." + Environment.NewLine);
                    foreach (var file in c2acd412b3f9eef6db161a755c6f3f017)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not copied file due to error in Block Copy." + Environment.NewLine);
                }


                if (c4f0f211c8feb45108050e57123a2acca != null && c4f0f211c8feb45108050e57123a2acca.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in Copying Attributes file on target." + Environment.NewLine);
                    foreach (var file in c4f0f211c8feb45108050e57123a2acca)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in Copying Attributes file on target." + Environment.NewLine);
                }

                if (ca55c99b7db0e830228a1b82a62832152 != null && ca55c99b7db0e830228a1b82a62832152.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in Syncing file on target." + Environment.NewLine);
                    foreach (var file in ca55c99b7db0e830228a1b82a62832152)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in Syncing file on target." + Environment.NewLine);
                }


                if (cd06ddebc6358092c9376ea45755fdf86 != null && cd06ddebc6358092c9376ea45755fdf86.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in deleting file from source after Move." + Environment.NewLine);
                    foreach (var file in cd06ddebc6358092c9376ea45755fdf86)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in deleting file from source after Move." + Environment.NewLine);
                }

                if (c8023813981539cc3943e0a30a079512c != null && c8023813981539cc3943e0a30a079512c.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not security copied on directories." + Environment.NewLine);
                    foreach (var file in c8023813981539cc3943e0a30a079512c)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not security copied on directories." + Environment.NewLine);
                }

                if (c860c7645869877284857c94374ab79ea != null && c860c7645869877284857c94374ab79ea.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not security copied on files." + Environment.NewLine);
                    foreach (var file in c860c7645869877284857c94374ab79ea)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not security copied on files." + Environment.NewLine);
                }


                if (c55f1119b369828b375b2747c0f1cb36e != null && c55f1119b369828b375b2747c0f1cb36e.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of Error in Syncing Dir on target." + Environment.NewLine);
                    foreach (var file in c55f1119b369828b375b2747c0f1cb36e)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of Error in Syncing Dir on target." + Environment.NewLine);
                }

                if (c6d0909f89ae7655498fdf1e97acfaf88 != null && c6d0909f89ae7655498fdf1e97acfaf88.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of not explored folders due to access error." + Environment.NewLine);
                    foreach (var file in c6d0909f89ae7655498fdf1e97acfaf88)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of not explored folders due to access error." + Environment.NewLine);
                }

                if (c11fe8534ca9484e46fe8b6720576ada1 != null && c11fe8534ca9484e46fe8b6720576ada1.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted source folder in between copy operation. This file/folder may be deleted mean while the copy process by some other User/App." + Environment.NewLine);
                    foreach (var file in c11fe8534ca9484e46fe8b6720576ada1)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted source folder in between copy operation." + Environment.NewLine);
                }

                if (cdc4fe448518da9517efb95eaa9e63d3b != null && cdc4fe448518da9517efb95eaa9e63d3b.Count > 0)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("Start - Summary of deleted source files in between copy operation. This file/folder may be deleted mean while the copy process by some other User/App." + Environment.NewLine);
                    foreach (var file in cdc4fe448518da9517efb95eaa9e63d3b)
                    {
                        sb.Append(file + Environment.NewLine);
                    }
                    sb.Append("End - Summary of deleted source files in between copy operation." + Environment.NewLine);
                }
            }

            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("Dir to Process : " + c634cdca03357436c0a10d5b21ba21869.totalDirtoProcess + Environment.NewLine);
            sb.Append("Dir Created : " + c634cdca03357436c0a10d5b21ba21869.totalDirCreated + Environment.NewLine);
            sb.Append("Dir Skipped (Already Found) : " + c634cdca03357436c0a10d5b21ba21869.totalDirCreationSkipped + Environment.NewLine);


            sb.Append(Environment.NewLine);
            sb.Append("File to Process : " + c634cdca03357436c0a10d5b21ba21869.totalFilestoProcess + Environment.NewLine);
            sb.Append("File Copied/Moved : " + c634cdca03357436c0a10d5b21ba21869.totalFilesCopied + Environment.NewLine);
            sb.Append("Files Skipped (No change found in file contents) : " + c634cdca03357436c0a10d5b21ba21869.totalFilesSkipped + Environment.NewLine);
            sb.Append("Total Data Size : " + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalSize) + Environment.NewLine);
            sb.Append("Total Data Processed : " + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalParseSize) + Environment.NewLine);
            sb.Append("Data Copied/Moved : " + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalCopiedSize) + Environment.NewLine);
            sb.Append("Data Skipped : " + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalSkippedSize) + Environment.NewLine + Environment.NewLine);
            sb.Append("Locked File found on Source : " + c634cdca03357436c0a10d5b21ba21869.totalLockedFilesFound + Environment.NewLine);
            sb.Append("File Copied/Moved in Normal way : " + c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedNormally + Environment.NewLine);
            sb.Append("File Copied/Moved with VSS : " + c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedLocked + Environment.NewLine);

            if (caf3f884a377cba4531a5c26e45580591) sb.Append("Saved bytes in data transfer using Block Copy : " + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(Math.Max(c634cdca03357436c0a10d5b21ba21869.totalBytesSavedinBlockCopy, 0L)) + Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("File not Copied/Moved due to Error : " + c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoError + (c24eec1387c626e14d7817f3638b16a06 ? " (refer \"Summary of not copied file\" section in this log file)" : "") + Environment.NewLine);
            sb.Append("File not Copied/Moved due to Locked on Target : " + c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoLockTarget + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + cf3fc466b62d364ba1fc55559a3771711 + ")" : "") + Environment.NewLine);
            if (caf3f884a377cba4531a5c26e45580591) sb.Append("File not Copied/Moved due to Error in Block Copy : " + c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoErrorinBlockCopy + Environment.NewLine);
            sb.Append("Unable to Copy Security to Directories : " + cceeef70d5166020cf28dc78d59b73107 + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + c9fc98c2ad12cf85203e81b7177301328 + ")" : "") + Environment.NewLine);
            sb.Append("Unable to Copy Security to Files : " + c7b01e983e1080fea9a6334b7c341ca86 + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + cc24e45816cfc22d3b88ce5ddb054d791 + ")" : "") + Environment.NewLine);
            sb.Append("Unable to Copy Attributes to Files : " + c3575451dab0b805b5bd483c42090a943 + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + cc545da4887717bef9eda039e02e9ae8e + ")" : "") + Environment.NewLine);

            sb.Append(Environment.NewLine);
            sb.Append("Directory Deleted from Source in Mid of copy Operation : " + c11fe8534ca9484e46fe8b6720576ada1.Count + Environment.NewLine);
            sb.Append("Directories not discovered due to no access : " + c6d0909f89ae7655498fdf1e97acfaf88.Count + (c24eec1387c626e14d7817f3638b16a06 ? " (refer \"Summary of not explored folders due to access error\" section in this log file)" : "") + Environment.NewLine);
            sb.Append("Files Deleted from Source in Mid of copy Operation : " + cdc4fe448518da9517efb95eaa9e63d3b.Count + Environment.NewLine);


            sb.Append(Environment.NewLine);
            sb.Append("Directory Deleted from Target for Mirroring : " + cc153eee8710bc49dd673cff41dc84421 + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + c2be5f5d96aeda24102bc20be3f340440 + ")" : "") + Environment.NewLine);
            sb.Append("Directory Not Deleted from Target for Mirroring : " + c9d09c0f77c1717e0192643e45014a3ce + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + cfdf969d25bb8ceefa24ff9b96ccbb9b5 + ")" : "") + Environment.NewLine);
            sb.Append("Files Deleted from Target for Mirroring : " + cb205e84cce4e04e6d48418a3afb16b41 + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + ce507e9a1a007735efc5f2611fda4ae13 + ")" : "") + Environment.NewLine);
            sb.Append("Files Not Deleted from Target for Mirroring : " + c2b9e7a93fa906486a01ddc65aa241588 + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + c4e4db73fd299b6a167fc9788d0443d50 + ")" : "") + Environment.NewLine);
            sb.Append("Files Not Deleted from Source After Move : " + ce9a073f460eb9564d6c82a1f9a8e21ad + (c24eec1387c626e14d7817f3638b16a06 ? " (refer " + c1beffbe89d964638cbe1e08e66644473 + ")" : "") + Environment.NewLine);
            sb.Append(Environment.NewLine);
            c809fb60290f0861f2719961f6be74a7b.WriteAlways(sb.ToString(), false);
            return (sb.ToString());
        }

        private void UpdateTaskRunHistory(string statusDescription, string ProgSymbol, string errorCount)
        {
            StringBuilder sbrpt = new StringBuilder("Update TaskRunHistory Set ");
            sbrpt.Append("[Status]='" + EscapeSqlValue(ProgSymbol) + "',");
            if (errorCount != "0")
            {
                sbrpt.Append("[Progress]='" + EscapeSqlValue(statusDescription) + "',");
                sbrpt.Append("[ErrorCount]='" + EscapeSqlValue(errorCount) + "'");
            }
            else
                sbrpt.Append("[Progress]='" + EscapeSqlValue(statusDescription) + "'");
            sbrpt.Append(" Where TaskRunHistoryid =" + c60aa40d3c156e9e90046ee9230f88b78);

            int rowsaffected = new VelveVioRepository().RunQuery(sbrpt.ToString());
            if (rowsaffected < 0)
            {
                c809fb60290f0861f2719961f6be74a7b.WriteError("Error in updating Job Progress and Status in database", false);
            }
        }

        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void UpdateTaskRunHistory()
        {
            StringBuilder sbrpt = new StringBuilder("Update TaskRunHistory Set ");
            sbrpt.Append("EndTime=GetDate()," +
            "DirtoProcess='" + c634cdca03357436c0a10d5b21ba21869.totalDirtoProcess.ToString() + "'," +
            "DirCreated='" + c634cdca03357436c0a10d5b21ba21869.totalDirCreated.ToString() + "'," +
            "DirSkipped='" + c634cdca03357436c0a10d5b21ba21869.totalDirCreationSkipped.ToString() + "'," +
            "FiletoProcess='" + c634cdca03357436c0a10d5b21ba21869.totalFilestoProcess.ToString() + "'," +
            "FileCopiedMoved='" + c634cdca03357436c0a10d5b21ba21869.totalFilesCopied.ToString() + "'," +
            "FilesSkipped='" + c634cdca03357436c0a10d5b21ba21869.totalFilesSkipped.ToString() + "'," +
            "TotalDataSize='" + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalSize).ToString() + "'," +
            "TotalDataProcessed='" + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalParseSize).ToString() + "'," +
            "DataCopiedMoved='" + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalCopiedSize).ToString() + "'," +
            "DataSkipped='" + c634cdca03357436c0a10d5b21ba21869.GetBytesinGBMB(c634cdca03357436c0a10d5b21ba21869.totalSkippedSize).ToString() + "'," +
            "LockedFilefoundonSource='" + c634cdca03357436c0a10d5b21ba21869.totalLockedFilesFound.ToString() + "'," +
            "FileCopiedMovedinNormalway='" + c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedNormally.ToString() + "'," +
            "FileCopiedMovedwithVSS='" + c634cdca03357436c0a10d5b21ba21869.totalFilesCopiedLocked.ToString() + "'," +
            "FilenotCopiedMovedduetoError='" + c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoError.ToString() + "'," +
            "FilenotCopiedMovedduetoLockedonTarget='" + c634cdca03357436c0a10d5b21ba21869.totalFilesnotCopiedDuetoLockTarget.ToString() + "'," +
            "UnabletoCopySecuritytoDirectories='" + cceeef70d5166020cf28dc78d59b73107.ToString() + "'," +
            "UnabletoCopySecuritytoFiles='" + c7b01e983e1080fea9a6334b7c341ca86.ToString() + "'," +
            "UnabletoCopyAttributestoFiles='" + c3575451dab0b805b5bd483c42090a943.ToString() + "'," +
            "DirectoryDeletedfromSourceinMidofcopyOperation='" + c11fe8534ca9484e46fe8b6720576ada1.Count.ToString() + "'," +
            "Directoriesnotdiscoveredduetonoaccess='" + c6d0909f89ae7655498fdf1e97acfaf88.Count.ToString() + "'," +
            "FilesDeletedfromSourceinMidofcopyOperation='" + cdc4fe448518da9517efb95eaa9e63d3b.Count.ToString() + "'," +
            "DirectoryDeletedfromTargetforMirroring='" + cc153eee8710bc49dd673cff41dc84421.ToString() + "'," +
            "DirectoryNotDeletedfromTargetforMirroring='" + c9d09c0f77c1717e0192643e45014a3ce.ToString() + "'," +
            "FilesDeletedfromTargetforMirroring='" + cb205e84cce4e04e6d48418a3afb16b41.ToString() + "'," +
            "FilesNotDeletedfromTargetforMirroring='" + c2b9e7a93fa906486a01ddc65aa241588.ToString() + "'," +
            "FilesNotDeletedfromSourceAfterMove='" + ce9a073f460eb9564d6c82a1f9a8e21ad.ToString() + "'");
            sbrpt.Append(" Where TaskRunHistoryid=" + c60aa40d3c156e9e90046ee9230f88b78);

            int rowsaffected = new VelveVioRepository().RunQuery(sbrpt.ToString());
            if (rowsaffected < 0)
            {
                c809fb60290f0861f2719961f6be74a7b.WriteError("Error in updating Job Detailed Status in database", false);
            }
        }
       
        #endregion

        private void SyncAll(string destPath, string sourcePath)
        {
            string filename = "";

            try
            {

                string[] files = VelveVioLongPath.Directory.GetFiles(sourcePath);

                foreach (string file in files)
                {
                    filename = file;

                    string targetfile = destPath + "\\" + VelveVioLongPath.Path.GetFileName(file);
                    if (!VelveVioLongPath.File.Exists(targetfile))
                    {
                        VelveVioLongPath.FileInfo fi = new VelveVioLongPath.FileInfo(file);

                        try
                        {
                            fi.IsReadOnly = false;
                            VelveVioLongPath.File.Delete(file);

                            AddEntry("_filesSyncOnTarget", ref c4cbcd53e9da0d50670a0d767a9e3e44a, filename);
                        }
                        catch (Exception e1)
                        {
                            AddEntry("_filesNotSyncOnTarget", ref ca55c99b7db0e830228a1b82a62832152, filename);
                            Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesnotSyncDuetoError);
                            c809fb60290f0861f2719961f6be74a7b.WriteError(e1, "Error in deleting file for sync - " + filename);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!VelveVioLongPath.Directory.Exists(destPath))
                {
                    if (!c11fe8534ca9484e46fe8b6720576ada1.Contains(destPath))
                        c11fe8534ca9484e46fe8b6720576ada1.Add(destPath);
                }
                else
                {
                    ca55c99b7db0e830228a1b82a62832152.Add(filename);

                    Interlocked.Increment(ref c634cdca03357436c0a10d5b21ba21869.totalFilesnotSyncDuetoError);
                    c809fb60290f0861f2719961f6be74a7b.WriteError(e, "Error in syncing directory - " + destPath);
                }
            }

            try
            {
                if (VelveVioLongPath.Directory.Exists(sourcePath))
                {
                    string[] folders = VelveVioLongPath.Directory.GetDirectories(sourcePath);

                    foreach (string folder in folders)
                    {
                        SyncAll(destPath + "\\" + VelveVioLongPath.Path.GetFileName(folder), folder);
                    }
                }
            }
            catch (Exception e)
            {
                c809fb60290f0861f2719961f6be74a7b.WriteError(e, "Error in SyncAll for Directory " + sourcePath);
            }
        }
    }
}
