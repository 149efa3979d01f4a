/*
 * Holds a single PreviewOnly flag, false by default. Having no XML attribute, it is serialized as
 * a child element named after the property, and ToString leaves the collapsed grid row blank.
 */
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Fendevan.Allegro
{
    [XmlType(IncludeInSchema = true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SimulationPrinters
    {
        public SimulationPrinters()
        {
            m_bPreviewOnly = false;
        }

        public override string ToString()
        {
            return "";
        }

        private bool m_bPreviewOnly;

        public bool PreviewOnly
        {
            get { return m_bPreviewOnly; }
            set { m_bPreviewOnly = value; }
        }
    }
}
