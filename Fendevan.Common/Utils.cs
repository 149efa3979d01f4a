using System;
using System.Windows.Forms;
using System.Reflection.Emit;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace Fendevan.Common
{
	/// <summary>
	/// Utils is a class with various routines allocated as shared member variables (statics).
	/// </summary>
	public class Utils
	{
		public const int cOsUnknown = -1;
		public const int cOsWin95 = 0;
		public const int cOsWin98 = 1;
		public const int cOsWin98SE = 2;
		public const int cOsWinME = 3;
		public const int cOsWinNT = 4;
		public const int cOsWin2000 = 5;
		public const int cOsWhistler = 6;

        /// <summary>
        /// Returns the file version of the given file.
        /// </summary>
        /// <param name="p_sFile">string with path</param>
        /// <returns></returns>
        public static string ApplicationVersion(ref string p_sFile)
		{
			// A missing file throws from GetVersionInfo; only an existing file without a version
			// string yields "Unknown version".
			FileVersionInfo FVI = FileVersionInfo.GetVersionInfo(p_sFile);
			string sVersion = FVI.FileVersion;
			if(!string.IsNullOrEmpty(sVersion))
				return sVersion;
			return "Unknown version";
		}

		/// <summary>
		/// Appends a trailing delimiter onto a string if not already present.
		/// </summary>
		/// <param name="p_sPath">string with path</param>
		/// <returns></returns>
		public static string IncludeTrailingPathDelimiter( string p_sPath )
		{
			// The path must be non-empty: an empty string indexes position -1 and throws.
			if ( p_sPath[p_sPath.Length-1] != System.IO.Path.DirectorySeparatorChar )
				return p_sPath+System.IO.Path.DirectorySeparatorChar;
			return p_sPath;
		}
		public static string HandleCCNumber(SecurityEncript _Encryptor, eCCLogType _CCLogType, string _CCNumber)
		{
			string _Return;

			// A null encryptor returns null for every log type, not only Crypted.
			if (_Encryptor == null)
				return null;
			
			if (_CCNumber == null || _CCNumber.Length == 0)
				return null;

			switch (_CCLogType)
			{
				case eCCLogType.None:
					return _CCNumber;
				case eCCLogType.Partial:
					if (_CCNumber.Length < 4)
						return null;
					// Keeps the last four characters and left-pads with 'X' to 16, whatever the
					// input length: "123456789" becomes "XXXXXXXXXXXX6789". Fewer than four
					// characters give null.
					_Return = _CCNumber.Substring(_CCNumber.Length - 4, 4);
					_Return = _Return.PadLeft(16, 'X');
					return _Return;
				case eCCLogType.Crypted:
					return _Encryptor.EncryptString(_CCNumber);
			}
			return null;
		}

		
		public static bool StringToDate(string pVal , string format , ref DateTime outDate )
		{
			bool retVal = true;
			if( pVal == null || pVal.Length == 0 )
				return false;
			try
			{
				// Parsed with fixed en-US rules and user overrides off, independent of the machine
				// culture. On failure outDate keeps its previous value.
				outDate = DateTime.ParseExact(pVal, format, new CultureInfo( "en-US", false ) ); 
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}
	}
}
