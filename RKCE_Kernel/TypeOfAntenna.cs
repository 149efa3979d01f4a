/*
 * Lists antenna kinds; antProActive is explicitly given the value zero.
 */
namespace Fendevan.RKCE.Kernel
{
    public enum TypeOfAntenna
    {
        antProActive = 0x000,
    }
}
