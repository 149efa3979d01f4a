using System;
using Microsoft.Win32;

namespace Fendevan.Common
{
	/// <summary>
	/// Access to one registry key, used by the registry-bound fields (RegInfosBase)
	/// </summary>
	public class WrapRegistry
	{
		/// <summary>
		/// Hive names accepted by OpenKey
		/// </summary>
		public static readonly string[] HiveNames = new string[] { "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_CLASSES_ROOT", "HKEY_USERS", "HKEY_CURRENT_CONFIG" };

		/// <summary>
		/// Must stay in the same order as HiveNames, because OpenKey finds the index in one array
		/// and uses it in the other.
		/// </summary>
		private static readonly RegistryKey[] m_Hives = new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine, Registry.ClassesRoot, Registry.Users, Registry.CurrentConfig };

		private RegistryKey m_Key;

		public WrapRegistry()
		{
			m_Key = null;
		}

		/// <summary>
		/// Open the key under the given hive; a writable key is created when missing
		/// </summary>
		public bool OpenKey(string root, string key, bool writable)
		{
			// Any key already open is closed without a flush, even when the new open then fails.
			Close(false);
			// Matching ignores case through ToUpper. A null or unknown root returns false.
			int hive = Array.IndexOf(HiveNames, root == null ? null : root.ToUpper());
			if (hive < 0 || key == null)
				return false;
			try
			{
				// A writable open creates the key when it is missing. A read-only open gets null
				// for a missing key, which gives false.
				m_Key = writable ? m_Hives[hive].CreateSubKey(key) : m_Hives[hive].OpenSubKey(key, false);
			}
			catch (Exception e)
			{
				new ErrorHolder().FillWithException(e);
				m_Key = null;
			}
			return m_Key != null;
		}

		public bool SetValue(string name, object value)
		{
			// Null is rejected here because RegistryKey.SetValue throws on a null value.
			if (m_Key == null || value == null)
				return false;
			try
			{
				m_Key.SetValue(name, value);
				return true;
			}
			catch (Exception e)
			{
				new ErrorHolder().FillWithException(e);
				return false;
			}
		}

		public object GetValue(string name)
		{
			return (m_Key == null) ? null : m_Key.GetValue(name);
		}

		/// <summary>
		/// Close the key, writing it first when flush is set
		/// </summary>
		public void Close(bool flush)
		{
			if (m_Key == null)
				return;
			if (flush)
				m_Key.Flush();
			m_Key.Close();
			m_Key = null;
		}
	}
}
