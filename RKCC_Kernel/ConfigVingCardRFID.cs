/*
 * XML-serializable server configuration holding an external name, a vision interface choice with
 * its parameter object, and room prefix and length settings. The VisionInterface setter keeps the
 * parameter object's type in step with the chosen interface. It creates VisionDllParameters for
 * DllInterface and VisionTcpParameters otherwise, so the parameters always match the last
 * interface change.
 */
#region using
using System.Xml.Serialization;
using System.Drawing.Design;
using System.ComponentModel;
#endregion
namespace Fendevan.RKCC.Kernel
{
    /// <summary>
    /// Configuration for adding new server.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlType("ConfigVingCardRFID")]
    [XmlInclude(typeof(ConfigBaseServer))]
    public class ConfigVingCardRFID : ConfigBaseServer
    {
        #region variables
        private VisionInterface m_VisionInterface;
        /// <summary>
        /// Typed as object so that it can hold either parameter class. The two XmlElement
        /// attributes on VisionParameters let the serializer write and read the concrete type by
        /// element name.
        /// </summary>
        private object m_VisionParameters;
        private string m_ExternalName;
        /// <summary>
        /// Defaults of '0' and 4 apply unless set or deserialized.
        /// </summary>
        private char m_RoomPrefixSymbol = '0';
        private int m_RoomNumberLength = 4;
        #endregion

        #region constructor

        /// <summary>
        /// Constructor of ConfigVingCardRFID.
        /// </summary>
        public ConfigVingCardRFID()
        {
            // With VisionInterface left at None the setter never runs, so VisionParameters stays
            // null until the interface is changed.
            m_ExternalName = "";
            m_VisionInterface = VisionInterface.None;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the external name, which is empty after construction.
        /// </summary>
        public override string ToString()
        {
            return this.m_ExternalName;
        }

        /// <summary>
        /// Gets or sets vision parameters.
        /// </summary>
        [Description("Gets or sets vision parameters.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [XmlElement("VisionDllParameters", typeof(VisionDllParameters))]
        [XmlElement("VisionTcpParameters", typeof(VisionTcpParameters))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public object VisionParameters
        {
            get { return this.m_VisionParameters; }
            set { m_VisionParameters = value; }
        }
        /// <summary>
        /// Gets or sets interface type for vision.
        /// </summary>
        [Description("Choose interface type for vision")]
        [RefreshProperties(RefreshProperties.All)]
        [XmlAttribute("VisionInterface")]
        public VisionInterface VisionInterface
        {
            get { return m_VisionInterface; }
            set
            {
                // Assigning the current value does nothing, so an existing parameter object is not
                // replaced.
                if (m_VisionInterface != value)
                {
                    // The assignment stores the new interface and the switch then branches on that
                    // stored value.
                    switch (m_VisionInterface = value)
                    {
                        case VisionInterface.DllInterface:
                            // An object that already has the right type is kept, so its settings
                            // survive the change.
                            if (!(m_VisionParameters is VisionDllParameters))
                                m_VisionParameters = new VisionDllParameters();
                            break;
                        case VisionInterface.TCPInterface:
                            if (!(m_VisionParameters is VisionTcpParameters))
                                m_VisionParameters = new VisionTcpParameters();
                            break;
                        // None also lands here. Going from DllInterface to None replaces the
                        // VisionDllParameters with a new VisionTcpParameters.
                        default:
                            if (!(m_VisionParameters is VisionTcpParameters))
                                m_VisionParameters = new VisionTcpParameters();
                            break;
                    }
                }
            }
        }
        [XmlAttribute("RoomPrefixSymbol")]
        public char RoomPrefixSymbol
        {
            get { return m_RoomPrefixSymbol; }
            set { m_RoomPrefixSymbol = value; }
        }
        [XmlAttribute("RoomNumberLength")]
        public int RoomNumberLength
        {
            get { return m_RoomNumberLength; }
            set { m_RoomNumberLength = value; }
        }
        #endregion
    }
}
