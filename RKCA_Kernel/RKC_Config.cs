/*
 * Holds antenna settings that XmlSerializer reads and writes as XML attributes and that a property
 * grid shows through the Description, Browsable and TypeConverter attributes. ConfigBaseAntenna
 * carries the serial port, timeouts and log directory shared by antennas, and
 * ConfigProActiveKernel adds baud rate, accepted card type and simulation settings. Each
 * constructor sets defaults, so any attribute missing from a loaded file keeps its default value.
 */
using System.Xml.Serialization;
using System.ComponentModel;

using Fendevan.Communication.Serial;

namespace Fendevan.RKCA.Kernel
{
 /// <summary>
    /// Configuration de base d'une antenne
    /// </summary>
    public class ConfigBaseAntenna
    {
        #region Mbrs

    
        private int m_Port;
        /// <summary>
        /// Indique le repertoire de LOG
        /// </summary>
        private string m_PathTrace;
        private int m_FunctionTimeOut;
        private int m_CallTimeOut;
        
        #endregion
        #region Ppts

        /// <summary>
        /// XmlIgnore keeps the log directory out of saved XML, so after deserialization it holds
        /// the constructor default; Browsable(false) hides it from the property grid.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string PathTrace
        {
            get { return m_PathTrace;}
            set { m_PathTrace = value;}
        }
        /// <summary>
        /// port utilisé
        /// </summary>
        [Description("Serial COM port used.")]
        [XmlAttribute("Port")]
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }
     
        /// <summary>
        /// Stored as plain integers here; BaseAntenna's properties of the same names store the
        /// given value times 1000, so a value of 5 passed to them becomes 5000 internally.
        /// </summary>
        [XmlAttribute("CallTimeOut")]
        [Description("TimeOut on call antenna.")]
        public int CallTimeOut
        {
            get { return m_CallTimeOut; }
            set { m_CallTimeOut = value; }
        }
        [XmlAttribute("FunctionTimeOut")]
        [Description("Global function TimeOut.")]
        public int FunctionTimeOut
        {
            get { return m_FunctionTimeOut; }
            set { m_FunctionTimeOut = value; }
        }
        #endregion Ppts

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; it runs before attributes are
        /// read, so these values remain for any attribute absent from the file.
        /// </summary>
        public ConfigBaseAntenna()
        {
            m_Port = 1;
            m_CallTimeOut = 5;
            m_FunctionTimeOut = 15;
            m_PathTrace = @"C:\Fendevan\logfiles\";
        }
    }

    /// <summary>
    /// Configuration de l'antenne du kernel ProActive
    /// </summary>
    [XmlType("ConfigProActiveKernel")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ConfigProActiveKernel : ConfigBaseAntenna
    {
       
        #region Mbrs
        private Fendevan.Communication.Serial.BaudRates m_BaudRates;
        private RFIDCardTypes m_CardType;

        private RFIDSimulation m_Simulation;
        private string m_SimulationDecodedString;
       
        #endregion

        public ConfigProActiveKernel()
        {
            m_BaudRates = BaudRates.br38400;
            m_CardType = RFIDCardTypes.MifareUltralight;
            m_Simulation = RFIDSimulation.SimulateNone;
            m_SimulationDecodedString = "04DE2B7999B20180AA480000AB06BE1A";
        }

        #region Ppts

        [Description("Speed of serial COM port.")]
        [XmlAttribute("BaudRate")]
        public BaudRates BaudRate
        {
            get { return m_BaudRates; }
            set { m_BaudRates = value; }
        }

        /// <summary>
        /// The attribute name CardsType differs from the property name; renaming the attribute
        /// makes existing files load with the default MifareUltralight.
        /// </summary>
        [Description("Accepted RFID card types.")]
        [XmlAttribute("CardsType")]
        public RFIDCardTypes AcceptedCardType
        {
            get { return m_CardType; }
            set { m_CardType = value; }
        }

        [Description("Defines the level of RFID antenna simulation.")]
        [XmlAttribute("SimulationType")]
        public RFIDSimulation SimulationType
        {
            get { return m_Simulation; }
            set { m_Simulation = value; }
        }

        [XmlAttribute("SimulationDecodedString")]
        [Description("Defines the string to return in case of simulated read.")]
        public string SimulationDecodedString
        {
            get { return m_SimulationDecodedString; }
            set { m_SimulationDecodedString = value; }
        }
        #endregion Ppts
    }
}
