using Microsoft.Win32;

namespace Fendevan.Common
{
	/// <summary>
	/// Base class for regitstry keys values
	/// </summary>
	public abstract class RegInfosBase
	{
		/// <summary>
		/// Set the value to the registry
		/// </summary>
		/// <param name="regInfo"></param>
		/// <param name="setVal"></param>
		/// <returns></returns>
		public static bool SetValueToRegs( RegKeyField regInfo , object setVal )
		{
			bool retVal = false;
			// The key is opened writable (true) here. GetValueFromRegs opens it read-only (false).
			WrapRegistry reg = new WrapRegistry();

            try
            {
                // If the key cannot be opened, nothing is written and false is returned.
                if (reg.OpenKey(regInfo.RootName, regInfo.KeyName, true))
                    retVal = reg.SetValue(regInfo.ValueName, setVal);
                else
                    retVal = false;
            }
            finally
            {
                // Close runs even when OpenKey or SetValue throws, so the key is not left open.
                if (reg != null)
                    reg.Close(true); 
            }            
			return retVal;
		}

		/// <summary>
		/// Get the value from the registry
		/// </summary>
		/// <param name="regInfo"></param>
		/// <returns></returns>
		public static object GetValueFromRegs(  RegKeyField regInfo )
		{
			object retVal = null;
			WrapRegistry reg = new WrapRegistry();
			try
			{
				// A key that cannot be opened yields null, the same result a caller sees for a
				// null value.
				if( reg.OpenKey(regInfo.RootName , regInfo.KeyName, false))
                    retVal = reg.GetValue(regInfo.ValueName);
                else
                    retVal = null;
            }
            finally
            {
                if (reg != null)
                    reg.Close(true);
            }			
			return retVal;
		}

		/// <summary>
		/// Protected constructor
		/// </summary>
		protected RegInfosBase()
		{
		}
	}
}
