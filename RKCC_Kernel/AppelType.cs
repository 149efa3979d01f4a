using System;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Type of call to decrypt.
	/// </summary>
	public enum AppelType
	{
		/// <summary>
		/// Numeric values must stay aligned with CallType, because EventArgsDataReady converts an
		/// AppelType to CallType by a direct cast.
		/// </summary>
		TNone = 0,
		/// <summary>
		/// TAsyncEncode used to write informations to the card.
		/// </summary>
		TAsyncEncode,
		/// <summary>
		/// TAsyncDecode used to read informations from card.
		/// </summary>
		TAsyncDecode,
		/// <summary>
		/// TAsyncDuplicate used to write informations to a card without encoding.
		/// </summary>
		TAsyncDuplicate,
		/// <summary>
		/// TAsyncGetVersion used to send key Encoder version.
		/// </summary>
		TAsyncGetVersion,
		/// <summary>
		/// TAsyncGetOptions used to send key Encoder current options.
		/// </summary>
		TAsyncGetOptions,
		/// <summary>
		/// This must keep the same position as CallType.UpdateNumberKeys for that cast to hold.
		/// </summary>
		TAsyncUpdateNumberKeys,
	}

}
