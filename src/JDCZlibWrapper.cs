/*
 * Wraps a native compression library behind one shared instance. The constructor initializes the
 * library, and Init makes the first instance the one returned by Instance. Every call on an
 * instance runs under the same lock, so compress, decompress and unzip calls on it never overlap.
 */
using System;
using System.Runtime.InteropServices;
using WelsaRix;
using UnityEngine;

public class JDCZlibWrapper : Manager
{
	private static JDCZlibWrapper s_instance;

	private object _lock = new object();

	[DllImport("JDCZlibForUnity", EntryPoint = "JDCZlibInitialize")]
	private static extern void JDCZlibInitialize();

	[DllImport("JDCZlibForUnity", EntryPoint = "JDCZlibCompress")]
	private static extern bool JDCZlibCompress(string source, ref long resultAddress, ref long resultSize);

	[DllImport("JDCZlibForUnity", EntryPoint = "JDCZlibDeCompress")]
	private static extern IntPtr JDCZlibDeCompress([MarshalAs(UnmanagedType.LPArray)] byte[] source, int length);

	public static JDCZlibWrapper Instance
	{
		get
		{
			return s_instance;
		}
	}

	public JDCZlibWrapper()
	{
		JDCZlibInitialize();
	}

	public override void Init()
	{
		if (!(s_instance != null))
		{
			s_instance = this;
		}
	}

	public byte[] DoCompress(string source)
	{
		lock (_lock)
		{
			long resultAddress = 0L;
			long resultSize = 0L;
			// The native call returns the result as an address and a size. The bytes are copied
			// into a managed array, and a false return gives null.
			if (JDCZlibCompress(source, ref resultAddress, ref resultSize))
			{
				IntPtr resultPointer = new IntPtr(resultAddress);
				byte[] result = new byte[resultSize];
				Marshal.Copy(resultPointer, result, 0, (int)resultSize);
				return result;
			}
			return null;
		}
	}

	public string DoDeCompress(byte[] source)
	{
		lock (_lock)
		{
			IntPtr intPtr = JDCZlibDeCompress(source, source.Length);
			// Reads the returned pointer as a null-terminated ANSI string.
			return Marshal.PtrToStringAnsi(intPtr);
		}
	}

	public string UnzipFile(string zipFilePath, string targetFolder)
	{
		lock (_lock)
		{
			ZipUtil.Unzip(zipFilePath, targetFolder);
			return string.Empty;
		}
	}
}
