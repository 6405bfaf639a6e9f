using System;

namespace BlockCopyRemotableObjects
{
	/// <summary>
	/// Summary description for IBlockLevelCopyObject.
	/// </summary>
	public interface IBlockLevelCopyObject
	{
        /// <summary>
        /// Version of the assembly for DLL mismatch detection
        /// </summary>
        double GetBlockCopyRemotableObjectsVersion();
        /// <summary>
        /// Get length of the file
        /// </summary>
        long GetFileLength(string fileName);
        /// <summary>
        /// Get bytes from the file
        /// </summary>
        byte[] GetByteFromFile(string fileName, long position, int length, ref bool IsEnd, ref int bytesRead);
        /// <summary>
        /// Get the hash data for the bytes
        /// </summary>
        byte[] GetHashofData(string fileName, long position, int length, ref bool IsEnd, ref int bytesRead);
        /// <summary>
        /// Delete bytes
        /// </summary>
        bool DeleteBytes(string fileName, long position, long length);
        /// <summary>
        /// Set file length
        /// </summary>
        bool SetFileLength(string fileName, long length);
        /// <summary>
        /// Insert bytes. Move existing bytes by n.
        /// </summary>
        bool InsertBytes(string fileName, byte[] data, long position);
        /// <summary>
        /// Overwrite
        /// </summary>
        bool OverwriteBytes(string fileName, byte[] data, long position);
	}
}
