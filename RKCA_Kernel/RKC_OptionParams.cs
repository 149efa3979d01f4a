/*
 * Carries per-call options, text to write and a card type, for antenna operations.
 */
namespace Fendevan.RKCA.Kernel
{
    public class OptionParams
    {

        #region Mbrs
        private string m_TextToWrite;
        private RFIDCardTypes m_CardType;
        #endregion

        /// <summary>
        /// Leaves TextToWrite null and CardType at MifareUltralight, the enum's zero value.
        /// </summary>
        public OptionParams()
        {
        }

        public string TextToWrite
        {
            get { return m_TextToWrite; }
            set { m_TextToWrite = value; }
        }

        public RFIDCardTypes CardType
        {
            get { return m_CardType; }
            set { m_CardType = value; }
        }

    }
}
