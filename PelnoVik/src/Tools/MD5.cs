/*
 * Computes MD5 digests of strings, byte arrays and files, each returned as 32 lowercase hex
 * characters. Strings are hashed as their UTF-8 bytes, and files are read fully into memory before
 * hashing. A missing or unreadable file is logged and gives an empty string instead of throwing.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;

namespace PelnoVik.Tools
{
	public class MD5
	{
		/// <summary>
		/// Input is encoded as UTF-8, so non-ASCII text hashes as its UTF-8 bytes.
		/// </summary>
		public static string getMD5Hash(string input)
		{
			return getMD5Hash(new UTF8Encoding().GetBytes(input));
    		}

    		public static string getMD5Hash(byte[] data)
    		{
    			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
    			byte[] bs = md5.ComputeHash(data);
    			// BitConverter gives dash-separated uppercase pairs, e.g. "0A-FF", so removing
    			// dashes and lowercasing gives "0aff".
    			return BitConverter.ToString(bs).Replace("-", "").ToLower();
    		}

    		public static string getMD5HashOfFile(string path)
    		{
			 // Open file for reading

			FileInfo f = new FileInfo(path);

			if(!f.Exists)
			{
				Debug.writeLine("Cannot find file '" + path + "' for MD5 operation.", ErrorLevel.Error);
				return "";
			}

    			try
    			{	

				List<byte> bs = new List<byte>();

				// FileMode.Open throws when the file has gone since the Exists check, and the
				// catch below then returns an empty string.
				BinaryReader r = new BinaryReader(new FileStream(path, FileMode.Open));

				int bytesRead = 0;

				do
				{
					byte[] b = r.ReadBytes(1024);
					// The loop ends when ReadBytes returns an empty array at end of file.
					bytesRead = b.Length;

					bs.AddRange(b);
				}
				while(bytesRead > 0);

				r.Close();

    				return getMD5Hash(bs.ToArray());
    			}
			catch(Exception ex)
			{
				Debug.writeLine("Failed opening file '" + path + "' for MD5 operation. ", ErrorLevel.Error, ex);
				return "";
			}
    		}

		private static string ToHex(byte[] data)
    		{
	        	// Produces the same lowercase two-digit hex per byte as getMD5Hash's formatting.
	        	StringBuilder sb = new StringBuilder();
        		for (int i = 0; i < data.Length; i++)
	            		sb.Append(data[i].ToString("x2"));
        		return sb.ToString();
    		}

	}
}
