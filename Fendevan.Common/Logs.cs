/*
 * Holds the logging and folder settings of one kiosk: kiosk and customer names, three folder
 * paths, two keep-empty flags and a translation-logging flag. All are written as XML attributes
 * and shown as an expandable node in a property grid. The three folder setters append a trailing
 * backslash when it is missing, so a file name can be appended directly. The constructor writes
 * the fields directly and bypasses that rule, so the folder defaults stay empty until set.
 */
namespace Fendevan.Common
{
	using System;
	using System.Xml.Serialization;
	using System.ComponentModel;
    using System.Drawing.Design;
    using Fendevan.Common.Editors;
    using Fendevan.Common.Converter;

   

    [XmlTypeAttribute("Logs"), System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class Logs
    {
        public Logs()
        {
            // These default names apply until the properties are set or read from XML.
            m_KioskName = "KIOSK1";
            m_CustomerName = "Fendevan";
            m_KeepActivityDocumentEmpty = false;
            m_KeepReceiptFolderEmpty = false;
            // The chained assignment clears two folder paths at once.
            m_ActivityDocumentFolder = m_CreditCardReceiptFolder = "";

            m_ActivityDocumentFolder = "";
            m_LogFolder = "";
            m_LogTranslations = false;
        }

        public override string ToString()
        {
            return "{Logs config}";
        }

        [Description("Gets or sets Path used to make backup to the tickets & images.")]
        [Editor(typeof(FolderNameEditorEx), typeof(UITypeEditor)), XmlAttribute("CreditCardReceiptFolder")]
        public string CreditCardReceiptFolder
        {
            get { return m_CreditCardReceiptFolder; }
            set 
            {
                // EndsWith is called on the value, so a null value throws here. For example,
                // C:\Receipts becomes C:\Receipts\, and a value that already ends in a backslash
                // is kept as is.
                if (!value.EndsWith("\\")) 
                    m_CreditCardReceiptFolder = value + "\\";
                else
                    m_CreditCardReceiptFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating if we keep or not the ticket empty.
        /// </summary>
        [XmlAttribute("KeepActivityDocumentEmpty")]
        public bool KeepActivityDocumentEmpty
        {
            // Plain flags with no checks; both default to false in the constructor.
            get { return m_KeepActivityDocumentEmpty; }
            set { m_KeepActivityDocumentEmpty = value; }
        }

        /// <summary>
        /// Gets or sets value indicating if we keep or not the receipt folder empty
        /// </summary>
        [XmlAttribute("KeepReceiptFolderEmpty")]
        public bool KeepReceiptFolderEmpty
        {
            get { return m_KeepReceiptFolderEmpty; }
            set { m_KeepReceiptFolderEmpty = value; }
        }

        /// <summary>
        /// Same trailing-backslash rule as CreditCardReceiptFolder; assigning an empty string
        /// stores a single backslash.
        /// </summary>
        [Description("Gets or sets Path used for dump reservations."),Editor(typeof(FolderNameEditorEx), typeof(UITypeEditor)), XmlAttribute("ActivityDocumentFolder")]
        public string ActivityDocumentFolder
        {
            get { return m_ActivityDocumentFolder; }
            set 
            {
                if (! value.EndsWith("\\"))
                    m_ActivityDocumentFolder = value + "\\";
                else
                    m_ActivityDocumentFolder = value;
            }
        }

        /// <summary>
        /// Same rule again: D:\Logs is stored as D:\Logs\.
        /// </summary>
        [Description("Gets or sets Path used for logs."),Editor(typeof(FolderNameEditorEx), typeof(UITypeEditor)), XmlAttribute("LogFolder")]
        public string LogFolder
        {
            get { return m_LogFolder; }
            set 
            {
                if (!value.EndsWith("\\"))
                    m_LogFolder = value + "\\";
                else
                    m_LogFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets the customer name.
        /// </summary>
        [XmlAttribute("CustomerName")]
        public string CustomerName
        {
            get { return m_CustomerName; }
            set { m_CustomerName = value; }
        }

        /// <summary>
        /// Gets or sets the kiosk name.
        /// </summary>
        [XmlAttribute("KioskName")]
        public string KioskName
        {
            get { return m_KioskName; }
            set { m_KioskName = value; }
        }

        /// <summary>
        /// Defaults to false and is stored without checks.
        /// </summary>
        [XmlAttribute("LogTranslations")]
        public bool LogTranslations
        {
            get { return m_LogTranslations; }
            set { m_LogTranslations = value; }
        }

        /// <summary>
        /// Once set through the properties, the folder fields hold the backslash-terminated form;
        /// deserialization also goes through those setters.
        /// </summary>
        private string m_CustomerName;
        private bool m_KeepActivityDocumentEmpty;
        private bool m_KeepReceiptFolderEmpty;
        private string m_ActivityDocumentFolder;
        private string m_LogFolder;
        private string m_CreditCardReceiptFolder;
        private string m_KioskName;
        private bool m_LogTranslations;
    }
}
