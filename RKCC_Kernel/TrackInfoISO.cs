/*
 * Pairs a track type with the text to write to that track. The default constructor gives
 * ctCardIso1 and an empty string.
 */
using Fendevan.Common;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Instance storing an ISO info.
	/// </summary>
	public class TrackInfoISO
	{
		#region variables
		string m_StrToWrite ;
		ISOType m_ISOType ;
		#endregion

		#region Properties
		public string StrToWrite
		{
			get { return m_StrToWrite; }
			set { m_StrToWrite = value; }
		}

		public ISOType ISOType
		{
			get { return m_ISOType; }
			set { m_ISOType = value; }
		}
		#endregion

		#region constructor et methods
		public TrackInfoISO()
		{
			m_ISOType = ISOType.ctCardIso1 ;
			m_StrToWrite = "" ;
		}

		public TrackInfoISO( ISOType pISOType , string pStrToWrite )
		{
			m_StrToWrite = pStrToWrite ;
			m_ISOType = pISOType ;
		}

        /// <summary>
        /// Converts by numeric value alone. ctCardIso2 (2) becomes the OmronCardType member whose
        /// value is 2, and ctNone becomes 0.
        /// </summary>
        internal Fendevan.Common.OmronCardType ISOToCardType
        {
            get { return (Fendevan.Common.OmronCardType)m_ISOType; }
            
        }

		#endregion
	}
}
