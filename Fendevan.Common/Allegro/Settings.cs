using System.ComponentModel;
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace Fendevan.Allegro
{
    /// <summary>
    /// Capture settings (screens)
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CaptureMode
    {
        /// <summary>
        /// Defaults: the capture button is hidden, screens and texts are captured once capture is
        /// enabled, and storage mode is INDIVIDUAL_FILES. The field initializers below set the same
        /// values, but the constructor runs after them, so its values are the ones that hold.
        /// </summary>
        public CaptureMode()
        {
            m_bCaptureModeEnabled = false;
            m_bCaptureScreens = true;
            m_bCaptureTexts = true;
            m_esmStorageMode = enStorageMode.INDIVIDUAL_FILES;
        }

        /// <summary>
        /// Returns an empty string so the expandable node in a property grid shows no summary text
        /// beside its name.
        /// </summary>
        public override string ToString()
        {
            return "";
        }


        /// <summary>
        /// Existing settings files hold these XML attribute names. If one is renamed, older files
        /// lose that value on load and the property keeps its constructor default. Booleans are
        /// written as "true" or "false".
        /// </summary>
        private bool m_bCaptureModeEnabled;
        /// <summary>
        /// Sets wheter the Capture button is shown
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "CaptureModeEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If True, a Capture button will appear in each scene to allow capturing the scenario screens and texts")]
        public bool CaptureModeEnabled
        {
            get { return m_bCaptureModeEnabled; }
            set { m_bCaptureModeEnabled = value; }
        }

        private bool m_bCaptureScreens = true;
        /// <summary>
        /// Sets whether Allegro will capture screens and store them into a file
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "CaptureScreens", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If True, image files containing scenario screenshots will be created and stored on disk")]
        public bool CaptureScreens
        {
            get { return m_bCaptureScreens; }
            set { m_bCaptureScreens = value; }
        }

        private bool m_bCaptureTexts = true;
        /// <summary>
        /// Sets whether Allegro will capture texts and store into a file
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "CaptureTexts", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If True, the texts displayed on the scene’s controls will be stored on disk")]
        public bool CaptureTexts
        {
            get { return m_bCaptureTexts; }
            set { m_bCaptureTexts = value; }
        }

        private enStorageMode m_esmStorageMode = enStorageMode.INDIVIDUAL_FILES;
        /// <summary>
        /// Sets mode of file/structure to write screens to
        /// </summary>
        [XmlAttribute(AttributeName = "StorageMode", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("The way in which the captures will be stored on disk")]
        public enStorageMode StorageMode
        {
            get { return m_esmStorageMode; }
            set { m_esmStorageMode = value; }
        }
    }

    /// <summary>
    /// Statistics recording is off by default. The only setting is the enabled flag, stored as the
    /// XML attribute "StatisticsEnabled".
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Statistics
    {
        public Statistics()
        {
            m_bStatisticsEnabled = false;
        }

        /// <summary>
        /// Same empty summary as CaptureMode, for the same reason.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        private bool m_bStatisticsEnabled;
        /// <summary>
        /// Sets whether Allegro should write statistics on disk.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "StatisticsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If enabled, Allegro will record statistic data on disk")]
        public bool StatisticsEnabled
        {
            get { return m_bStatisticsEnabled; }
            set { m_bStatisticsEnabled = value; }
        }
    }

    /// <summary>
    /// Every alarm flag starts false. _OverallAlarmsEnabled is a master switch over the ten module
    /// flags below.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Alarms
    {

        public Alarms()
        {
            m_bOverallAlarmsEnabled = false;
        }

        /// <summary>
        /// Same empty summary as CaptureMode, for the same reason.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        private bool m_bOverallAlarmsEnabled;
        /// <summary>
        /// Sets all settings to enabled or disabled
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "_OverallAlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If enabled, Allegro will record alarms from all its modules on disk")]
        public bool _OverallAlarmsEnabled
        {
            get { return m_bOverallAlarmsEnabled; }
            // Setting the master flag overwrites all ten module flags with the same value, so
            // whichever is set last wins. Setting the master after individual flags discards them.
            // Changing a module flag afterwards leaves the master as it was. The getter reports
            // only the last value given to the master, not whether the module flags currently
            // agree.
            set
            {
                m_bOverallAlarmsEnabled = value;
                m_bRKCC_AlarmsEnabled = value;
                m_bRKCE_AlarmsEnabled = value;
                m_bDPM_AlarmsEnabled = value;
                m_bPMS_AlarmsEnabled = value;
                m_bPRINTER_AlarmsEnabled = value;
                m_bRKL_AlarmsEnabled = value;
                m_bCMPT_AlarmsEnabled = value;
                m_bScenario_AlarmsEnabled = value;
                m_bSignature_AlarmsEnabled = value;
                m_bScanner_AlarmsEnabled = value;
            }
        }

        /// <summary>
        /// Each module flag can change in two ways: through its own setter, or when the master
        /// switch overwrites it.
        /// </summary>
        private bool m_bRKCC_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record RKCC's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "RKCC_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from RKCC modules will be recorded on disk")]
        public bool RKCC_AlarmsEnabled
        {
            get { return m_bRKCC_AlarmsEnabled; }
            set { m_bRKCC_AlarmsEnabled = value; }
        }

        private bool m_bRKCE_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record RKCE's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "RKCE_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from RKCE modules will be recorded on disk")]
        public bool RKCE_AlarmsEnabled
        {
            get { return m_bRKCE_AlarmsEnabled; }
            set { m_bRKCE_AlarmsEnabled = value; }
        }

        private bool m_bDPM_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record DPM's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "DPM_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from DPM modules will be recorded on disk")]
        public bool DPM_AlarmsEnabled
        {
            get { return m_bDPM_AlarmsEnabled; }
            set { m_bDPM_AlarmsEnabled = value; }
        }

        private bool m_bPMS_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record PMS's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "PMS_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from PMS modules will be recorded on disk")]
        public bool PMS_AlarmsEnabled
        {
            get { return m_bPMS_AlarmsEnabled; }
            set { m_bPMS_AlarmsEnabled = value; }
        }

        private bool m_bPRINTER_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record printer alarms into its private printer alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "PRINTER_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from printer modules will be recorded on disk")]
        public bool PRINTER_AlarmsEnabled
        {
            get { return m_bPRINTER_AlarmsEnabled; }
            set { m_bPRINTER_AlarmsEnabled = value; }
        }

        private bool m_bRKL_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record RKL's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "RKL_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from RKL modules will be recorded on disk")]
        public bool RKL_AlarmsEnabled
        {
            get { return m_bRKL_AlarmsEnabled; }
            set { m_bRKL_AlarmsEnabled = value; }
        }

        private bool m_bCMPT_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record CMPT's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "CMPT_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from CMPT modules will be recorded on disk")]
        public bool CMPT_AlarmsEnabled
        {
            get { return m_bCMPT_AlarmsEnabled; }
            set { m_bCMPT_AlarmsEnabled = value; }
        }

        private bool m_bScenario_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record ScenarioPlayer's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "Scenario_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from ScenarioPlayer will be recorded on disk")]
        public bool Scenario_AlarmsEnabled
        {
            get { return m_bScenario_AlarmsEnabled; }
            set { m_bScenario_AlarmsEnabled = value; }
        }

        private bool m_bSignature_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record signature module's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "Signature_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from signature module will be recorded on disk")]
        public bool Signature_AlarmsEnabled
        {
            get { return m_bSignature_AlarmsEnabled; }
            set { m_bSignature_AlarmsEnabled = value; }
        }

        private bool m_bScanner_AlarmsEnabled;
        /// <summary>
        /// Sets whether the system will record scanner module's alarms into its private alarms files.
        /// </summary>
        [XmlAttribute(DataType = "boolean", AttributeName = "Scanner_AlarmsEnabled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified), Description("If true, the alarms from scanner module will be recorded on disk")]
        public bool Scanner_AlarmsEnabled
        {
            get { return m_bScanner_AlarmsEnabled; }
            set { m_bScanner_AlarmsEnabled = value; }
        }
    }
}
