/*
 * Holds an error id, an error message and a module name, each written as an XML attribute. The two
 * error setters store null as an empty string.
 */
using System;
using System.Xml.Serialization;

namespace Fendevan.Common.EventTicket
{
    public class ESign
    {
        [XmlAttributeAttribute("Error_Id")]
        public string Error_Id
        {
            get { return mError_Id; }
            set { mError_Id = (value != null) ? value : String.Empty; }
        }

        [XmlAttributeAttribute("Error_Message")]
        public string Error_Message
        {
            get { return mError_Message; }
            set { mError_Message = (value != null) ? value : String.Empty; }
        }

        [XmlAttributeAttribute("Module_Name")]
        public string ModuleName
        {
          // Stores the value as given, so unlike the two error fields this one can hold null.
          get{return mModuleName;}
          set{mModuleName = value;}
        }

        private string mError_Id = String.Empty;
        private string mError_Message = String.Empty;
        private string mModuleName = String.Empty;
    }
}
