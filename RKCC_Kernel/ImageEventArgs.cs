using System;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// EventArgs for ImageOmron
	/// </summary>
    public class ImageEventArgs:System.EventArgs
	{
        #region Variables
        /// <summary>
        /// Set only by the constructor. The property has no setter, so the mode cannot change after
        /// construction.
        /// </summary>
        private ImageMode m_ImageMode ;
        #endregion

        #region Constructors
        public ImageEventArgs( ImageMode _ImageMode )
		{
			m_ImageMode = _ImageMode ;
		}        
        #endregion 

        #region Properties
        /// <summary>
		/// Mode d'affichage de l'image:
		/// Inser
        /// Eject
        /// Process
		/// </summary>
		public ImageMode  ImageMode
		{
			get	{ return m_ImageMode ;}
		}
        #endregion

    } // end class
}
