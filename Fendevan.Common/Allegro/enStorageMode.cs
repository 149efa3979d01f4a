/*
 * Enumerates two storage modes, individual files alone or HTML plus individual files.
 */
using System.Data.OleDb;
using System.Data.Common;
using System.Windows.Forms;
using System.Xml.Serialization;
using Fendevan.Common.EventTicket;

namespace Fendevan.Allegro
{
public enum enStorageMode 
{
    INDIVIDUAL_FILES,
    HTML_PLUS_INDIVIDUAL_FILES
}
}
