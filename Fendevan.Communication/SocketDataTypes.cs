using System;
using System.Collections;

namespace Fendevan.Communication
{
	public delegate void ErrorEvent(object sender, EventArgsException e);
	public delegate void DataArrivalEvent(object sender, EventArgsReceivedData e);
	public delegate void ProgressEvent(object sender, EventArgsProgress e);
	public delegate void ClosedByRemoteSideEvent(object sender, EventArgs e);
	public delegate void ConnectedToRemoteHostEvent(object sender, EventArgs e);
	public delegate void CompletedEvent(object sender, EventArgs e);

	/// <summary>
	/// Where a socket error happened.
	/// </summary>
	public enum ErrorLocation
	{
		CONNECTING,
		SENDING
	}

	public class EventArgsException : EventArgs
	{
		public readonly Exception exception;
		public readonly ErrorLocation location;

		public EventArgsException(Exception pException, ErrorLocation pLocation)
		{
			exception = pException;
			location = pLocation;
		}
	}

	public class EventArgsReceivedData : EventArgs
	{
		private ClientData m_HolderReceive;

		public EventArgsReceivedData(ClientData pHolderReceive)
		{
			m_HolderReceive = pHolderReceive;
		}

		public ClientData HolderReceive
		{
			get { return m_HolderReceive; }
		}
	}

	public class EventArgsProgress : EventArgs
	{
		public readonly int Offset;
		public readonly int Remaining;
		public readonly int Total;

		public EventArgsProgress(int pOffset, int pRemaining, int pTotal)
		{
			Offset = pOffset;
			Remaining = pRemaining;
			Total = pTotal;
		}
	}

	/// <summary>
	/// One received chunk: cnBuffer holds szBuffer significant bytes (the buffer may be longer).
	/// </summary>
	public class DataHolder
	{
		/// <summary>
		/// Every search and copy must be bounded by szBuffer, never by cnBuffer.Length.
		/// </summary>
		public byte[] cnBuffer;
		public int szBuffer;

		public DataHolder(byte[] pBuffer, int pSize)
		{
			cnBuffer = pBuffer;
			szBuffer = pSize;
		}
	}

	/// <summary>
	/// Thread-safe queue of the chunks received by a SocketData: the socket thread enqueues,
	/// the data arrival handlers dequeue; Busy keeps a handler from running twice at once.
	/// </summary>
	public class ClientData
	{
		private SocketData m_Owner;
		private Queue m_Queue;
		private bool m_Busy;

		public ClientData(SocketData pOwner)
		{
			m_Owner = pOwner;
			m_Queue = new Queue();
			m_Busy = false;
		}

		public string UniqueName
		{
			get { return m_Owner.UniqueName; }
		}

		public bool Busy
		{
			get { lock (this) { return m_Busy; } }
			set { lock (this) { m_Busy = value; } }
		}

		public int Count
		{
			get { lock (m_Queue) { return m_Queue.Count; } }
		}

		/// <summary>
		/// Example: with MaxLenQueue 3 and three chunks queued, the oldest is dropped before the
		/// new one is added, so Count stays 3.
		/// </summary>
		public void Enqueue(DataHolder pData)
		{
			lock (m_Queue)
			{
				// the oldest chunks are dropped beyond the owner's MaxLenQueue
				while (m_Queue.Count >= m_Owner.MaxLenQueue)
					m_Queue.Dequeue();
				m_Queue.Enqueue(pData);
			}
		}

		/// <summary>
		/// Returns null rather than throwing when the queue is empty.
		/// </summary>
		public DataHolder Dequeue()
		{
			lock (m_Queue) { return m_Queue.Count == 0 ? null : (DataHolder)m_Queue.Dequeue(); }
		}

		public void Clear()
		{
			lock (m_Queue) { m_Queue.Clear(); }
		}

		/// <summary>
		/// Returns a snapshot, oldest chunk first. The holders are the same objects as in the
		/// queue, so trimming a holder in place also changes the queued chunk.
		/// </summary>
		public DataHolder[] ToArray()
		{
			lock (m_Queue)
			{
				DataHolder[] vData = new DataHolder[m_Queue.Count];
				m_Queue.CopyTo(vData, 0);
				return vData;
			}
		}
	}
}
