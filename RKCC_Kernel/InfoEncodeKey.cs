namespace Fendevan.RKCC.Kernel
{
	public class InfoEncodeKey : InfoClientKeyBase
	{
		#region variables
		private int m_CoutKeys ;
		private bool m_AutoEject ;
		#endregion 

		#region constructor
		public InfoEncodeKey() 
		{
			m_CoutKeys = 1 ;
			this.m_AutoEject = true;
		}
		#endregion

		#region Properties
		public bool AutoEject
		{
			get { return m_AutoEject; }
			set { m_AutoEject = value; }
		}

		/// <summary>
		/// Gets or sets CoutKeys. (represent the number of card to write)
		/// </summary>
		public int CoutKeys
		{
			get{ return m_CoutKeys ; }
			set
			{ 
				// Out-of-range counts reset to 1 rather than clamping. Both 0 and 11 become 1,
				// while 1 to 10 are kept.
				if( value < 1 || value > 10 )
					m_CoutKeys = 1 ;
				else
					m_CoutKeys = value ;
			}
		}
		#endregion
		
	}
}
