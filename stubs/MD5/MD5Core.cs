// Stands in for the Silverlight MD5Core helper: hands on to .NET's MD5 and returns the hash as uppercase hex without dashes.
using System;
using System.Text;

public static class MD5Core
{
	public static string GetHashString(string input, Encoding encoding)
	{
		return GetHashString(encoding.GetBytes(input));
	}

	public static string GetHashString(byte[] input)
	{
		byte[] hash = System.Security.Cryptography.MD5.HashData(input);
		return BitConverter.ToString(hash).Replace("-", "");
	}
}
