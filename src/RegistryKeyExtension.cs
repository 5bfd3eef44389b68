/*
 * Extension helpers that open registry keys from a path string and read or write typed values,
 * answering every failure with the given default or false instead of throwing.
 */
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace RenlaNor
{
	public static class RegistryKeyExtension
	{
		/// <summary>
		/// A leading hive name, matched case-insensitively, selects the root and is stripped, so
		/// HKEY_LOCAL_MACHINE\Software\X opens Software\X under HKEY_LOCAL_MACHINE. A path without
		/// a backslash, or whose first part is not a hive name, is opened whole under
		/// HKEY_CURRENT_USER.
		/// </summary>
		public static RegistryKey OpenSubKey(string name, bool writable)
		{
			var root = Registry.CurrentUser;
			if(!string.IsNullOrEmpty(name))
			{
				int ix = name.IndexOf(@"\");
				if(ix >= 0)
				{
					string sRoot = name.Substring(0, ix).ToUpper();
					string sOther = name.Substring(ix + 1);
					switch(sRoot)
					{
						case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
						case "HKEY_CURRENT_CONFIG": root = Registry.CurrentConfig; break;
						case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
						case "HKEY_LOCAL_MACHINE": root = Registry.LocalMachine; break;
						case "HKEY_PERFORMANCE_DATA": root = Registry.PerformanceData; break;
						case "HKEY_USERS": root = Registry.Users; break;

						default: root = Registry.CurrentUser; sOther = name; break;
					}
					name = sOther;
				}
			}
			return OpenSubKey(root, name, writable);
		}

		public static RegistryKey OpenSubKey(RegistryKey root, string name, bool writable)
		{
			// A missing key is created only when write access was requested; a read-only request
			// returns null.
			RegistryKey subKey = root.OpenSubKey(name, writable);
			if((subKey == null) && writable)
				subKey = root.CreateSubKey(name);
			return subKey;
		}
		public static int GetInt(this RegistryKey This, string name)
		{
			return GetInt(This, name, 0);
		}
		public static int GetInt(this RegistryKey This, string name, int defaultValue)
		{
			if(This == null)
				return defaultValue;
			try
			{
				// The cast throws for a value stored under another type, such as a string, and the
				// default is returned instead.
				return (int)This.GetValue(name, defaultValue);
			}
			catch
			{
			}
			return defaultValue;
		}
		public static bool SetInt(this RegistryKey This, string name, int value)
		{
			try
			{
				This.SetValue(name, value);
				return true;
			}
			catch
			{
			}
			return false;
		}

		public static string GetString(this RegistryKey This, string name)
		{
			return GetString(This, name, string.Empty);
		}
		public static string GetString(this RegistryKey This, string name, string defaultValue)
		{
			if(This == null)
				return defaultValue;
			try
			{
				return (string)This.GetValue(name, defaultValue);
			}
			catch
			{
			}
			return defaultValue;
		}
		public static bool SetString(this RegistryKey This, string name, string value)
		{
			try
			{
				This.SetValue(name, value);
				return true;
			}
			catch
			{
			}
			return false;
		}

		public static bool GetBool(this RegistryKey This, string name)
		{
			return GetBool(This, name, false);
		}
		public static bool GetBool(this RegistryKey This, string name, bool defaultValue)
		{
			if(This == null)
				return defaultValue;
			// A value that is not stored as a string reads as empty and gives the default.
			string s = GetString(This, name, string.Empty);

			if(string.IsNullOrEmpty(s))
				return defaultValue;
			bool value;
			// After True or False, which TryParse checks case-insensitively, only the first
			// characters decide. On is true, O alone or Off is false, T, Y, + and 1 to 9 are true,
			// and anything else, including 0, N and F, is false.
			if(bool.TryParse(s, out value))
				return value;

			switch(s[0])
			{
				case 'O':
				case 'o':
					if(s.Length == 1)
						return false;
					return s[1] == 'n' || s[1] == 'N';
				case 'T':
				case 't':
				case '+':
				case 'Y':
				case 'y':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
					return true;
				default:
					return false;
			}
		}
		public static bool SetBool(this RegistryKey This, string name, bool value)
		{
			try
			{
				// Stored as the text True or False, which GetBool reads back through TryParse.
				This.SetValue(name, value.ToString());
				return true;
			}
			catch
			{
			}
			return false;
		}
		public static EnumType GetEnum<EnumType>(this RegistryKey This, string name, EnumType defaultValue)
		{
			if(This == null)
				return defaultValue;
			try
			{
				// Parsing ignores case. A missing value falls back to the default's name, and an
				// unknown name returns the default.
				return (EnumType)System.Enum.Parse(typeof(EnumType), GetString(This, name, defaultValue.ToString()), true);
			}
			catch
			{
			}
			return defaultValue;
		}
		public static bool SetEnum<EnumType>(this RegistryKey This, string name, EnumType value)
		{
			return SetString(This, name, value.ToString());
		}
	}
}
