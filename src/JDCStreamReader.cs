/*
 * Frames zlib-compressed strings for sending and unpacks them on receipt. makeReadableMessage
 * compresses through JDCZlibWrapper.Instance, packs the compressed length and compressionStrategy
 * into one integer, writes that integer as four characters via BasicFunc and appends the
 * compressed bytes. messageParse reads those four characters back, keeps the length bits and
 * decompresses once the buffer holds the whole payload.
 */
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
		byte[] compressed = JDCZlibWrapper.Instance.DoCompress(messageString);
		if (compressed.Length > 131071)
		{
			UnityEngine.Debug.Log("Message is too big to send: " + messageString);
			return new byte[0];
		}
		int header = compressed.Length;
		// The strategy sits above the 17 length bits: 2 << 17 = 262144, so a 100-byte payload
		// gives header 262244.
		header |= compressionStrategy << 17;
		string aString = string.Empty;
		BasicFunc.numConvertToString(header, ref aString, 36);
		// Left-pads with '0' to four characters, so "ab" becomes "00ab".
		string value = "0000".Substring(0, CONTENT_LENGTH_BYTES - aString.Length) + aString;
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		byte[] frame = new byte[CONTENT_LENGTH_BYTES + compressed.Length];
		Array.Copy(bytes, 0, frame, 0, bytes.Length);
		Array.Copy(compressed, 0, frame, bytes.Length, compressed.Length);
		return frame;
	}

	public string messageParse(byte[] message, int length)
	{
		int totalLen;
		bool readSuccess;
		return messageParse(message, 0, length, out totalLen, out readSuccess);
	}

	public string messageParse(byte[] message, int startIndex, int messageLength, out int totalLen, out bool readSuccess)
	{
		totalLen = 0;
		readSuccess = false;
		int available = messageLength - startIndex;
		if (available < CONTENT_LENGTH_BYTES)
		{
			return string.Empty;
		}
		byte[] headerBytes = new byte[CONTENT_LENGTH_BYTES];
		Array.Copy(message, startIndex, headerBytes, 0, CONTENT_LENGTH_BYTES);
		string headerText = Encoding.Default.GetString(headerBytes);
		int header = BasicFunc.stringConvertToNumber(headerText, 36);
		// Masks off the strategy bits: 262244 & 0x1FFFF = 100.
		int payloadLength = header & 0x1FFFF;
		// totalLen is set even when the payload is incomplete, so a caller can tell how many bytes
		// the whole frame needs.
		totalLen = payloadLength + CONTENT_LENGTH_BYTES;
		if (payloadLength <= available - CONTENT_LENGTH_BYTES)
		{
			byte[] payload = new byte[payloadLength];
			Array.Copy(message, startIndex + CONTENT_LENGTH_BYTES, payload, 0, payloadLength);
			string result = JDCZlibWrapper.Instance.DoDeCompress(payload);
			readSuccess = true;
			return result;
		}
		return string.Empty;
	}
}
