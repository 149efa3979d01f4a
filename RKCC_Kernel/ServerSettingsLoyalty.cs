using System.ComponentModel;
using System.Xml.Serialization;
using Fendevan.Common;
namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Summary description for ServerSettings.
	/// 
	/// The class ServerSettingsLoyalty is a base clas for loyalty support,
	/// it does not support some properties as ExtraTrackReadOne etc...
	/// we need some info much more precise to define loyalty cards.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]

	[XmlType("ServerSettingsLoyalty")]
	[XmlInclude(typeof(Fendevan.RKCC.Kernel.ServerSettings))]
	public class ServerSettingsLoyalty : Fendevan.RKCC.Kernel.ServerSettings
	{
		[System.ComponentModel.DefaultValue(ISOType.ctNone)]
		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public override ISOType	ExtraTrackReadOne
		{
			get {return ISOType.ctNone ;}
			// Assignments are discarded, so loyalty settings always report ctNone; XmlIgnore and
			// Browsable(false) keep this out of the XML and the property grid.
			set {}
		}
		
		[System.ComponentModel.DefaultValue(ISOType.ctNone)]
		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public override ISOType	ExtraTrackReadTwo
		{
			get {return ISOType.ctNone ;}
			// Discarded like ExtraTrackReadOne, so reads always give ctNone.
			set {}
		}

	}
}
