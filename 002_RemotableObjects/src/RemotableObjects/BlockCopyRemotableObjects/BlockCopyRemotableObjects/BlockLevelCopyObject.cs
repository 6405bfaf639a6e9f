/*
 * Exposes file reading, hashing and editing to remote callers; because the class derives from
 * MarshalByRefObject, calls made through a remoting proxy act on files in the hosting process.
 * Reads and hashes go through FileHelper.GetBytes, edits go to the matching FileHelper method, and
 * each edit method returns true once that call returns.
 */
using System;
using System.IO;
using VelveVio.BlockCopyEngine;

namespace BlockCopyRemotableObjects
{
	public class BlockLevelCopyObject : System.MarshalByRefObject, IBlockLevelCopyObject
	{
		public BlockLevelCopyObject()
		{
		}

		#region IBlockLevelCopyObject Members

		public double GetBlockCopyRemotableObjectsVersion()
		{
			//Write version if you change assembly
			return 1.0;
		}

		public long GetFileLength(string fileName)
		{
			FileInfo fi = new FileInfo(fileName);
			// FileInfo.Length throws FileNotFoundException when the file does not exist.
			return fi.Length;
		}

		/// <summary>
		/// IsEnd and bytesRead are set by FileHelper.GetBytes and returned to the caller by
		/// reference.
		/// </summary>
		public byte [] GetByteFromFile(string fileName, long position, int length, ref bool IsEnd, ref int bytesRead)
		{
			return FileHelper.GetBytes(fileName, position, length, ref IsEnd, ref bytesRead);
		}

		public byte[] GetHashofData(string fileName, long position, int length, ref bool IsEnd, ref int bytesRead)
		{
			// Hashes only the bytes FileHelper.GetBytes returns for this range, giving a 16-byte
			// MD5 digest instead of the block itself.
			return System.Security.Cryptography.MD5.Create().ComputeHash(FileHelper.GetBytes(fileName, position, length, ref IsEnd, ref bytesRead));
		}

		public bool DeleteBytes(string fileName, long position, long length)
		{
			FileHelper.DeleteBytes(fileName, position, length);
            return true;
		}

		public bool SetFileLength(string fileName, long length)
		{
			FileHelper.SetFileLen(fileName, length);
			return true;
		}

        public bool InsertBytes(string fileName, byte[] data, long position)
		{
            FileHelper.InsertBytes(data, fileName, position);
            return true;
        }

        public bool OverwriteBytes(string fileName, byte[] data, long position)
		{
            FileHelper.WriteBytes(data, fileName, position);
            return true;
        }

		

		#endregion
	}
}
