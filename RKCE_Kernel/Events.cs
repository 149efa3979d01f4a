/*
 * Event argument types that carry encoder output to handlers: a text message, an image mode, or an
 * operation result. Each value is set once in its constructor and then only read.
 */
using System;
using Fendevan.Common;

namespace Fendevan.RKCE.Kernel
{
	/// <summary>
	/// EventArgsMessage 
	/// </summary>
	public class EventArgsMessage : EventArgs
	{
		public readonly string Message;

		public EventArgsMessage(string pMessage)
		{
			this.Message = pMessage;
		}
	}

	/// <summary>
	/// ImageEventArgsDevice
	/// </summary>
	public class ImageEventArgsDevice : EventArgs
	{
		private ImageModeDevice m_ImageMode;
	
		public ImageEventArgsDevice(ImageModeDevice _ImageMode):base()
		{
			m_ImageMode = _ImageMode;
		}

		public ImageModeDevice ImageModeDevice
		{
			get
			{
				return m_ImageMode;
			}
		}
	}

	/// <summary>
	/// ResultAsyncEventArgs 
	/// </summary>
	public class EventArgsResultData : EventArgs
	{
		/// <summary>
		/// Holds a string, an Exception or any other read result, depending on which constructor
		/// ran, so handlers must test its runtime type before casting.
		/// </summary>
		public readonly object Content;
		public readonly ActiveOperationEncoder Operation;

		public EventArgsResultData(string pMessage, ActiveOperationEncoder pOperation)
		{
			this.Operation = pOperation;
			this.Content = pMessage;
		}

		public EventArgsResultData(object pResultRead, ActiveOperationEncoder pOperation)
		{
			this.Operation = pOperation;
			this.Content = pResultRead;
		}

		public EventArgsResultData(Exception pException, ActiveOperationEncoder pOperation)
		{
			this.Operation = pOperation;
			this.Content = pException;
		}
	}
}
