using System ;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Guest stay information used to build a room key.
	/// </summary>
	public class InfoClientKeyBase
	{
		/// <summary>
		/// Fixed twelve digits with minute precision. Seconds are dropped, so times differing only
		/// in seconds format the same.
		/// </summary>
		private const string FormatDate = "yyyyMMddHHmm" ;
		#region variables
		private string m_Room ;
		private string m_TypeRoom ;
		private string m_CustomFirstName ;
		private string m_CustomLastName ;
		private DateTime m_DateStart ;
		private DateTime m_DateEnd ;
		private bool m_WriteTimeStamps ;
		private string m_CardInfo ;
		private string m_CommonAreas;
		private TrackInfoISO m_SuplementaryFirstISO ;
		private TrackInfoISO m_SuplementarySecondISO ;
		private string m_MainTrackISO ;
		private string[] m_Room_Ids;
		private StayOptions m_Options;
		#endregion 

		#region constructor
		public InfoClientKeyBase()
		{
			// Supplementary tracks start null, so callers must check before reading them.
			m_SuplementaryFirstISO = m_SuplementarySecondISO = null ;
			// All strings start empty rather than null. RoomIds is not set here and stays null.
			CommonAreas = CardInfo = CustomLastName = CustomFirstName = TypeRoom = Room
				= m_MainTrackISO = "" ;
			// Both dates are taken from the same instant, and the end is then moved one day later,
			// giving a 24-hour default stay.
			this.DateEnd = this.DateStart = DateTime.Now ;
			this.DateEnd = DateEnd.AddDays( 1 );
			WriteTimeStamps = true ;
			m_Options = new StayOptions();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets Room.
		/// </summary>
		public string Room
		{
			get{ return m_Room ;}
			set{ m_Room = value ;}
		}

		/// <summary>
		/// Gets or sets TypeRoom.
		/// </summary>
		public string TypeRoom
		{
			get{ return m_TypeRoom ;}
			set{ m_TypeRoom = value ;}
		}

		/// <summary>
		/// Gets or sets Custom First Name.
		/// </summary>
		public string CustomFirstName
		{
			get{ return m_CustomFirstName ;}
			set{ m_CustomFirstName = value ;}
		}

		/// <summary>
		/// Gets or sets Custom Last Name.
		/// </summary>
		public string CustomLastName
		{
			get{ return m_CustomLastName ;}
			set{ m_CustomLastName = value ;}
		}

		/// <summary>
		/// Gets or sets Date Start.
		/// </summary>
		public DateTime DateStart
		{
			get{ return m_DateStart ;}
			set{ m_DateStart = value ;}
		}

		/// <summary>
		/// Gets or sets Date End.
		/// </summary>
		public DateTime DateEnd
		{
			get{ return m_DateEnd ;}
			set{ m_DateEnd = value ;}
		}

		/// <summary>
		/// Gets or sets WriteTimeStamps.
		/// </summary>
		public bool WriteTimeStamps
		{
			get{ return m_WriteTimeStamps ;}
			set{ m_WriteTimeStamps = value ;}
		}		

		/// <summary>
		/// Gets or sets CardInfo containing a track information.
		/// </summary>
		[System.ComponentModel.Description("It is used for ISO1, ISO2, ISO3 and it is the string who must be written")]
		public string CardInfo
		{
			get{ return m_CardInfo ;}
			set{ m_CardInfo = value ;}
		}

		/// <summary>
		/// Gets or sets the CommonAreas.
		/// </summary>
		[System.ComponentModel.Description("Common area management Parking, Pool ...")]
		public string CommonAreas
		{
			get{ return m_CommonAreas ;}
			set{ m_CommonAreas = value ;}
		}
        /// <summary>
        /// List of all ids of the room
        /// </summary>
		public string[] RoomIds
		{
			get{ return m_Room_Ids; }
			set{ m_Room_Ids = value; }
		}
        /// <summary>
        /// Gets or Sets the Stay Options of the RoomKey.
        /// </summary>
		public StayOptions Options
		{
			get{ return m_Options; }
			set{ m_Options = value; }
		}
		#endregion

		#region	// ConvertItem
		/// <summary>
		/// convert a string to a date ("yyyyMMddHHmm" format expected).
		/// </summary>
		/// <param name="pVal"></param>
		/// <returns></returns>
		public virtual DateTime StringToDate(string pVal)
		{
			// Null or empty input, and any text that fails the exact format, yields the current
			// time rather than an exception. For example, a ten-digit value falls back to now.
			DateTime dtResult = DateTime.Now ;
			if( pVal == null || pVal.Length == 0 )
				return dtResult ;
			try
			{
				dtResult = DateTime.ParseExact( pVal , FormatDate
					, System.Globalization.CultureInfo.CurrentUICulture);
			}
			catch{}
			return dtResult ;
		}

		/// <summary>
		/// convert a date to a string (yyyyMMddHHmm format).
		/// </summary>
		/// <param name="pVal"></param>
		/// <returns></returns>
		public virtual string DateToString(DateTime pVal)
		{
			// If formatting throws, an empty string is returned.
			string strResult = "" ;
			try
			{
				strResult = pVal.ToString( FormatDate );
			}
			catch{}
			return strResult ;
		}
		#endregion

		#region supplementary ISO

		/// <summary>
		/// Hidden from property grids.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public TrackInfoISO SuplementaryFirstISO
		{
			get { return m_SuplementaryFirstISO; }
			set { m_SuplementaryFirstISO = value; }
		}

		[System.ComponentModel.Browsable(false)]
		public TrackInfoISO SuplementarySecondISO
		{
			get { return m_SuplementarySecondISO; }
			set { m_SuplementarySecondISO = value; }
		}

		/// <summary>
		/// Starts as an empty string, not null.
		/// </summary>
		public string MainTrackISO
		{
			get { return m_MainTrackISO; }
			set { m_MainTrackISO = value; }
		}		
		#endregion

	}
}
