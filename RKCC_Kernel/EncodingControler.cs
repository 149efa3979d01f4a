/*
 * Names which module controls encoding: the key server module or the encoder module.
 */
namespace Fendevan.RKCC.Kernel
{
    public enum EncodingControler 
	{
		KeyServerModule,
		EncoderModule,
	}
}
