/*
 * Converts strings to and from Base64-encoded GZip text, and compresses or decompresses raw byte
 * arrays. The string methods encode as UTF-8, run the byte methods, and use Base64 so the result
 * can be carried as text; a null or empty input returns an empty string in both directions.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class ZipHelper
{
	/// <summary>  
	/// GZip压缩
	/// </summary>  
	public static string GZipCompressString(string rawString)
	{
		if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
		{
			return "";
		}
		else
		{
			byte[] rawData = System.Text.Encoding.UTF8.GetBytes(rawString.ToString());
			byte[] zippedData = ZipHelper.Compress(rawData);
			return (string)(Convert.ToBase64String(zippedData));
		}
	}

	/// <summary>  
	/// GZip压缩
	/// </summary>  
	public static byte[] Compress(byte[] rawData)
	{
		MemoryStream ms = new MemoryStream();
		// The GZip stream must be closed before ToArray so it writes out its final data; leaveOpen
		// keeps the memory stream usable afterwards.
		GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);
		compressedzipStream.Write(rawData, 0, rawData.Length);
		compressedzipStream.Close();
		return ms.ToArray();
	}
 
 
	/// <summary>  
	/// GZip解压
	/// </summary>  
	public static string GZipDecompressString(string zippedString)
	{
		if (string.IsNullOrEmpty(zippedString) || zippedString.Length == 0)
		{
			return "";
		}
		else
		{
			// Input that is not valid Base64 or GZip throws instead of returning an empty string.
			byte[] zippedData = Convert.FromBase64String(zippedString.ToString());
			return (string)(Encoding.UTF8.GetString(ZipHelper.Decompress(zippedData)));
		}
	}
 
 
	/// <summary>  
	/// GZip解压 
	/// </summary>  
	public static byte[] Decompress(byte[] zippedData)
	{
		MemoryStream ms = new MemoryStream(zippedData);
		GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Decompress);
		MemoryStream outBuffer = new MemoryStream();
		// Reads in 1024-byte blocks until Read returns 0, since the decompressed size is not known
		// in advance.
		byte[] block = new byte[1024];
		while (true)
		{
			int bytesRead = compressedzipStream.Read(block, 0, block.Length);
			if (bytesRead <= 0)
				break;
			else
				outBuffer.Write(block, 0, bytesRead);
		}
		compressedzipStream.Close();
		return outBuffer.ToArray();
	}
}
