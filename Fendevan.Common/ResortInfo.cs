/*
 * Holds display data for one resort as attributes of a ResortInfo element: its name, a hotel door
 * code, ten free-text info lines and a parking code. The ExpandableObjectConverter lets a property
 * grid show the object as an expandable node. FakeObject hands out a default instance.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace Fendevan.Common
{
	[XmlType("ResortInfo"), TypeConverter( typeof(ExpandableObjectConverter))] 
	public class ResortInfo
	{
		/// <summary>
		/// Every string starts non-null, so all attributes are written on serialization; the
		/// parking code alone gets a non-empty default.
		/// </summary>
		public ResortInfo()
		{
			m_sResortName = "";
			m_sInfoLine1 = m_sInfoLine2 = m_sInfoLine3 = m_sInfoLine4 = m_sInfoLine5 = "";
			m_sInfoLine6 = m_sInfoLine7 = m_sInfoLine8 = m_sInfoLine9 = m_sInfoLine10 = "";
			m_ParkingCode = "aucun";
            m_HotelDoorCode = "";
		}

		private string m_sResortName;	
        private string m_HotelDoorCode;
		private string m_sInfoLine1;
		private string m_sInfoLine2;
		private string m_sInfoLine3;
		private string m_sInfoLine4;
		private string m_sInfoLine5;
		private string m_sInfoLine6;
		private string m_sInfoLine7;
		private string m_sInfoLine8;
		private string m_sInfoLine9;
		private string m_sInfoLine10;
        private string m_ParkingCode;

		[XmlAttribute]
		public string ResortName
		{
			get
			{
				return m_sResortName;
			}
			set
			{
				m_sResortName = value;
			}
		}

        [XmlAttribute]
        public string HotelDoorCode
        {
            get
            {
                return m_HotelDoorCode;
            }
            set
            {
                m_HotelDoorCode = value;
            }
        }

		/// <summary>
		/// The property names carry two-digit numbers, so the XML attributes read InfoLine01 to
		/// InfoLine10, while the backing fields are numbered without padding.
		/// </summary>
		[XmlAttribute]
		public string InfoLine01
		{
			get
			{
				return m_sInfoLine1;
			}
			set
			{
				m_sInfoLine1 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine02
		{
			get
			{
				return m_sInfoLine2;
			}
			set
			{
				m_sInfoLine2 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine03
		{
			get
			{
				return m_sInfoLine3;
			}
			set
			{
				m_sInfoLine3 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine04
		{
			get
			{
				return m_sInfoLine4;
			}
			set
			{
				m_sInfoLine4 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine05
		{
			get
			{
				return m_sInfoLine5;
			}
			set
			{
				m_sInfoLine5 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine06
		{
			get
			{
				return m_sInfoLine6;
			}
			set
			{
				m_sInfoLine6 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine07
		{
			get
			{
				return m_sInfoLine7;
			}
			set
			{
				m_sInfoLine7 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine08
		{
			get
			{
				return m_sInfoLine8;
			}
			set
			{
				m_sInfoLine8 = value;
			}
		}
		
		[XmlAttribute]
		public string InfoLine09
		{
			get
			{
				return m_sInfoLine9;
			}
			set
			{
				m_sInfoLine9 = value;
			}
		}

		[XmlAttribute]
		public string InfoLine10
		{
			get
			{
				return m_sInfoLine10;
			}
			set
			{
				m_sInfoLine10 = value;
			}
		}

        /// <summary>
        /// Unlike the other attributes, a new object carries a preset parking code rather than an
        /// empty one.
        /// </summary>
        [XmlAttribute]
        public string ParkingCode
        {
            get
            {
                return m_ParkingCode;
            }
            set
            {
                m_ParkingCode = value;
            }
        }

        /// <summary>
        /// Builds a new default object on each read. XmlIgnore keeps it out of the XML, and
        /// Browsable(false) hides it from property grids.
        /// </summary>
        [XmlIgnore, Browsable(false)]
		public static ResortInfo FakeObject
		{
			get
			{
                return new ResortInfo();
			}
        }
	}
}
