using System.Text;

namespace Fendevan.RKCC.Kernel
{
    /// <summary>
    /// Numeric values mirror AppelType one to one. EventArgsDataReady converts by cast, so reorder
    /// both enums together or neither.
    /// </summary>
    public enum CallType
    {
        None = 0,
        /// <summary>
        /// Write informations to the card.
        /// </summary>
        Write,
        /// <summary>
        /// Read informations from card.
        /// </summary>
        Read,
        /// <summary>
        /// Write informations to a card without encoding.
        /// </summary>
        Duplicate,
        /// <summary>
        /// Reads key Encoder version.
        /// </summary>
        GetVersion,
        /// <summary>
        /// Reads key Encoder current options
        /// </summary>
        GetOptions,
        UpdateNumberKeys,
    }


}
