using System;
using System.IO;
using System.IO.Compression;
using System.Text;

// The balancer's replies come as GZip-compressed UTF-8 text in Base64.
public class StringCompressor
{
	public static string Decompress(string compressedText)
	{
		using (var reader = new StreamReader(new GZipStream(new MemoryStream(Convert.FromBase64String(compressedText)), CompressionMode.Decompress), Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}
}
