/*
 * Declares shared enumerations for dynamic field kinds, error reporting levels, two card-type
 * lists, credit-card logging modes, eject direction on timeout, fill modes and payment types. The
 * XmlType attributes fix the type names these enums carry in XML, so renaming an enum type leaves
 * serialized data unchanged, while renaming a member would change it.
 */
using System.Data.OleDb;
using System.Data.Common;
using System.Resources;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Serialization;


namespace Fendevan.Common
{
	[XmlType("DynamicFieldType")]
	public enum DynamicFieldType
	{
		PROPHIERARCHYFIELD,
		REGKEYFIELD,
		UNBOUNDFIELD,
		DICTPROPHIERARCHYFIELD,
		TEMPORARYFIELD
	}

	/// <summary>
	/// Has no XmlType attribute, so it serializes under its own type name.
	/// </summary>
	public enum ERRORLEVELS
	{
		LEVELNONE,  //NO ERROR
		LEVEL0,	// impossible
		LEVEL1,	// error message with source
		LEVEL2,	// error message with source, exception message, and trace
		LEVEL3	// Fendevan Log Error Handler
	}

	[XmlType("OmronCardType")]
	public enum OmronCardType
	{
		/// <summary>
		/// Being the first member, ctNone is the zero value, so an unset field means no card type.
		/// </summary>
		ctNone,
		ctCardIso1,
		ctCardIso2,
		ctCardIso3,
		ctBadgeVingCard,
		ctBadgeTesa,
		ctBadgeUnican,
		ctLoyaltyCardSolvator,
		ctBadgeInhova,
		ctBadgeOnity,
		ctBadgeSaflok,
		ctBadgeAtlas,
		ctDenyFontaine,
		ctRFID
	}

    [XmlType("ServerCardType")]
	public enum ServerCardType
	{
		svrIso,
		svrVingCard,
		svrTesa,
		svrUnican,
		svrLoyaltyAClub,
		svrLoyaltySolvator,
		svrInhova,
		svrOnity,
		svrSaflok,
		svrAtlas,
		svrLoyaltyVelveno,
		svrLoyaltyBritishAirwaysEc,
		svrDenyFontaine,
		svrLoyaltyAlnonor,
		svrMesserschmittRfid,
		svrLoyaltyPullman,
		svrOmnitec,
		svrInhovaRfid,
		svrSalto,
		svrVingCardRFID
	};

	[XmlType("CCLogType")]
	public enum eCCLogType
	{
		/// <summary>
		/// Zero value, so an unset field means no credit-card logging.
		/// </summary>
		None,
		Crypted,
		Partial
	};

	[XmlType("TimeOutEjectModeType")]
	public enum TimeOutEjectModeType
	{
		ForwardEject,
		BackwardEject
	}

	[XmlType("FillMode")]
	public enum FillMode
	{
		Simple, 
		Custom,
		Recursive
	}
	
	[XmlType("PaymentType")]
	public enum PaymentType
	{
		NO_PREAUTHORIZATION,
		PREAUTHORIZATION, 
		DEBIT,
        USE_PMS
	}
}
