using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.ComponentModel;
using VelveVioLongPath;

using BlockCopyRemotableObjects;
using VelveVio.Common;

namespace MelneRia
{
    // Defines limit values for the requested buffer size.
	public class FileUtilities
    {
		#region Small things
		private const int minSmallCopyBuffer = 1024; // 1 KB
		private const int maxSmallCopyBuffer = 1024 * 1024; // 1 MB
		/// <summary>
		/// Read size once the rest of the source goes in one pass; it also bounds the three-block
		/// window below.
		/// </summary>
		private const int maxLargeCopyBuffer = 1024 * 1024 * 1024; // 1 GB
		/// <summary>
		/// Default size threshold for block copy, and the cap on the automatic block size.
		/// </summary>
		private const int minRDCBuffer = 1024 * 1024 * 10; // 10 MB
		private const int maxRDCBuffer = 1024 * 1024 * 50; // 50 MB
		#endregion Small things

        /// <summary>
        /// Matches the native progress routine; the returned int tells CopyFileEx how to go on.
        /// </summary>
        private delegate int CopyProgressRoutine(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data);

        /// <summary>
        /// CharSet.Auto selects the Unicode entry point on Windows NT-based systems.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName, CopyProgressRoutine lpProgressRoutine, IntPtr lpData, ref bool pbCancel, int dwCopyFlags);

