using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
using Fendevan.Common;
using Fendevan.Common.Editors;

namespace Fendevan.RKCC.Kernel
{
    #region RKCNET protocol Form

    #region RKCNET protocol utility class

    /// <summary>
    /// Params for RKCNET asynchronous server connection. By RKCA.
    ///  Always in the parameters externals to the application.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlType("VisionTcpParameters")]
    [XmlInclude(typeof(ConfigVingCardServer))]
    public class VisionTcpParameters
    {
        private string m_ServerIP;
        private int m_ServerPort;
        private string m_License;
        private string m_ApplName;
        private bool m_IsDebug;
        private string m_OpID;
        private string m_OpFirst;
        private string m_OpLast;
        private int m_TimeOutCall;
        private string m_UserType;
        private string m_UserGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisionTcpParameters"/> class.
        /// </summary>
        public VisionTcpParameters()
        {
            // Defaults for attributes missing from the XML. The serializer runs this constructor
            // before it applies the attributes it finds.
            m_UserType  = "Single Room";
            m_UserGroup = "Regular Guest";
            // Chained assignment sets all six strings to "", so none of them is null before
            // loading.
            m_ServerIP  = m_License  = m_ApplName  = m_OpID  = m_OpFirst  = m_OpLast  = "";
            m_ServerPort = 3015;
            m_IsDebug = false;
            // Same 30000 default as VisionDllParameters and most server configs below; each class
            // keeps its own copy.
            m_TimeOutCall = 30000;

        }


