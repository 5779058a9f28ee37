using System;
using System.Text;

public class JDCStreamReader
{
	public const int CONTENT_LENGTH_BYTES = 4;

	private int compressionStrategy = 2;

	public void init()
	{
	}

	public byte[] makeReadableMessage(string messageString)
	{
		// The compressed size is framed in 17 bits, so 131071 is the largest length a receiver can
		// read back. A larger message is logged here and not framed; an empty array is returned.
		byte[] array = JDCZlibWrapper.Instance.DoCompress(messageString);
		if (array.Length > 131071)
		{
			UnityEngine.Debug.Log("Message is too big to send: " + messageString);
			return new byte[0];
		}
		// The header packs the payload length into the low 17 bits and compressionStrategy above
		// them. For example, 100 bytes with strategy 2 gives 100 | (2 << 17) = 262244.
		int num = array.Length;
		num |= compressionStrategy << 17;
		string aString = string.Empty;
		// The packed value is written as base-36 text and left-padded with '0' to exactly
		// CONTENT_LENGTH_BYTES characters.
		BasicFunc.numConvertToString(num, ref aString, 36);
		string value = "0000".Substring(0, 4 - aString.Length) + aString;
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		// The frame is the 4-byte text header followed immediately by the compressed payload.
		byte[] array2 = new byte[4 + array.Length];
		Array.Copy(bytes, 0, array2, 0, bytes.Length);
		Array.Copy(array, 0, array2, bytes.Length, array.Length);
		return array2;
	}

	public string messageParse(byte[] message, int length)
	{
		int num;
		bool flag;
		return messageParse(message, 0, length, out num, out flag);
	}

	/// <summary>
	/// Reads one frame starting at startIndex. totalLen is the header plus payload size, so the
	/// caller can step to the next frame. readSuccess is true only when the whole payload was
	/// present and was decompressed.
	/// </summary>
	public string messageParse(byte[] message, int startIndex, int messageLength, out int totalLen, out bool readSuccess)
	{
		totalLen = 0;
		readSuccess = false;
		int num = messageLength - startIndex;
		// With fewer than 4 bytes the header cannot be read, so totalLen stays 0.
		if (num < 4)
		{
			return string.Empty;
		}
		byte[] array = new byte[4];
		Array.Copy(message, startIndex, array, 0, 4);
		string s = Encoding.Default.GetString(array);
		int num2 = BasicFunc.stringConvertToNumber(s, 36);
		// Mask off the strategy bits above bit 16 and keep only the payload length.
		int num4 = num2 & 0x1FFFF;
		// totalLen is set before the completeness check, so a caller holding a partial frame still
		// learns how many bytes it needs.
		totalLen = num4 + 4;
		if (num4 <= num - 4)
		{
			byte[] array2 = new byte[num4];
			Array.Copy(message, startIndex + 4, array2, 0, num4);
			string result = JDCZlibWrapper.Instance.DoDeCompress(array2);
			readSuccess = true;
			return result;
		}
		return string.Empty;
	}
}
