/*
 * Holds a server's error id, error message and module name, written by XML serialization as the
 * attributes Error_Id, Error_Message and Module_Name.
 */
using System.Xml.Serialization;

namespace Fendevan.Common.EventTicket
{
    /// <summary>
    /// Summary description for RoomAccessServer.
    /// </summary>
    public class RoomAccessServer
    {
        #region Member Variables

        private string mError_Id = string.Empty;
        private string mError_Message = string.Empty;
        private string mModuleName = string.Empty;

        #endregion

        #region Constructors

        public RoomAccessServer()
        {
        }

        #endregion

        #region Properties
        [XmlAttribute("Error_Id")]
        public string Error_Id
        {
            get
            {
                return mError_Id;
            }
            // Null becomes an empty string, so Error_Id never returns null and its attribute is
            // written even when blank.
            set
            {
                if (value != null)
                {
                    mError_Id = value;
                }
                else
                {
                    mError_Id = string.Empty;
                }
            }
        }
        [XmlAttribute("Error_Message")]
        public string Error_Message
        {
            get
            {
                return mError_Message;
            }
            // Same null handling as Error_Id, keeping the message non-null.
            set
            {
                if (value != null)
                {
                    mError_Message = value;
                }
                else
                {
                    mError_Message = string.Empty;
                }
            }
        }
        [XmlAttribute("Module_Name")]
        public string ModuleName
        {
            get
            {
                return mModuleName;
            }
            // No null check here: assigning null makes ModuleName return null and drops the
            // Module_Name attribute from the XML output.
            set
            {
                mModuleName = value;
            }
        }

        #endregion
    }
}