        #region Properties
        /// <summary>
        /// Gets or sets the server IP.
        /// </summary>
        /// <value>The server IP.</value>
        [XmlAttribute("ServerIP")]
        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }
        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        /// <value>The server port.</value>
        [XmlAttribute("ServerPort")]
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }
        /// <summary>
        /// Gets or sets the license.
        /// </summary>
        /// <value>The license.</value>
        [XmlAttribute("License")]
        public string License
        {
            get
            {
                return m_License;
            }
            set
            {
                m_License = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the appl.
        /// </summary>
        /// <value>The name of the appl.</value>
        [XmlAttribute("ApplName")]
        public string ApplName
        {
            get
            {
                return m_ApplName;
            }
            set
            {
                m_ApplName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="VisionTcpParameters"/> is debug.
        /// </summary>
        /// <value><c>true</c> if debug; otherwise, <c>false</c>.</value>
        [XmlAttribute("IsDebug")]
        public bool IsDebug
        {
            // The only debug flag saved to XML; Debug below is a view of it.
            get
            {
                return m_IsDebug;
            }
            set
            {
                m_IsDebug = value;
            }
        }
        /// <summary>
        /// Debug : InInit
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public uint Debug
        {
            // Exposes IsDebug as 0 or 1. It is excluded from XML and hidden from the grid, so it
            // adds nothing to the file.
            get
            {
                return (uint)(IsDebug ?  1 : 0);
            }
            // Any non-zero value means true, so the round trip is lossy: setting 5 reads back as
            // 1.
            set
            {
                // base 32bits        
                this.IsDebug = (value != 0);
            }
        }
        /// <summary>
        /// Gets or sets the op ID.
        /// </summary>
        /// <value>The op ID.</value>
        [XmlAttribute("OpID")]
        public string OpID
        {
            get
            {
                return m_OpID;
            }
            set
            {
                m_OpID = value;
            }
        }
        /// <summary>
        /// Gets or sets the op first.
        /// </summary>
        /// <value>The op first.</value>
        [XmlAttribute("OpFirstName")]
        public string OpFirst
        {
            get
            {
                return m_OpFirst;
            }
            set
            {
                m_OpFirst = value;
            }
        }
        /// <summary>
        /// Gets or sets the op last.
        /// </summary>
        /// <value>The op last.</value>
        [XmlAttribute("OpLastName")]
        public string OpLast
        {
            get
            {
                return m_OpLast;
            }
            set
            {
                m_OpLast = value;
            }
        }
        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }
        /// <summary>
        /// Gets or sets the user group.
        /// </summary>
        /// <value>The user group.</value>
        [XmlAttribute("UserGroup")]
        public string UserGroup
        {
            get
            {
                return m_UserGroup;
            }
            set
            {
                m_UserGroup = value;
            }
        }
        /// <summary>
        /// Gets or sets the type of the user.
        /// </summary>
        /// <value>The type of the user.</value>
        [XmlAttribute("UserType")]
        public string UserType
        {
            get
            {
                return m_UserType;
            }
            set
            {
                m_UserType = value;
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            // ExpandableObjectConverter shows this text as the collapsed value in the property
            // grid, in place of the type name.
            return "{Tcp interface parameters}";
        }
        #endregion

    }
    /// <summary>
    /// Params for RKCNET synchrone server connection. By RKCA.
    ///  Always in the parameters externals to the application.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlType("VisionDllParameters")]
    [XmlInclude(typeof(ConfigVingCardServer))]
    public class VisionDllParameters
    {
        /// <summary>
        /// Same fields as VisionTcpParameters except the server address and port.
        /// </summary>
        private string m_License;
        private string m_ApplName;
        private bool m_IsDebug;
        private string m_OpID;
        private string m_OpFirst;
        private string m_OpLast;
        private int m_TimeOutCall;
        private string m_UserType;
        private string m_UserGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisionDllParameters"/> class.
        /// </summary>
        public VisionDllParameters()
        {
            // Same defaults as VisionTcpParameters; each class keeps its own copy.
            m_UserType = "Single Room";
            m_UserGroup = "Regular Guest";
            m_License  = m_ApplName  = m_OpID  = m_OpFirst  = m_OpLast  = "";
            m_IsDebug = false;
            m_TimeOutCall = 30000;

        }
        #region Properties

        /// <summary>
        /// Gets or sets the license.
        /// </summary>
        /// <value>The license.</value>
        [XmlAttribute("License")]
        public string License
        {
            get
            {
                return m_License;
            }
            set
            {
                m_License = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the appl.
        /// </summary>
        /// <value>The name of the appl.</value>
        [XmlAttribute("ApplName")]
        public string ApplName
        {
            get
            {
                return m_ApplName;
            }
            set
            {
                m_ApplName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="VisionDllParameters"/> is debug.
        /// </summary>
        /// <value><c>true</c> if debug; otherwise, <c>false</c>.</value>
        [XmlAttribute("IsDebug")]
        public bool IsDebug
        {
            get
            {
                return m_IsDebug;
            }
            set
            {
                m_IsDebug = value;
            }
        }
        /// <summary>
        /// Debug : InInit
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public uint Debug
        {
            get { return (uint)(IsDebug ? 1 : 0); }
            set
            {
                // Any non-zero value means true; setting 5 reads back as 1.
                this.IsDebug = (value != 0);
            }
        }
        /// <summary>
        /// Gets or sets the op ID.
        /// </summary>
        /// <value>The op ID.</value>
        [XmlAttribute("OpID")]
        public string OpID
        {
            get
            {
                return m_OpID;
            }
            set
            {
                m_OpID = value;
            }
        }
        /// <summary>
        /// Gets or sets the op first.
        /// </summary>
        /// <value>The op first.</value>
        [XmlAttribute("OpFirstName")]
        public string OpFirst
        {
            get
            {
                return m_OpFirst;
            }
            set
            {
                m_OpFirst = value;
            }
        }
        /// <summary>
        /// Gets or sets the op last.
        /// </summary>
        /// <value>The op last.</value>
        [XmlAttribute("OpLastName")]
        public string OpLast
        {
            get
            {
                return m_OpLast;
            }
            set
            {
                m_OpLast = value;
            }
        }
        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }

        /// <summary>
        /// Gets or sets the user group.
        /// </summary>
        /// <value>The user group.</value>
        [XmlAttribute("UserGroup")]
        public string UserGroup
        {
            get
            {
                return m_UserGroup;
            }
            set
            {
                m_UserGroup = value;
            }
        }
        /// <summary>
        /// Gets or sets the type of the user.
        /// </summary>
        /// <value>The type of the user.</value>
        [XmlAttribute("UserType")]
        public string UserType
        {
            get
            {
                return m_UserType;
            }
            set
            {
                m_UserType = value;
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            // Caption shown for the collapsed object in the property grid.
            return "{ Dll interface parameters }";
        }
        #endregion
    }

    #endregion
    #endregion

    #region CARD SERVER CLASS ==>> ConfigISOServer

    /// <summary>
    /// ISO server configuration.
    /// </summary>
    [XmlType("ConfigISOServer")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigISOServer : ConfigBaseServer
    {
        private string m_DecodeString;
        private string m_EncodeString;
        private string m_ClassInfo;
        private string m_AssemblyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigISOServer"/> class.
        /// </summary>
        public ConfigISOServer()
        {
            // Every string starts as "", so none is null before loading.
            m_AssemblyName = "";
            m_ClassInfo = "";
            m_DecodeString = m_EncodeString = "";
        }

        #region ToString
        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{ISO Settings}";
        }
        #endregion

        #region Import / export XmlSerialization

        /// <summary>
        /// Gets or sets the decode string.
        /// </summary>
        /// <value>The decode string.</value>
        [XmlAttribute("DecodeString")]
        [Description("Value used only on simulation")]
        public string DecodeString
        {
            // Several subclasses below preset this in their constructors. A DecodeString attribute
            // in the XML replaces that preset.
            get
            {
                return m_DecodeString;
            }
            set
            {
                m_DecodeString = value;
            }
        }
        /// <summary>
        /// Gets or sets the encode string.
        /// </summary>
        /// <value>The encode string.</value>
        [XmlAttribute("EncodeString")]
        [Description("Value used only on simulation")]
        public string EncodeString
        {
            get
            {
                return m_EncodeString;
            }
            set
            {
                m_EncodeString = value;
            }
        }
        /// <summary>
        /// Liste des chambres simulées.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override SimulationRoom[] SimulationRooms
        {
            // Returns null rather than the base's empty array. XmlIgnore and Browsable(false) keep
            // the rooms out of the file and the grid for every ISO-derived server.
            get
            {
                return null;
            }
            // Assignments are discarded, so the inherited room table stays empty and the base
            // lookups always return "".
            set
            {
                // Not used.
            }
        }
        /// <summary>
        /// Gets or sets Assembly used to instantiate the compartment object.
        /// </summary>
        [XmlAttribute("AssemblyName")]
        [Editor(typeof(FileNameEditorEx), typeof(System.Drawing.Design.UITypeEditor))]
        [OpenFilter("Library Files(*.DLL)|*.DLL|All files (*.*)|*.*", "RKCC_LC_*.dll")]
        [Description("Gets or sets Assembly used to instantiate the compartment object.")]
        public string AssemblyName
        {
            get
            {
                return m_AssemblyName;
            }
            set
            {
                string val = value;
                // Kept so that a path which cannot be parsed leaves the previous name in place.
                string saveName = m_AssemblyName;
                // Path.GetFileName may throw on a malformed path; the catch falls back to the old
                // name instead of failing the assignment or the load.
                try
                {
                    // Clean path if file with path.
                    val = Path.GetFileName(val);
                }
                catch
                {
                    // Restore.
                    val = saveName;
                }
                // Only the file name is kept, and ".dll" is appended when missing, compared
                // case-insensitively. "C:\Libs\RKCC_LC_Foo" becomes "RKCC_LC_Foo.dll", "x.DLL"
                // stays as is, and "" stays "".
                if (val.Length != 0 && !val.ToLower().EndsWith(".dll"))
                {
                    // bad format.
                    m_AssemblyName = val + ".dll";
                }
                else
                {
                    // OK
                    m_AssemblyName = val;
                }
            }
        }
        /// <summary>
        /// Gets or sets Namespace.ClassName which must be instantiated.
        /// </summary>
        [XmlAttribute("ClassInfo")]
        [Description("Gets or sets Namespace.ClassName which must be instantiated.")]
        [BackScanTarget("", "AssemblyName")]
        [BaseName("Fendevan.RKCC.Kernel.BaseServerCard")]
        [TypeConverter(typeof(ClassOnModuleBaseConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public string ClassInfo
        {
            // RefreshProperties.All makes the property grid reread every property after this one
            // changes.
            get
            {
                return m_ClassInfo;
            }
            // Stored as given; nothing here checks that the class exists in AssemblyName.
            set
            {
                m_ClassInfo = value;
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Velveno server parameters
    /// </summary>
    [XmlType("ConfigLoyaltyVelvenoServer")]
    [XmlInclude(typeof(ConfigISOServer))]
    public class ConfigLoyaltyVelvenoServer : ConfigISOServer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLoyaltyVelvenoServer"/> class.
        /// </summary>
        public ConfigLoyaltyVelvenoServer()
        {
            // Preset simulation value. The serializer sets properties after the constructor, so a
            // DecodeString attribute in the file overrides it.
            DecodeString = "3015993305350203";
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Velveno Settings}";
        }

    }

    /// <summary>
    /// Alnonor server parameters.
    /// </summary>
    [XmlType("ConfigLoyaltyAlnonorServer")]
    [XmlInclude(typeof(ConfigISOServer))]
    public class ConfigLoyaltyAlnonorServer : ConfigISOServer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLoyaltyAlnonorServer"/> class.
        /// </summary>
        public ConfigLoyaltyAlnonorServer()
        {
            // Same preset as the Velveno config, kept separately in each class.
            DecodeString = "3015993305350203";
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Alnonor Settings}";
        }

    }


    /// <summary>
    /// BritishAirwaysEc server parameters.
    /// </summary>
    [XmlType("ConfigLoyaltyBritishAirwaysEcServer")]
    [XmlInclude(typeof(ConfigISOServer))]
    public class ConfigLoyaltyBritishAirwaysEcServer : ConfigISOServer
    {
        /// <summary>
        /// Not saved to XML and not shown in the grid, so after loading it always holds the
        /// constructor value unless code sets it.
        /// </summary>
        private OmronCardType m_CardType;
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLoyaltyBritishAirwaysEcServer"/> class.
        /// </summary>
        public ConfigLoyaltyBritishAirwaysEcServer()
        {
            m_CardType = OmronCardType.ctLoyaltyCardSolvator;
            // Preset simulation value; an attribute in the file overrides it.
            DecodeString = "3015993305350203";

        }

        /// <summary>
        /// Card type for omron
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public OmronCardType CardType
        {
            get { return m_CardType; }
            set { m_CardType = value; }
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{BritishAirwaysEc Settings}";
        }

    }

    /// <summary>
    /// Solvator server parameters.
    /// </summary>
    [XmlType("ConfigLoyaltySolvatorServer")]
    [XmlInclude(typeof(ConfigISOServer))]
    public class ConfigLoyaltySolvatorServer : ConfigISOServer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLoyaltySolvatorServer"/> class.
        /// </summary>
        public ConfigLoyaltySolvatorServer()
        {
            // Preset simulation value; an attribute in the file overrides it.
            DecodeString = "3081030090999924=06070000000000000000";
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Solvator Settings}";
        }

    }

    /// <summary>
    /// AClub server parameters.
    /// </summary>
    [XmlType("ConfigLoyaltyAClubServer")]
    [XmlInclude(typeof(ConfigISOServer))]
    public class ConfigLoyaltyAClubServer : ConfigISOServer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLoyaltyAClubServer"/> class.
        /// </summary>
        public ConfigLoyaltyAClubServer()
        {
            // Preset simulation value; an attribute in the file overrides it.
            DecodeString = "3081034000001254785=09110000000000000000";
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{AClub Settings}";
        }

    }

    /// <summary>
    /// Pullman server parameters.
    /// </summary>
    [XmlType("ConfigLoyaltyPullmanServer")]
    [XmlInclude(typeof(ConfigISOServer))]
    public class ConfigLoyaltyPullmanServer : ConfigISOServer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLoyaltyPullmanServer"/> class.
        /// </summary>
        public ConfigLoyaltyPullmanServer()
        {
            // Preset simulation value; an attribute in the file overrides it.
            DecodeString = "3081691461234561";
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Pullman Settings}";
        }

    }


    /// <summary>
    /// Saflok server parameters.
    /// </summary>
    [XmlType("ConfigSaflokServer")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigSaflokServer : ConfigBaseServer
    {
        private string m_ServerIP;
        private int m_ServerPort;
        private string m_SaflokPFCTransaction;
        private string m_SaflokToStation;
        private string m_SaflokFromStation;
        private string m_SaflokPmsTerminalNumber;        
        private string m_SaflokTransactionCode;
        private string m_saflokPassword;
        private string m_SaflokKeylevel;
        private string m_SaflokKeyNumber;
        private string m_SaflokStationNumber;
        private string m_SaflokEncoderLedControl;
        private string m_SaflokPassNumberOption;
        private string m_SaflokPassNumber;
        private int m_TimeOutCall;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigSaflokServer"/> class.
        /// </summary>
        public ConfigSaflokServer()
        {
            // Only the address, port and timeout get defaults. The other strings stay null, and
            // the serializer leaves null attributes out, so they are absent from a saved file
            // until set.
            m_ServerIP = "";
            m_ServerPort = 8264;            
            m_TimeOutCall = 30000;


        }
   

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Saflok Settings}";
        }

        #region Import / export XmlSerialization

        /// <summary>
        /// Gets or sets the server_ ip.
        /// </summary>
        /// <value>The server_ ip.</value>
        [XmlAttribute("Server_IP")]
        public string Server_IP
        {
            // Attribute name is "Server_IP", not the "ServerIP" used by the other server configs;
            // the file must use this exact spelling.
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the server_ port.
        /// </summary>
        /// <value>The server_ port.</value>
        [XmlAttribute("Server_Port")]
        public int Server_Port
        {
            // Attribute name is "Server_Port", not "ServerPort" as elsewhere.
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }

        /// <summary>
        /// Gets or sets the PFC transaction.
        /// </summary>
        /// <value>The PFC transaction.</value>
        [XmlAttribute("PFCTransaction")]
        public string PFCTransaction
        {
            get
            {
                return m_SaflokPFCTransaction;
            }
            set
            {
                m_SaflokPFCTransaction = value;
            }
        }

        /// <summary>
        /// Gets or sets to station.
        /// </summary>
        /// <value>To station.</value>
        [XmlAttribute("ToStation")]
        public string ToStation
        {
            get
            {
                return m_SaflokToStation;
            }
            set
            {
                m_SaflokToStation = value;
            }
        }

        /// <summary>
        /// Gets or sets from station.
        /// </summary>
        /// <value>From station.</value>
        [XmlAttribute("FromStation")]
        public string FromStation
        {
            get
            {
                return m_SaflokFromStation;
            }
            set
            {
                m_SaflokFromStation = value;
            }
        }

        /// <summary>
        /// Gets or sets the pms terminal number.
        /// </summary>
        /// <value>The pms terminal number.</value>
        [XmlAttribute("PmsTerminalNumber")]
        public string PmsTerminalNumber
        {
            get
            {
                return m_SaflokPmsTerminalNumber;
            }
            set
            {
                m_SaflokPmsTerminalNumber = value;
            }
        }
        /// <summary>
        /// Gets or sets the transaction code.
        /// </summary>
        /// <value>The transaction code.</value>
        [XmlAttribute("TransactionCode")]
        public string TransactionCode
        {
            get
            {
                return m_SaflokTransactionCode;
            }
            set
            {
                m_SaflokTransactionCode = value;
            }
        }
        /// <summary>
        /// Gets or sets the saflok password.
        /// </summary>
        /// <value>The saflok password.</value>
        [XmlAttribute("Password")]
        public string Password
        {
            get
            {
                return m_saflokPassword;
            }
            // Written to the XML attribute exactly as given; nothing here transforms it.
            set
            {
                m_saflokPassword = value;
            }
        }
        /// <summary>
        /// Gets or sets the key number.
        /// </summary>
        /// <value>The key number.</value>
        [XmlAttribute("KeyNumber")]
        public string KeyNumber
        {
            get
            {
                return m_SaflokKeyNumber;
            }
            set
            {
                m_SaflokKeyNumber = value;
            }
        }
        /// <summary>
        /// Gets or sets the keylevel.
        /// </summary>
        /// <value>The keylevel.</value>
        [XmlAttribute("Keylevel")]
        public string Keylevel
        {
            get
            {
                return m_SaflokKeylevel;
            }
            set
            {
                m_SaflokKeylevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the station number.
        /// </summary>
        /// <value>The station number.</value>
        [XmlAttribute("StationNumber")]
        public string StationNumber
        {
            get
            {
                return m_SaflokStationNumber;
            }
            set
            {
                m_SaflokStationNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the encoder LED control.
        /// </summary>
        /// <value>The encoder LED control.</value>
        [XmlAttribute("EncoderLedControl")]
        public string EncoderLedControl
        {
            get
            {
                return m_SaflokEncoderLedControl;
            }
            set
            {
                m_SaflokEncoderLedControl = value;
            }
        }

        /// <summary>
        /// Gets or sets the pass number option.
        /// </summary>
        /// <value>The pass number option.</value>
        [XmlAttribute("PassNumberOption")]
        public string PassNumberOption
        {
            get
            {
                return m_SaflokPassNumberOption;
            }
            set
            {
                m_SaflokPassNumberOption = value;
            }
        }

        /// <summary>
        /// Gets or sets the pass number.
        /// </summary>
        /// <value>The pass number.</value>
        [XmlAttribute("PassNumber")]
        public string PassNumber
        {
            get
            {
                return m_SaflokPassNumber;
            }
            set
            {
                m_SaflokPassNumber = value;
            }
        }
        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }
        #endregion
    }


    /// <summary>
    /// Inhova server parameters.
    /// </summary>
    [XmlType("ConfigInhovaServer")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigInhovaServer : ConfigBaseServer
    {
        private string m_ServerIP;
        private int m_ServerPort;
        private int m_TimeOutCall;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigInhovaServer"/> class.
        /// </summary>
        public ConfigInhovaServer()
        {
            // Defaults kept when the matching attributes are missing from the XML.
            m_ServerIP = "";
            m_ServerPort = 6667;
            m_TimeOutCall = 30000;
        }


        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Inhova Settings}";
        }

        #region Import / export XmlSerialization
        /// <summary>
        /// Gets or sets the server IP.
        /// </summary>
        /// <value>The server IP.</value>
        [XmlAttribute("ServerIP")]
        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        /// <value>The server port.</value>
        [XmlAttribute("ServerPort")]
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }
        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }
        #endregion

    }


    /// <summary>
    /// Onity server parameters.
    /// </summary>
    [XmlType("ConfigOnityServer")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigOnityServer : ConfigBaseServer
    {
        private string m_ServerIP;
        private int m_ServerPort;
        private int m_TimeOutCall;
        private char m_RoomPrefixSymbol;
        private int m_RoomNumberLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigOnityServer"/> class.
        /// </summary>
        public ConfigOnityServer()
        {
            m_ServerIP = "";
            // Same default port as ConfigNewKeyServer; each class keeps its own copy.
            m_ServerPort = 6669;
            m_TimeOutCall = 30000;
            // XmlSerializer writes a char attribute as its numeric code, so '0' is saved as 48
            // rather than as the character.
            m_RoomPrefixSymbol = '0';
            // Starts at 4; nothing here limits the range.
            m_RoomNumberLength = 4;
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Onity Settings}";
        }

        #region Import / export XmlSerialization
        /// <summary>
        /// Gets or sets the server IP.
        /// </summary>
        /// <value>The server IP.</value>
        [XmlAttribute("ServerIP")]
        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        /// <value>The server port.</value>
        [XmlAttribute("ServerPort")]
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }
        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }

        /// <summary>
        /// Gets or sets the room prefix symbol.
        /// </summary>
        /// <value>The room prefix symbol.</value>
        [XmlAttribute("RoomPrefixSymbol")]
        public char RoomPrefixSymbol
        {
            get
            {
                return m_RoomPrefixSymbol;
            }
            // Any char is accepted. In the file it appears as a number, e.g. 48 for '0'.
            set
            {
                m_RoomPrefixSymbol = value;
            }
        }
        /// <summary>
        /// Gets or sets the length of the room number.
        /// </summary>
        /// <value>The length of the room number.</value>
        [XmlAttribute("RoomNumberLength")]
        public int RoomNumberLength
        {
            get
            {
                return m_RoomNumberLength;
            }
            set
            {
                m_RoomNumberLength = value;
            }
        }

        #endregion

    }

    /// <summary>
    /// Atlas Vignette server parameters.
    /// </summary>
    [XmlType("ConfigAtlasServer")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigAtlasServer : ConfigBaseServer
    {
        private string m_CommonAreas;
        private string m_FolioNumber;
        private string m_PosNumber;
        private string m_GuestName;
        private int m_IsPrivacy;
        private int m_IsDisability;
        private int m_IsNewCard;
        private int m_iKeycardType;
        private int m_iTrackNumber;
        private int m_iEncoderPmsAdress;
        private int m_EncodingType;
        private int m_NumberOfCards;
        private string m_UserName;
        private string m_Password;
        private string m_ComputerName;
        private string m_langageCode;
        private string m_UrlServer;
        private string m_ServiceName;
        private string m_Wsdl;
        private int m_TimeOutCall;
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigAtlasServer"/> class.
        /// </summary>
        public ConfigAtlasServer()
        {
            // Only the timeout has a default. The strings stay null and the ints 0 until loaded or
            // set, and null strings are left out when saving.
            m_TimeOutCall = 30000;
        }

        #region ToString
        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Atlas Settings}";
        }
        #endregion

        #region Propriétés Persistantes XmlSerialization


        /// <summary>
        /// Gets or sets the urlserver.
        /// </summary>
        /// <value>The urlserver.</value>
        [XmlAttribute("Urlserver")]
        public string UrlServer
        {
            get
            {
                // Attribute is spelled "Urlserver". XML names are case-sensitive, so a "UrlServer"
                // attribute in a file would not be read.
                return m_UrlServer;
            }
            set
            {
                m_UrlServer = value;
            }

        }
        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        [XmlAttribute("ServiceName")]
        public string ServiceName
        {
            get
            {
                return m_ServiceName;
            }
            set
            {
                m_ServiceName = value;
            }

        }
        /// <summary>
        /// Gets or sets the wsdl.
        /// </summary>
        /// <value>The wsdl.</value>
        [XmlAttribute("Wsdl")]
        public string Wsdl
        {
            get
            {
                return m_Wsdl;
            }
            set
            {
                m_Wsdl = value;
            }

        }
        /// <summary>
        /// Gets or sets the common areas.
        /// </summary>
        /// <value>The common areas.</value>
        [XmlAttribute("CommonAreas")]
        public string Common_Areas
        {
            get
            {
                // Property Common_Areas maps to attribute "CommonAreas". Renaming the property
                // keeps the file format; renaming the attribute does not.
                return m_CommonAreas;
            }
            set
            {
                m_CommonAreas = value;
            }

        }
        /// <summary>
        /// Gets or sets the folio number.
        /// </summary>
        /// <value>The folio number.</value>
        [XmlAttribute("FolioNumber")]
        public string FolioNumber
        {
            get
            {
                return m_FolioNumber;
            }
            set
            {
                m_FolioNumber = value;
            }
        }
        /// <summary>
        /// Gets or sets the pos number.
        /// </summary>
        /// <value>The pos number.</value>
        [XmlAttribute("PosNumber")]
        public string PosNumber
        {
            get
            {
                return m_PosNumber;
            }
            set
            {
                m_PosNumber = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the guest.
        /// </summary>
        /// <value>The name of the guest.</value>
        [XmlAttribute("GuestName")]
        public string GuestName
        {
            get
            {
                return m_GuestName;
            }
            set
            {
                m_GuestName = value;
            }
        }
        /// <summary>
        /// Gets or sets the is privacy.
        /// </summary>
        /// <value>The is privacy.</value>
        [XmlAttribute("IsPrivacy")]
        public int IsPrivacy
        {
            get
            {
                return m_IsPrivacy;
            }
            // Stored as an int rather than a bool; any value is accepted. The same holds for
            // IsDisability and IsNewCard.
            set
            {
                m_IsPrivacy = value;
            }
        }
        /// <summary>
        /// Gets or sets the is disability.
        /// </summary>
        /// <value>The is disability.</value>
        [XmlAttribute("IsDisability")]
        public int IsDisability
        {
            get
            {
                return m_IsDisability;
            }
            set
            {
                m_IsDisability = value;
            }
        }
        /// <summary>
        /// Gets or sets the is new card.
        /// </summary>
        /// <value>The is new card.</value>
        [XmlAttribute("IsNewCard")]
        public int IsNewCard
        {
            get
            {
                return m_IsNewCard;
            }
            set
            {
                m_IsNewCard = value;
            }
        }
        /// <summary>
        /// Gets or sets the iKeycard type.
        /// </summary>
        /// <value>The iKeycard type.</value>
        [XmlAttribute("iKeycardType")]
        public int iKeycardType
        {
            get
            {
                return m_iKeycardType;
            }
            set
            {
                m_iKeycardType = value;
            }
        }
        /// <summary>
        /// Gets or sets the type of the encoding.
        /// </summary>
        /// <value>The type of the encoding.</value>
        [XmlAttribute("EncodingType")]
        public int EncodingType
        {
            get
            {
                return m_EncodingType;
            }
            set
            {
                m_EncodingType = value;
            }
        }
        /// <summary>
        /// Gets or sets the number of cards.
        /// </summary>
        /// <value>The number of cards.</value>
        [XmlAttribute("NumberOfCards")]
        public int NumberOfCards
        {
            get
            {
                return m_NumberOfCards;
            }
            set
            {
                m_NumberOfCards = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [XmlAttribute("UserName")]
        public string UserName
        {
            get
            {
                return m_UserName;
            }
            set
            {
                m_UserName = value;
            }
        }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [XmlAttribute("Password")]
        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the computer.
        /// </summary>
        /// <value>The name of the computer.</value>
        [XmlAttribute("ComputerName")]
        public string ComputerName
        {
            get
            {
                return m_ComputerName;
            }
            set
            {
                m_ComputerName = value;
            }
        }
        /// <summary>
        /// Gets or sets the lang code.
        /// </summary>
        /// <value>The lang code.</value>
        [XmlAttribute("langageCode")]
        public string langageCode
        {
            get
            {
                // Attribute is spelled "langageCode"; files must use that spelling.
                return m_langageCode;
            }
            set
            {
                m_langageCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the i track number.
        /// </summary>
        /// <value>The i track number.</value>
        [XmlAttribute("TrackNumber")]
        public int TrackNumber
        {
            get
            {
                // Field m_iTrackNumber is saved under the attribute "TrackNumber".
                return m_iTrackNumber;
            }
            set
            {
                m_iTrackNumber = value;
            }
        }
        /// <summary>
        /// Gets or sets the i encoder PMS address.
        /// </summary>
        /// <value>The i encoder PMS address.</value>
        [XmlAttribute("EncoderPmsAdress")]
        public int EncoderPmsAdress
        {
            get
            {
                // Attribute is spelled "EncoderPmsAdress"; files must use that spelling.
                return m_iEncoderPmsAdress;
            }
            set
            {
                m_iEncoderPmsAdress = value;
            }
        }

        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }
        #endregion
    }


    /// <summary>
    /// DenyFontaine server parameters.
    /// </summary>
    [XmlType("ConfigDenyFontaineServer")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigDenyFontaineServer : ConfigBaseServer
    {
        private string m_ServerIP;
        private int m_ServerPort;
        private int m_TimeOutCall;
        private char m_RoomPrefixSymbol;
        private int m_RoomNumberLength;
        private string m_HotelId;
        private string m_TerminalId;
        private string m_DefaultOptionsValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigDenyFontaineServer"/> class.
        /// </summary>
        public ConfigDenyFontaineServer()
        {
            // Defaults kept when the matching attributes are missing from the XML. HotelId and
            // TerminalId stay null until set.
            m_ServerIP = "";
            m_ServerPort = 6667;
            m_TimeOutCall = 30000;
            // Saved as its numeric code, 48, because XmlSerializer writes char attributes as
            // numbers.
            m_RoomPrefixSymbol = '0';
            m_RoomNumberLength = 4;
            // Kept as a string, so the leading zeros survive; it is not parsed here.
            m_DefaultOptionsValue = "00000000";
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{DenyFontaine Settings}";
        }

        #region Import / export XmlSerialization
        /// <summary>
        /// Gets or sets the server IP.
        /// </summary>
        /// <value>The server IP.</value>
        [XmlAttribute("ServerIP")]
        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        /// <value>The server port.</value>
        [XmlAttribute("ServerPort")]
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }
        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }

        /// <summary>
        /// Gets or sets the room prefix symbol.
        /// </summary>
        /// <value>The room prefix symbol.</value>
        [XmlAttribute("RoomPrefixSymbol")]
        public char RoomPrefixSymbol
        {
            get
            {
                return m_RoomPrefixSymbol;
            }
            set
            {
                m_RoomPrefixSymbol = value;
            }
        }
        /// <summary>
        /// Gets or sets the length of the room number.
        /// </summary>
        /// <value>The length of the room number.</value>
        [XmlAttribute("RoomNumberLength")]
        public int RoomNumberLength
        {
            get
            {
                return m_RoomNumberLength;
            }
            set
            {
                m_RoomNumberLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the hotel id.
        /// </summary>
        /// <value>The hotel id.</value>
        [XmlAttribute("HotelId")]
        public string HotelId
        {
            get
            {
                return m_HotelId;
            }
            set
            {
                m_HotelId = value;
            }
        }

        /// <summary>
        /// Gets or sets the terminal id.
        /// </summary>
        /// <value>The terminal id.</value>
        [XmlAttribute("TerminalId")]
        public string TerminalId
        {
            get
            {
                return m_TerminalId;
            }
            set
            {
                m_TerminalId = value;
            }
        }

        /// <summary>
        /// Gets or sets the default options value.
        /// </summary>
        /// <value>The default options value.</value>
        [XmlAttribute("DefaultOptionsValue")]
        public string DefaultOptionsValue
        {
            get
            {
                return m_DefaultOptionsValue;
            }
            set
            {
                m_DefaultOptionsValue = value;
            }
        }
        #endregion

    }

    /// <summary>
    /// NewKey server parameters.
    /// </summary>
    [XmlType("ConfigNewKeyServer")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigNewKeyServer : ConfigBaseServer
    {
        private string m_ServerIP;
        private int m_ServerPort;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigNewKeyServer"/> class.
        /// </summary>
        public ConfigNewKeyServer()
        {
            // Only address and port here; unlike the other TCP server configs, this class has no
            // timeout.
            m_ServerIP = "";
            m_ServerPort = 6669;
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{NewKeyServer Settings}";
        }

        #region Import / export XmlSerialization
        /// <summary>
        /// Gets or sets the server IP.
        /// </summary>
        /// <value>The server IP.</value>
        [XmlAttribute("ServerIP")]
        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        /// <value>The server port.</value>
        [XmlAttribute("ServerPort")]
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }        
        #endregion

    }


    /// <summary>
    /// Messerschmitt server parameters.
    /// </summary>
    [XmlType("ConfigMesserschmitt")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigMesserschmitt : ConfigBaseServer
    {
        #region Constant class
        /// <summary>
        /// Both bounds are inclusive and are checked by the Station setter.
        /// </summary>
        public const int MinStation = 1;
        public const int MaxStation = 32;
        #endregion

        private string hostName;
        private int port;
        private int station;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigMesserschmitt"/> class.
        /// </summary>
        public ConfigMesserschmitt()
        {
            // Defaults kept when the matching attributes are missing from the XML.
            hostName = "localhost";
            port = 12345;
            station = 1;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the host name
        /// </summary>
        /// <value>The host name.</value>
        [XmlAttribute("HostName"),
        Description("The host name of the Messerschmitt server.")]
        public string HostName
        {
            get
            {
                return hostName;
            }
            set
            {
                hostName = value;
            }
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        [XmlAttribute("Port"),
        Description("The port of the Messerschmitt server (default 2048).")]
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                // Rejects values outside IPEndPoint.MinPort..MaxPort (0..65535). The serializer
                // also goes through this setter, so an out-of-range attribute makes loading the
                // file fail.
                if (value < IPEndPoint.MinPort || value > IPEndPoint.MaxPort)
                    throw new Exception(string.Format("Port must between {0} and {1}", IPEndPoint.MinPort, IPEndPoint.MaxPort));
                port = value;
            }
        }

        /// <summary>
        /// Gets or sets the station.
        /// </summary>
        /// <value>The station.</value>
        [XmlAttribute("Station"),
        Description("The id of the station (1 to 32).")]
        public int Station
        {
            get
            {
                return station;
            }
            set
            {
                // Accepts 1 to 32 inclusive. For example, 0 or 33 throws, both when set in code
                // and while deserializing.
                if (value < MinStation || value > MaxStation)
                    throw new Exception(string.Format("Station must between {0} and {1}", MinStation, MaxStation));
                station = value;
            }
        }
        #endregion

        #region ToString

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            // Returns the class name without braces, unlike the captions of the other configs.
            return "ConfigMesserschmitt";
        }
        #endregion
    }


    /// <summary>
    /// Omnitec server parameters.
    /// </summary>
    [XmlType("ConfigOmnitec")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigOmnitec : ConfigBaseServer
    {
        private string m_ServerIP;
        private int m_ServerPort;
        private int m_TimeOutCall;
        private string m_CommonAreas;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigOmnitec"/> class.
        /// </summary>
        public ConfigOmnitec()
        {
            // Preset with a fixed address and port; attributes in the file replace them when
            // present.
            m_ServerIP = "192.168.33.48";
            m_ServerPort = 1028;
            // 60000, twice the 30000 default used by the other server configs.
            m_TimeOutCall = 60000;
            // Nine characters, the longest value the CommonAreas setter accepts.
            m_CommonAreas = "111111111";
        }

        /// <summary>
        /// Retourne une chaîne contenant le nom de la classe.
        /// </summary>
        /// <returns>Chaîne de caractère.</returns>
        public override string ToString()
        {
            return "{Omnitec Settings}";
        }

        #region Import / export XmlSerialization
        /// <summary>
        /// Gets or sets the server IP.
        /// </summary>
        /// <value>The server IP.</value>
        [XmlAttribute("ServerIP")]
        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        /// <value>The server port.</value>
        [XmlAttribute("ServerPort")]
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }
        /// <summary>
        /// Gets or sets the time out call.
        /// </summary>
        /// <value>The time out call.</value>
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get
            {
                return m_TimeOutCall;
            }
            set
            {
                m_TimeOutCall = value;
            }
        }

        /// <summary>
        /// Gets or sets the common areas.
        /// </summary>
        /// <value>The common areas.</value>
        [XmlAttribute("CommonAreas")]
        public string CommonAreas
        {
            get
            {
                return m_CommonAreas;
            }
            set
            {
                // Values longer than 9 characters are ignored without error and the previous value
                // is kept. A 10-character attribute in the XML therefore leaves the default
                // "111111111".
                if (value.Length <= 9)
                {
                    m_CommonAreas = value;
                }
            }
        }
        #endregion
    }
}
