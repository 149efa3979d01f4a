/*
 * Holds a single passport number string, which the constructor presets to "012345678". ToString
 * returns an empty string, so the collapsed grid row shows no summary.
 */
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Fendevan.Allegro
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SimulationPassports
    {
        public SimulationPassports()
        {
            m_PassportNumber = "012345678";
        }

        public override string ToString()
        {
            return "";
        }

        private string m_PassportNumber;

        public string PassportNumber
        {
            get { return m_PassportNumber; }
            set { m_PassportNumber = value; }
        }
    }
}
