/*
 * Carries an error id and error message, each kept non-null because the setters turn null into an
 * empty string.
 */
namespace Fendevan.Common.EventTicket
{
	/// <summary>
	/// Summary description for RoomAccess.
	/// </summary>
	public class RoomAccess
	{
		#region Member Variables

		/// <summary>
		/// Both fields start empty, so a fresh instance reads as having no error text.
		/// </summary>
		private string mError_Id	 = string.Empty;
		private string mError_Message = string.Empty;

		#endregion
		#region Constructors

		public RoomAccess()
		{				
		}

		#endregion
        #region Properties

        /// <summary>
        /// No XmlAttribute marks here, unlike the scanner and server classes, so XML serialization
        /// writes these as elements.
        /// </summary>
        public string Error_Id
        {
            get
            {
                return mError_Id;
            }
            set
            {
                if(value!= null)
                {
                    mError_Id = value;
                }
                else
                {
                    mError_Id = string.Empty;
                }
            }
        }

        public string Error_Message
        {
            get
            {
                return mError_Message;
            }
            set
            {
                if(value!= null)
                {
                    mError_Message = value;
                }
                else
                {
                    mError_Message = string.Empty;
                }
            }
        }

        #endregion
	}
}
