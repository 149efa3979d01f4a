/*
 * Lists the kinds of encoder. Values run from 0 to 3 in declaration order.
 */
namespace Fendevan.RKCC.Kernel
{
    public enum TypeOfEncoder
    {
        encOmron,
		encDigitalConcept,
		encNewEncoder,
		encDE5240
    }
}
