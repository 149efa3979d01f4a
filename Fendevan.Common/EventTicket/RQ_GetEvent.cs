using System;
using System.Xml;
using System.Xml.Serialization;

namespace Fendevan.Common.EventTicket
{
	#region XML
	#region Request
	/// <summary>
	/// Class for GetEvent XML.
	/// </summary>
	public class PMS
	{
		#region Properties
		/// <summary>
		/// Attribute for Error Code.
		/// </summary>
		[XmlAttribute("Error_Id")]
		public string Error_Id
		{
			get
			{
				return mError_Id;
			}
			set
			{
				// Null is stored as empty, so the getter never returns null and XmlSerializer
				// always writes the attribute.
				if (value != null)
				{
					mError_Id = value;
				}
				else
				{
					mError_Id = string.Empty;
				} //if
			}
		}

		/// <summary>
		/// Attribute for Error Message.
		/// </summary>
		[XmlAttribute("Error_Message")]
		public string Error_Message
		{
			get
			{
				return mError_Message;
			}
			set
			{
				if (value != null)
				{
					mError_Message = value;
				}
				else
				{
					mError_Message = string.Empty;
				} //if
			}
		}

		/// <summary>
		/// Attribute for Search By.
		/// </summary>
		[XmlAttribute("SearchBy")]
		public string SearchBy
		{
			get
			{
				return mSearchBy;
			}
			set
			{
				// Unlike the error fields, null is accepted here. The getter then returns null and
				// the attribute is left out when serializing.
				mSearchBy = value;
			}
		}

		/// <summary>
		/// Attribute for Module Name.
		/// </summary>
		[XmlAttribute("Module_Name")]
		public string ModuleName
		{
			get
			{
				return mModuleName;
			}
			set
			{
				mModuleName = value;
			}
		}
		#endregion
		#region Members
		/// <summary>
		/// All four start empty, so an unset request still writes every attribute.
		/// </summary>
		private string mError_Id = string.Empty;
		private string mError_Message = string.Empty;
		private string mSearchBy = string.Empty;
		private string mModuleName = string.Empty;
		#endregion
	}
	#endregion
	#endregion
}
