using System;

namespace Fendevan.RKCA.Kernel
{
	/// <summary>
	/// Interface Windows des antennes NFC
	/// </summary>
	public interface IAntenna : IDisposable
    {
        /// <summary>
        /// BaseAntenna always returns true here. Any failure has to come from a derived
        /// implementation or through OnResultData.
        /// </summary>
        bool ReadData(object options);
        bool WriteData(object options);
 
    }

}
