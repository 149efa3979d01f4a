using System;

namespace Fendevan.RKCA.Kernel
{
  /// <summary>
  /// Cette classe permet la propagation d’un event comportant un contenu (Content) et l'opération concernée (Operation)
  /// </summary>
   public class EventArgsResultData : EventArgs
   { 
        /// <summary>
        /// Holds either a message string, an Exception or a result object. Handlers must test its
        /// runtime type before using it.
        /// </summary>
        public readonly object Content;
        public readonly ActiveOperationAntenna Operation;
        /// <summary>
        /// Constructeur normal getant un message d'erreur
        /// </summary>
        /// <param name="pMessage"></param>
        /// <param name="pOperation"></param>
        public EventArgsResultData(string pMessage,ActiveOperationAntenna pOperation)
        {
            // A string argument selects this overload rather than the object one. Content then
            // carries the message text.
            Operation = pOperation;
            Content = pMessage;
        }
        /// <summary>
        /// Constructeur getant un résultat
        /// </summary>
        /// <param name="pResultRead"></param>
        /// <param name="pOperation"></param>
        public EventArgsResultData(object pResultRead,ActiveOperationAntenna pOperation) 
        {
            Operation = pOperation;
            Content = pResultRead;
        }
        /// <summary>
        /// Constructeur getant une exception
        /// </summary>
        /// <param name="pException"></param>
        /// <param name="pOperation"></param>
        public EventArgsResultData(Exception pException,ActiveOperationAntenna pOperation)
        {
            // Content carries the exception, so handlers can tell a failure from a result by its
            // type.
            Operation = pOperation;
            Content = pException;
        }

   }
}
