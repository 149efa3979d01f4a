namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Identify which kind of image to display.
	/// Mode d'affichage de l'image:
	/// Inser
	/// Eject
	/// Process
	/// </summary>
    public enum ImageMode
    {
        /// <summary>
        /// Insert is zero, so a default ImageMode value means Insert.
        /// </summary>
        Insert,
        Process,
        Eject
    }
}
