using System.ComponentModel;

namespace Fendevan.RKCC.Kernel
{
    /// <summary>
    /// Definition of options which must be written in a card.
    /// </summary>
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StayOptions
    {

        /// <summary>
        /// Both fields start null because the constructor sets nothing, so check them before use.
        /// </summary>
        private string m_Value;
        private string[] m_Labels;

        public StayOptions()
        { }


        /// <summary>
        /// The current value of the options.
        /// </summary>
        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        
        /// <summary>
        /// The labels of each possible option.
        /// </summary>
        public string[] Labels
        {
            get { return m_Labels; }
            set { m_Labels = value; }
        }

    }
}
