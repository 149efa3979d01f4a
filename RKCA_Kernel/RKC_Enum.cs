/*
 * Defines the operation an antenna is running, the accepted card types, the simulation levels and
 * the image modes carried by antenna events.
 */
namespace Fendevan.RKCA.Kernel
{
    /// <summary>
    /// None is the value BaseAntenna sets in its constructor, before any operation is active.
    /// </summary>
    public enum ActiveOperationAntenna : int
    {
        None,
        CheckCard,
        WriteData,
        ReadData,
        GetAntennaVersion,
        ReadNFCTag,
        WriteNFCTag,
        DetectNFCTagRemoval

    }
 

    
    public enum RFIDCardTypes
    {
        MifareUltralight,
        MifareClassic
    }

    public enum RFIDSimulation
    {
        SimulateAll,
        SimulateReadAndWrite_CardTypeCheckingStaysActive,
        SimulateWrite_CardTypeCheckingAndReadStayActive,
        SimulateNone
    }

    public enum ImageModeDevice
    {
        Place = 0,
        Read = 1,
        Remove = 2,
    }
}