        /// <summary>
        /// Convenience overloads fill in CopyFileOptions.None, then a null callback, then a null
        /// state.
        /// </summary>
        public static void CopyFile(FileInfo source, FileInfo destination, bool useBlockLevelCopy, IBlockLevelCopyObject blockCopyObject, Logger log, int minBlockSize, bool useCompression, bool useEncryption, BlockCopyFileCallback blockCopyFileCallback)
        {
            CopyFile(source, destination, CopyFileOptions.None, useBlockLevelCopy, blockCopyObject, log, minBlockSize, useCompression, useEncryption, blockCopyFileCallback);
        }

        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, bool useBlockLevelCopy, IBlockLevelCopyObject blockCopyObject, Logger log, int minBlockSize, bool useCompression, bool useEncryption, BlockCopyFileCallback blockCopyFileCallback)
        {
            CopyFile(source, destination, options, null, useBlockLevelCopy, blockCopyObject, log, minBlockSize, useCompression, useEncryption, blockCopyFileCallback);
        }

        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, bool useBlockLevelCopy, IBlockLevelCopyObject blockCopyObject, Logger log, int minBlockSize, bool useCompression, bool useEncryption, BlockCopyFileCallback blockCopyFileCallback)
        {
            CopyFile(source, destination, options, callback, null, useBlockLevelCopy, blockCopyObject, log, minBlockSize, useCompression, useEncryption, blockCopyFileCallback);
        }

        /// <summary>
        /// Block-level replication runs only if the destination already exists, block copy is on
        /// with a remote object, and the source is longer than minBlockSize, or than minRDCBuffer
        /// when minBlockSize is not positive. Otherwise the destination is removed and copied whole
        /// with CopyFileEx.
        /// </summary>
        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state, bool useBlockLevelCopy, IBlockLevelCopyObject blockCopyObject, Logger log, int minBlockSize, bool useCompression, bool useEncryption, BlockCopyFileCallback blockCopyFileCallback)
        {
            if (File.Exists(destination.FullName) && useBlockLevelCopy == true && blockCopyObject != null && source.Length > (minBlockSize > 0 ? minBlockSize : minRDCBuffer))
            {
                try
                {
                    bool sameVersion = blockCopyObject.GetBlockCopyRemotableObjectsVersion() == VelveVio.DAL.CommonFunction.BlockCopyRemotableObjectsVersion;
                    
                    // A version mismatch is only logged; replication still runs.
                    if(!sameVersion)
                    {
                        Exception ex = new Exception("Block Copy Remote Server Version is different than the client (please upgrade block copy server service):" + Environment.NewLine + "Client version: " + VelveVio.DAL.CommonFunction.BlockCopyRemotableObjectsVersion.ToString() + Environment.NewLine + "Server version: " + blockCopyObject.GetBlockCopyRemotableObjectsVersion().ToString());
                        log.WriteError(ex, "");
                    }

                ReplicateBytes(source, destination, blockCopyObject, log, minBlockSize, useCompression, useEncryption, blockCopyFileCallback);
                }
                catch (Exception ex)
                {
                    // The failure is reported through the progress callback with hasError set, and
                    // then the exception is rethrown unchanged.
                    UpdateBlockProgress(source, 0, 0, true, blockCopyFileCallback);
					log.WriteError(ex, "");

					throw;
                }
            }
            else
            {
                try
                {
                    // If clearing or deleting fails the copy still runs, and CopyFileEx decides
                    // the outcome, for example failing when FailIfExists is set.
                    if (destination.Exists)
                    {
                        destination.IsReadOnly = false;
                        destination.Delete();
                    }
                }
                catch (Exception ex)
                {

                }

                if (source == null)
                    throw new ArgumentNullException("source");

                if (destination == null)
                    throw new ArgumentNullException("destination");

                // Only these three flags are accepted; the value goes to CopyFileEx unchanged as
                // dwCopyFlags.
                if ((options & ~(CopyFileOptions.FailIfExists | CopyFileOptions.NoBuffering | CopyFileOptions.Restartable)) != 0)
                    throw new ArgumentOutOfRangeException("options");

                try
                {
                    new FileIOPermission(FileIOPermissionAccess.Read, Helpers.GetLongWin32Path(source.FullName)).Demand();
                    new FileIOPermission(FileIOPermissionAccess.Write, Helpers.GetLongWin32Path(destination.FullName)).Demand();
                }
                catch (Exception ex)
                {

                }

                // Without a managed callback no progress routine is passed. The wrapper carries
                // source, destination and state, which the native signature cannot. This local
                // holds the delegate for the whole synchronous call.
                CopyProgressRoutine nativeProgressCallback = callback == null ? null : new CopyProgressRoutine(new NativeFileCopyCallback(source, destination, callback, state).Dispatch);

                // Nothing here ever sets the cancel flag, so stopping a copy is left to the
                // callback's return value.
                bool cancel = false;
                if (!CopyFileEx(Helpers.GetLongWin32Path(source.FullName), Helpers.GetLongWin32Path(destination.FullName), nativeProgressCallback, IntPtr.Zero, ref cancel, (int)options))
                {
                    // The parameterless constructor reads the last Win32 error, which SetLastError
                    // on the import keeps available.
                    throw new Win32Exception();
                }
            }
        }

		#region Block Copy - New Implementation
	
		
		/// <summary>
		/// A null callback means block-copy progress is not reported.
		/// </summary>
		private static void UpdateBlockProgress(FileInfo source, long totalBytestransferred, long bytesSaved, bool hasError, BlockCopyFileCallback blockCopyFileCallback)
		{
			if (blockCopyFileCallback != null)
                blockCopyFileCallback(source, totalBytestransferred, bytesSaved, hasError);
		}
		
	
		#endregion Block Copy - New Implementation

        #region Block Copy - Old Implementation
        /// <summary>
        /// Brings an existing target in line with the source block by block through cli. Equal
        /// blocks are skipped. On a mismatch the target is shifted by deleting and inserting bytes
        /// where its data reappears within the next three source blocks. Returns a text summary of
        /// the bytes moved and the time spent.
        /// </summary>
        private static string ReplicateBytes(VelveVioLongPath.FileInfo sourcefile, VelveVioLongPath.FileInfo targetfile, IBlockLevelCopyObject cli, Logger log, int blockSize, bool useCompression, bool useEncryption, BlockCopyFileCallback blockCopyFileCallback)
        {
            try
            {
                bool replicateAll = false;
                int numberOfBytes = 0;
                string str = "";
                int numberDataTransfered = 0;
                int saveNumberDataTransfered = 0;
                int totalblocktransfered = 0;
                long totaldatatransfered = 0;
                long totaldatatransferedByTarget = 0;
                DateTime startdate = DateTime.Now;
                long offset = 0;
                int readbytes = 0;
                int writebytes = 0;
                string summary = "";
                long extraData = 0;

                byte[] tHash = null;

                byte[] seqByte = null;
                byte[] remoteFileData = null;
                byte[] localTargetFileData = null;
                byte[] localSeqData = null;

                bool replicateRestData = false;

                #region example
                //scenario

                //source File
                //abcdefghijklmnopqrstuvwxyz
                //Transfered Target File at first
                //abcdefghijklmnozqrstuvwxyz

                //Get 1 Byte Data from Source
                //Source Byte = [a] 
                //Transfer [a] to target

                //Get 1 Byte Data from Target
                //Target Byte = [a] 
                //Compare Hash of [a] from source and Hash Of [a] from Target
                //Hash Match
                //GoTo Next Byte

                //Get 1 Byte Data from Source [b] 
                //Transfer [b] to target

                //Get 1 Byte Data from Target [b]
                //Compare Hash of [b] from source and Hash Of [b] from Target
                //Hash Match
                //GoTo Next Byte

                //Get 1 Byte Data from Source [c]
                //Transfer [c] to target

                //Get 1 Byte Data from Target [c]
                //Compare Hash of [c] from source and Hash Of [c] from Target
                //Hash Match

                //goto next byte

                //Get 1 Byte Data from Soucre [d]
                //Transfer [d] to target


                //Get 1 Byte Data from target [d]
                //Compare Hash of [d] from source and Hash Of [d] from Target
                //Hash Match

                //goto next byte

                //Get 1 Byte Data from Source [e]
                //Transfer [e] to target

                //Get 1 Byte Data from Target [z]
                //Compare Hash of [e] from source and Hash Of [z] from Target
                //Hash Not Match -- Mismatch Hash Found replicating [z + target rest bytes]

                //Get Target Bytes Total File Length - 1 [z]
                //Get 3rd Multiplier of Source Bytes at 4rd Byte [efg] 
                //Get 3rd Multiplier of Target Bytes at 5th Byte [z f g]

                //Compare 1 multiplier of Target data with [efg] from source 
                //is [zfg] contains in [efg]
                //Not Found in source 
                //reducing data range. [z f g] to [z f] 

                //is [zf] contains in [efg]
                //Not Found in source 
                //reducing data range. [z f] to [z]

                //is [z] contains in [efg]
                //Found in source 

                //Calulating position of [z] in source data [efg]
                //Clause : Find out string position of [z] in source data [efg]
                //Set position at 3rd
                //Check Is **[efg] contains in Target Data([zfg]),  
                //if yes then set position at 1st 
                //Set centerposition between 1 and 3 = 2
                //Get new string from source data where data exist between [2] and [3]
                //new source data [fg] 
                //Check --> is [fg] contains in [zfg]
                //Yes Found in source 

                //Still need to reduce data range to get more specific position match
                //1st and 3rd positions are same, so need  to move 3rd position 
                //to next centerposition (2+3)/2 = 2.5
                //Set position at 2.5
                //Get new string from source data where data exist where data position between 2 and 2.5
                //new source data [f]
                //Check --> is [fg] contains in [zfg]
                //Yes Found in source 

                //After all calculation 3 position found ([z]) and ([fg])
                //compare 1 multiplier of Target data [zfg] with [fg] from source
                //then delete [z] from target
                //then insert [f] [g] from source to target at start of [zfg]

                //Result target array and source array will match UpTo Start of next mis-match Hash
                #endregion

                if (blockSize <= 0)
                {
                    // Takes 5% of the source, capped at minRDCBuffer. A 100 MB source gives 5 MB
                    // blocks; a 400 MB one gives 10 MB instead of 20 MB. When minBlockSize is not
                    // positive, CopyFile only gets here with a source over 10 MB, so blocks are at
                    // least 512 KB.
                    numberOfBytes = (int)Math.Floor((Double)sourcefile.Length * (5.0 / 100)); // 5% of the source file - assumption that the minimum file data would be changed
                    numberOfBytes = Math.Min(numberOfBytes, minRDCBuffer); // capped at 10 MB
                }
                else
                    numberOfBytes = blockSize;

                // The loop ends only through the two breaks below or an exception. Both breaks
                // need replicateAll, which GetBytes sets through its ref argument.
                while (true)
                {
                    UpdateBlockProgress(sourcefile, offset, 0, false, blockCopyFileCallback);

                    // Once either flag is set, the next request asks for up to maxLargeCopyBuffer
                    // bytes so that the rest goes in a single pass.
                    if (replicateRestData == true || replicateAll == true)
                        numberOfBytes = maxLargeCopyBuffer;

                    remoteFileData = null;
                    localTargetFileData = null;
                    seqByte = null;
                    localSeqData = null;
                    tHash = null;

                    // This array is replaced by the one GetBytes returns. Its length, kept in
                    // writebytes, is what the offset advances by, and it may be below
                    // numberOfBytes at the end of the file.
                    remoteFileData = new byte[numberOfBytes];
                    remoteFileData = VelveVio.BlockCopyEngine.FileHelper.GetBytes(sourcefile.FullName, offset, numberOfBytes, ref replicateAll, ref readbytes);
                    writebytes = remoteFileData.Length;

                    // Compared through CompareHash with the target-side hash from GetHashofData,
                    // so both sides must hash a block the same way.
                    tHash = System.Security.Cryptography.MD5.Create().ComputeHash(remoteFileData);
                                                
                    // Once replicateRestData is set no target hash is requested. seqByte stays
                    // null from the reset above, so every later block is written without
                    // comparison.
                    if (replicateRestData == false)
                    {
                        seqByte = cli.GetHashofData(targetfile.FullName, offset, numberOfBytes, ref replicateRestData, ref numberDataTransfered);

                    }

                    if (replicateRestData == true)
                    {
                        if (replicateAll == true && cli.SetFileLength(targetfile.FullName, sourcefile.Length)) // Setting Length if copying fresh source file
                        {

                        }

                        // A missing or empty target hash counts as a mismatch, and the block is
                        // written.
                        if (seqByte == null || VelveVio.BlockCopyEngine.FileHelper.IsByteArrayEmpty(seqByte) || VelveVio.BlockCopyEngine.FileHelper.CompareHash(tHash, seqByte) == false)
                        {
                            if (cli.InsertBytes(targetfile.FullName, remoteFileData, offset))
                            {
                                totaldatatransfered += numberDataTransfered;
                            }
                        }
						
                        // The offset advances by the block length whether or not a write happened.
                        offset += writebytes;

                        if (replicateAll == true)
                            break;
                    }
                    else
                    {

                        if (replicateAll == true && cli.SetFileLength(targetfile.FullName, sourcefile.Length))
                        {

                        }

                        if (VelveVio.BlockCopyEngine. FileHelper.CompareHash(tHash, seqByte) == false)
                        {
                            // Get Target File Bytes which is of same byte length of remoteFileData
                            localTargetFileData = new byte[numberOfBytes];
                            localTargetFileData = cli.GetByteFromFile(targetfile.FullName, offset, numberOfBytes, ref replicateAll, ref saveNumberDataTransfered);
                            totaldatatransferedByTarget += saveNumberDataTransfered;

                            // Positions found in these strings are later used as byte counts for
                            // DeleteBytes and Take, so GetString has to yield exactly one char per
                            // byte.
                            string remotestr = VelveVio.BlockCopyEngine.FileHelper.GetString(localTargetFileData);
                            localTargetFileData = null;

                            // Get Source File Bytes which last to up his file lenght.. we want to make sure that we extend our Search Byte Array upto Target Byte Array Length -- for proper cross matching -- hash issue
                            bool extendResult = false;
                            // three blocks, at most 1 GB, so that the length stays within an int
                            int seqLength = Math.Min(numberOfBytes, maxLargeCopyBuffer / 3) * 3;
                            // For a 5 MB block the window is 15 MB from the same offset, so target
                            // data that moved up to two blocks further on in the source can still
                            // be matched.
                            localSeqData = new byte[seqLength];
                            localSeqData = VelveVio.BlockCopyEngine.FileHelper.GetBytes(sourcefile.FullName, offset, seqLength, ref extendResult, ref numberDataTransfered);
                            string seqstr = VelveVio.BlockCopyEngine.FileHelper.GetString(localSeqData);

                            int pos = 0;
                            int str2Pos = 0;
                            int pos1 = remotestr.Length, pos2 = 0, center = 0;
                            string tempStr;

                            // Binary search for the smallest start index whose target suffix
                            // occurs in the source window. Any suffix of a found string is also
                            // found, so the test is monotonic. The suffix at pos1 is always found,
                            // since the empty suffix at remotestr.Length counts, and suffixes
                            // starting before pos2 are not. Example: for target block "zfg" and
                            // window "efg…", "zfg" misses so pos2 = 1, "g" hits so pos1 = 2, "fg"
                            // hits so pos1 = 1, and the loop ends with center 1.
                            for (tempStr = remotestr; pos1 != pos2; tempStr = remotestr.Substring(center))
                            {
                                if (seqstr.Contains(tempStr))
                                {
                                    pos1 = center;
                                }
                                else
                                {
                                    pos2 = center + 1;
                                }

                                center = (int)Math.Floor((Double)(pos2 + pos1) / 2);
                            }

                            if((center >= pos2) && center != pos1)
                            {
                                center = center - 1;
                                if (!seqstr.Contains(remotestr.Substring(pos2)))
                                {
                                    center = pos2 - 1;
                                }
                            }
                            
                            // Number of leading target bytes before the matched suffix; they are
                            // deleted below. In the example above this is 1, the "z".
                            str2Pos = center;

                            // Where the matched target suffix starts in the source window; the
                            // source bytes before it are the ones the target lacks. Ordinal keeps
                            // this consistent with the Contains tests above. In the example "fg"
                            // starts at 1, so "e" is inserted after "z" is deleted, leaving "efg".
                            pos = seqstr.IndexOf(remotestr.Substring(center), StringComparison.Ordinal);
                            seqstr = null;

                            summary = summary + "pos:" + pos + ", str2Pos:" + str2Pos+ Environment.NewLine ;


                            if (pos < 0)
                            {
                                if (cli.OverwriteBytes(targetfile.FullName, remoteFileData, offset))
                                {
                                    offset += remoteFileData.Length;
                                    totaldatatransfered += numberDataTransfered;
                                }
                            }
                            else
                            {
                                if (str2Pos > 0)
                                    if (cli.DeleteBytes(targetfile.FullName, offset, str2Pos))
                                    {


                                    }

                                // The offset moves only past the inserted bytes, so the next pass
                                // hashes the realigned target data. When pos is 0 the offset stays
                                // put and the same offset is compared again after the deletion.
                                if (pos > 0)
                                {
                                    byte[] bytestoInsert = localSeqData.Take(pos).ToArray();
                                    string data1 = VelveVio.BlockCopyEngine.FileHelper.GetString(bytestoInsert);

                                    if (cli.InsertBytes(targetfile.FullName, bytestoInsert, offset))
                                    {
                                        offset += bytestoInsert.Length;
                                        totaldatatransfered += bytestoInsert.Length;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The hashes match, so the target block is left alone and the next
                            // block is compared.
                            offset += writebytes;
                        }

                        totalblocktransfered++;


                        // Ends after the last source block only if that block also matched;
                        // otherwise another pass runs.
                        if (replicateAll == true && VelveVio.BlockCopyEngine.FileHelper.CompareHash(tHash, seqByte))
                        {
                            break;
                        }

                        continue;

                    }
                }

                DateTime endDate = DateTime.Now;

                double totalTime = (endDate - startdate).TotalSeconds;

                // Deletions and insertions shift the tail of the target, so its length is set to
                // the source length once more after the loop.
                cli.SetFileLength(targetfile.FullName, sourcefile.Length);

				UpdateBlockProgress(sourcefile, sourcefile.Length, 0, false, blockCopyFileCallback);

                str = "Block Copy Data Transfer States for FileName : " + sourcefile.FullName + Environment.NewLine
                    + "Total bytes written on target from source : " + Math.Floor((Double)totaldatatransfered / 1024) + " KB" + Environment.NewLine
                    + "Total data transferred from target to source for Mismatch Block : " + Math.Floor((Double)totaldatatransferedByTarget / 1024) + " KB" + Environment.NewLine
                    + "Total Mismatch Block Found : " + totalblocktransfered + Environment.NewLine
                    + "Time Spent (in seconds) : " + Math.Floor(totalTime) + Environment.NewLine;

                // Bytes not sent in either direction. A 100 MB source with 5 MB written and 1 MB
                // read back saves 94 MB. A negative value means the replication moved more data
                // than a full copy would.
                extraData = sourcefile.Length - (totaldatatransfered + totaldatatransferedByTarget);

                if (extraData >= 0) // some saving
                {
                    str = str + "Saved bytes in data transfer : " + Math.Floor((Double)extraData / 1024) + " KB" + Environment.NewLine;
                }
                else
                {
                    str = str + "Extra data transfer : " + Math.Floor(Math.Abs((Double)extraData) / 1024) + " KB" + Environment.NewLine;
                }

                // With savings, the progress shows the full length and the bytes saved; otherwise
                // it shows only the bytes written.
                if (extraData > 0)
                    UpdateBlockProgress(sourcefile, sourcefile.Length, extraData, false, blockCopyFileCallback);
				else
					UpdateBlockProgress(sourcefile, totaldatatransfered, 0, false, blockCopyFileCallback);

                return str;
            }
            catch (Exception ex)
            {
                // Rethrown so CopyFile can report the error and pass it on to its caller.
                log.WriteError(ex, "Error in ReplicateBytes for " + sourcefile.FullName );
                log.WriteAlways("ReplicateBytes "+ex.ToString(), false);
                throw;
            }
        }
        
        #endregion

        private class NativeFileCopyCallback
        {
            private FileInfo mSource = null;
            private FileInfo mDestination = null;
            private CopyFileCallback mCallback = null;
            private object mState = null;

            public NativeFileCopyCallback(FileInfo source, FileInfo destination, CopyFileCallback callback, object state)
            {
                mSource = source;
                mDestination = destination;
                mCallback = callback;
                mState = state;
            }

            public int Dispatch(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data)
            {
                // Only the total size and the bytes transferred reach the managed callback. Its
                // result is cast to int and returned to CopyFileEx, which continues, cancels or
                // stops accordingly.
                return (int)mCallback(mSource, mDestination, mState, totalFileSize, totalBytesTransferred);
            }
        }
    }
}
