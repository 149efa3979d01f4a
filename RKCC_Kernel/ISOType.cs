using System;
using Fendevan.Common;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Type of information to write in a card.
	/// </summary>
	public enum ISOType
	{
		/// <summary>
		/// TrackInfoISO casts these values to OmronCardType, so the numbers must match.
		/// </summary>
		ctNone = 0,
		ctCardIso1 = 1,
		ctCardIso2,
		ctCardIso3,
	}
}
