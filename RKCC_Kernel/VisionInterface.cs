/*
 * Selects how vision is reached. ConfigVingCardRFID creates the matching parameter object when
 * this value changes.
 */
namespace Fendevan.RKCC.Kernel
{
    public enum VisionInterface
	{
		None = 0,
		DllInterface,
		TCPInterface,
	}
}
