using System;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// EventArgsDataReady.
	/// </summary>
	public class EventArgsDataReady:System.EventArgs
	{
		#region Variables   
		/// <summary>
		/// CallType:
        /// the origine of the call
		/// </summary>
		public readonly CallType CallingMode;
		public readonly object Item;
		#endregion

		#region Constructor
		/// <summary>
		/// Wraps the error text in an Exception with CallType.None, so Item carries the error
		/// instead of data.
		/// </summary>
		public EventArgsDataReady( string pExcep)
		{
			Item = new Exception( pExcep );
			CallingMode = CallType.None ;
		}

        /// <summary>
        /// ctor of EventArgsDataReady class.
        /// </summary>
        /// <param name="pItem">Object which contain datas of the event</param>
        /// <param name="pCallingMode">CallType(origine of the call)</param>
        public EventArgsDataReady( object pItem, CallType pCallingMode)
        {
            Item = pItem ;
            CallingMode = pCallingMode ;
        }

		/// <summary>
		/// ctor of EventArgsDataReady class.
		/// </summary>
		/// <param name="pItem">
		/// Object which contain datas of the event
		/// </param>
		/// <param name="pAppelType">
		/// TypeDeTransaction(origine of the call)
		/// </param>
		public EventArgsDataReady( object pItem ,AppelType pAppelType)
		{
			Item = pItem ;
			// This direct cast relies on AppelType and CallType sharing numeric values:
			// TAsyncEncode becomes Write, TAsyncDecode becomes Read, and so on.
			CallingMode =(CallType)pAppelType ;
		}
		#endregion
	}
}
