using System;
using System.IO;
using System.Linq;

namespace VelveVio.BlockCopyEngine
{
	/// <summary>
	/// Byte-level file access behind block-level copy: the agent's BlockLevelCopyObject works the target
	/// with it, and FileUtilities reads and compares the source with it.
	/// </summary>
	public static class FileHelper
	{
		private const int bufferSize = 1024 * 64;

		/// <summary>
		/// Reads up to length bytes at position. IsEnd tells whether the read reached the end of the file.
		/// </summary>
		public static byte[] GetBytes(string fileName, long position, int length, ref bool IsEnd, ref int bytesRead)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[] data = new byte[Math.Max(0, Math.Min(length, fs.Length - position))];
				fs.Position = position;
				bytesRead = fs.Read(data, 0, data.Length);
				IsEnd = position + length >= fs.Length;
				return data;
			}
		}

		/// <summary>
		/// Removes length bytes at position; the bytes after them move down.
		/// </summary>
		public static void DeleteBytes(string fileName, long position, long length)
		{
			using (FileStream fs = Open(fileName))
			{
				byte[] buffer = new byte[bufferSize];
				long read = position + length, write = position;
				int count;
				while (read < fs.Length)
				{
					fs.Position = read;
					count = fs.Read(buffer, 0, buffer.Length);
					fs.Position = write;
					fs.Write(buffer, 0, count);
					read += count;
					write += count;
				}
				fs.SetLength(Math.Min(write, fs.Length));
			}
		}

		/// <summary>
		/// Sets the length of the file, cutting or extending it.
		/// </summary>
		public static void SetFileLen(string fileName, long length)
		{
			using (FileStream fs = Open(fileName))
				fs.SetLength(length);
		}

		/// <summary>
		/// Inserts data at position; the bytes after it move up by its length.
		/// </summary>
		public static void InsertBytes(byte[] data, string fileName, long position)
		{
			using (FileStream fs = Open(fileName))
			{
				byte[] buffer = new byte[bufferSize];
				long from = fs.Length;
				while (from > position)
				{
					int count = (int)Math.Min(buffer.Length, from - position);
					from -= count;
					fs.Position = from;
					fs.Read(buffer, 0, count);
					fs.Position = from + data.Length;
					fs.Write(buffer, 0, count);
				}
				fs.Position = position;
				fs.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Overwrites the bytes at position with data.
		/// </summary>
		public static void WriteBytes(byte[] data, string fileName, long position)
		{
			using (FileStream fs = Open(fileName))
			{
				fs.Position = position;
				fs.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// True when the array is null or holds only zeros.
		/// </summary>
		public static bool IsByteArrayEmpty(byte[] data)
		{
			return data == null || data.All(b => b == 0);
		}

		/// <summary>
		/// True when both hashes hold the same bytes.
		/// </summary>
		public static bool CompareHash(byte[] hash1, byte[] hash2)
		{
			return hash1 != null && hash2 != null && hash1.SequenceEqual(hash2);
		}

		/// <summary>
		/// One character per byte, so that positions in the string are positions in the data.
		/// </summary>
		public static string GetString(byte[] data)
		{
			return new string(Array.ConvertAll(data, b => (char)b));
		}

		private static FileStream Open(string fileName)
		{
			return new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
		}
	}
}
