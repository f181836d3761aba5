using System;
using System.IO;

namespace MSUtility
{
	/// <summary>
	/// A FileStream that can also insert and delete bytes in the middle of the file, as the
	/// MetaStock files keep their records in order.
	/// </summary>
	public class MSFileStream : FileStream
	{
		public MSFileStream(string path, FileMode mode, FileAccess access, FileShare share)
			: base(path, mode, access, share)
		{
		}

		/// <summary>
		/// Puts count bytes at the position, moving the rest of the file up; the position ends
		/// after them.
		/// </summary>
		public void Insert(byte[] buffer, int offset, int count)
		{
			long lPosition = Position;
			byte[] rest = new byte[Length - lPosition];
			Read(rest, 0, rest.Length);
			Seek(lPosition, SeekOrigin.Begin);
			Write(buffer, offset, count);
			Write(rest, 0, rest.Length);
			Seek(lPosition + count, SeekOrigin.Begin);
		}

		/// <summary>
		/// Removes count bytes at the position, moving the rest of the file down; the position
		/// stays.
		/// </summary>
		public void Delete(int count)
		{
			long lPosition = Position;
			Seek(count, SeekOrigin.Current);
			byte[] rest = new byte[Length - Position];
			Read(rest, 0, rest.Length);
			Seek(lPosition, SeekOrigin.Begin);
			Write(rest, 0, rest.Length);
			SetLength(Length - count);
			Seek(lPosition, SeekOrigin.Begin);
		}
	}
}
