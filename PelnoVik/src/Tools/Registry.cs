/*
 * Reads, writes and deletes string values under subkeys of HKEY_CURRENT_USER. read returns null
 * when either the key or the value is absent, write creates the key if needed, and delete does
 * nothing when the key is absent.
 */
using Microsoft.Win32;

namespace PelnoVik.Tools
{
	public class Registry
	{
		public static string read(string path, string name)
		{
            	object val;
            	using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path))
            	{
            		if (rk == null) return null;
            		// The null default makes a missing value return null.
            		val = rk.GetValue(name, null);
            	}
            	if (val != null)
                	return val.ToString();

           	 return null;
		}

		public static void write(string path, string name, string value)
		{
            		RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
            		if (rk == null) 
				rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path);

            		rk.SetValue(name, value);
			rk.Flush();
			rk.Close();
		}

		public static void delete(string path, string name)
		{
            		RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
            		if (rk == null) return;

            		// DeleteValue throws ArgumentException when the key exists but the value does
            		// not.
            		rk.DeleteValue(name);
            		rk.Close();
		}
	}
}
