using System;

namespace Fendevan.RKCA.Kernel
{
    /// <summary>
    /// Cette classe permet la propagation d’un event comportant une variable String appelée Message
    /// </summary>
    public class EventArgsMessage : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and may be null.
        /// </summary>
        public readonly string Message;

        public EventArgsMessage(string pMessage)
        {
            Message = pMessage;
        }
    }
}
