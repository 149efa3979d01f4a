using System;

namespace Fendevan.RKCA.Kernel
{
    /// <summary>
    /// Cette classe permet la propagation d’un event comportant une variable "ImageModeDevice"
    /// </summary>
    public class ImageEventArgsDevice : EventArgs
    {
        #region Mbrs

        /// <summary>
        /// Assigned only in the constructor, so the mode cannot change after the event is raised.
        /// </summary>
        private ImageModeDevice m_ImageMode;

        #endregion

        #region Scts-Publiques-Constructeurs

        /// <summary>
        /// Permet d'instancier un objet ImageEventArgsDevice
        /// </summary>
        /// <param name="_ImageMode">Le mode d'image en cours</param>
        public ImageEventArgsDevice(ImageModeDevice _ImageMode)
        {
            // The mode passed by the antenna is exposed unchanged through ImageModeDevice.
            m_ImageMode = _ImageMode;
        }

        #endregion

        #region Ppts

        #region MODE GET
        /// <summary>
        /// Permet de récupérer le mode d'image en cours
        /// </summary>
        public ImageModeDevice ImageModeDevice
        {
            get
            {
                return m_ImageMode;
            }
        }
        #endregion

		#endregion

    }
}
