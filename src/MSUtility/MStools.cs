using System;
using System.Text;

namespace MSUtility
{
	/// <summary>
	/// Conversions between the MetaStock file fields and .NET values: dates, times, Microsoft
	/// Binary Format and IEEE singles, little-endian integers and fixed-length ASCII strings.
	/// </summary>
	public class MStools
	{
		// decimals that getMBDouble rounds to, set by setRound
		private static int iRound = 4;

		/// <summary>
		/// Sets the number of decimals getMBDouble rounds to.
		/// </summary>
		public static void setRound(int dec)
		{
			iRound = dec;
		}

		/// <summary>
		/// Converts a yyyyMMdd date, or the stored form (year - 1900) * 10000 + MMdd, to a DateTime.
		/// 0, an empty field, gives DateTime.MinValue.
		/// </summary>
		public static DateTime toDate(int iDate)
		{
			if (iDate == 0) return DateTime.MinValue;

			// The stored form has at most 7 digits, yyyyMMdd always 8.
			int iYear = iDate / 10000;
			if (iDate < 10000000) iYear += 1900;
			return new DateTime(iYear, (iDate / 100) % 100, iDate % 100);
		}

		/// <summary>
		/// Converts a DateTime to the stored form (year - 1900) * 10000 + MMdd, so 15 March 2024
		/// gives 1240315.
		/// </summary>
		public static int fromDate(DateTime dDate)
		{
			return (dDate.Year - 1900) * 10000 + dDate.Month * 100 + dDate.Day;
		}

		/// <summary>
		/// Converts a HHmmss time to a DateTime on 1 January, year 1.
		/// </summary>
		public static DateTime toTime(int iTime)
		{
			return new DateTime(1, 1, 1, iTime / 10000, (iTime / 100) % 100, iTime % 100);
		}

		/// <summary>
		/// Converts the time of day of a DateTime to HHmmss.
		/// </summary>
		public static int fromTime(DateTime dTime)
		{
			return dTime.Hour * 10000 + dTime.Minute * 100 + dTime.Second;
		}

		/// <summary>
		/// Reads a Microsoft Binary Format single: three mantissa bytes, the sign in the top bit of
		/// the third, then the exponent biased by 129.
		/// </summary>
		public static float getMBFloat(byte[] buf, int offset)
		{
			byte bExponent = buf[offset + 3];
			if (bExponent < 3) return 0.0f; // zero, or too small for an IEEE single

			byte[] ieee = new byte[4];
			ieee[0] = buf[offset];
			ieee[1] = buf[offset + 1];
			// IEEE biases the exponent by 127 and puts it after the sign bit.
			int iExponent = bExponent - 2;
			ieee[2] = (byte)(((iExponent & 1) << 7) | (buf[offset + 2] & 0x7F));
			ieee[3] = (byte)((buf[offset + 2] & 0x80) | (iExponent >> 1));
			return getFloat(ieee, 0);
		}

		/// <summary>
		/// Writes a value as a Microsoft Binary Format single.
		/// </summary>
		public static void putMBFloat(byte[] buf, int offset, float fValue)
		{
			byte[] ieee = BitConverter.GetBytes(fValue);
			int iExponent = ((ieee[3] & 0x7F) << 1) | (ieee[2] >> 7);
			if (iExponent == 0)
			{
				setInt(buf, offset, 0);
				return;
			}
			buf[offset] = ieee[0];
			buf[offset + 1] = ieee[1];
			buf[offset + 2] = (byte)((ieee[3] & 0x80) | (ieee[2] & 0x7F));
			buf[offset + 3] = (byte)(iExponent + 2);
		}

		/// <summary>
		/// Reads a Microsoft Binary Format single as a double rounded to the decimals of setRound.
		/// </summary>
		public static double getMBDouble(byte[] buf, int offset)
		{
			return Math.Round((double)getMBFloat(buf, offset), iRound);
		}

		/// <summary>
		/// Reads a little-endian IEEE single.
		/// </summary>
		public static float getFloat(byte[] buf, int offset)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(getInt(buf, offset)), 0);
		}

		/// <summary>
		/// Writes a little-endian IEEE single.
		/// </summary>
		public static void setFloat(byte[] buf, int offset, float fValue)
		{
			setInt(buf, offset, BitConverter.ToInt32(BitConverter.GetBytes(fValue), 0));
		}

		public static short getShort(byte[] buf, int offset)
		{
			return (short)(buf[offset] | (buf[offset + 1] << 8));
		}

		public static void setShort(byte[] buf, int offset, short sValue)
		{
			buf[offset] = (byte)sValue;
			buf[offset + 1] = (byte)(sValue >> 8);
		}

		public static int getInt(byte[] buf, int offset)
		{
			return buf[offset] | (buf[offset + 1] << 8) | (buf[offset + 2] << 16) | (buf[offset + 3] << 24);
		}

		public static void setInt(byte[] buf, int offset, int iValue)
		{
			for (int i = 0; i < 4; i++)
			{
				buf[offset + i] = (byte)(iValue >> (8 * i));
			}
		}

		/// <summary>
		/// Reads the characters of a field up to its first zero byte or its length.
		/// </summary>
		public static string readASCIIString(byte[] buf, int offset, int length)
		{
			int iLength = 0;
			while (iLength < length && buf[offset + iLength] != 0) iLength++;
			return Encoding.ASCII.GetString(buf, offset, iLength);
		}

		/// <summary>
		/// Writes at most length characters and fills the rest of the field with zero bytes.
		/// </summary>
		public static void writeASCIZString(byte[] buf, int offset, int length, string s)
		{
			writeString(buf, offset, length, s, 0);
		}

		/// <summary>
		/// Writes at most length characters and fills the rest of the field with spaces.
		/// </summary>
		public static void writeASCIIString(byte[] buf, int offset, int length, string s)
		{
			writeString(buf, offset, length, s, (byte)' ');
		}

		private static void writeString(byte[] buf, int offset, int length, string s, byte bFill)
		{
			byte[] text = Encoding.ASCII.GetBytes(s);
			for (int i = 0; i < length; i++)
			{
				buf[offset + i] = i < text.Length ? text[i] : bFill;
			}
		}
	}
}
