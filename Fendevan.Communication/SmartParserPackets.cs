using System;
using System.Collections;
using System.Text;

namespace Fendevan.Communication
{
	/// <summary>
	/// Finds the XML messages in the stream of received chunks: a message starts with the start tag
	/// of a known root element (any element when no name is registered) and ends with its end tag.
	/// </summary>
	public class SmartParserPackets
	{
		private bool m_RootOnly;
		private ArrayList m_NamesClass;

		/// <param name="pRootOnly">true: a start tag inside an open message is not a new message.</param>
		public SmartParserPackets(bool pRootOnly)
		{
			m_RootOnly = pRootOnly;
			m_NamesClass = new ArrayList();
		}

		public void Clear()
		{
			m_NamesClass.Clear();
		}

		public void AddNameClass(string pName)
		{
			if (!m_NamesClass.Contains(pName))
				m_NamesClass.Add(pName);
		}

		/// <summary>
		/// True when the chunk pIndex holds the start tag of a message (the tag may end in the next chunks).
		/// </summary>
		public bool IsHeaderPacket(int pIndex, DataHolder[] pAll, ref string pStartElement)
		{
			// All the chunks are joined so a tag split across chunk borders is still found; vBegin
			// is where chunk pIndex starts in the text.
			StringBuilder vText = new StringBuilder();
			int vBegin = 0;
			for (int i = 0; i < pAll.Length; i++)
			{
				if (i == pIndex)
					vBegin = vText.Length;
				AppendText(vText, pAll[i]);
				// An empty chunk is never a header.
				if (i == pIndex && vText.Length == vBegin)
					return false;
			}
			string vAll = vText.ToString();
			// A header's '<' must lie inside chunk pIndex. For example, with chunks of 10 and 6
			// bytes and pIndex 1, vBegin is 10 and vEnd is 16.
			int vEnd = vBegin + pAll[pIndex].szBuffer;
			string vRoot = null;
			int vPos = 0;
			while (true)
			{
				// With root-only, once a message has begun before this chunk, its end tag is
				// searched for before any new start tag. Without it, every start tag counts, even
				// a nested one.
				if (vRoot == null || !m_RootOnly)
				{
					int vTag = vAll.IndexOf('<', vPos);
					if (vTag < 0 || vTag >= vEnd)
						return false;
					string vName = TagName(vAll, vTag + 1);
					vPos = vTag + 1;
					// An incomplete tag or an unregistered name is skipped; vPos has already moved
					// one past its '<'.
					if (vName == null || (m_NamesClass.Count > 0 && !m_NamesClass.Contains(vName)))
						continue;
					if (vTag >= vBegin)
					{
						pStartElement = vName;
						return true;
					}
					vRoot = vName;
				}
				else
				{
					int vClose = vAll.IndexOf("</" + vRoot + ">", vPos, StringComparison.Ordinal);
					// a message that began before this chunk and ends in it (or later): not a header
					if (vClose < 0 || vClose >= vBegin)
						return false;
					// The 3 counts the characters "</" and ">".
					vPos = vClose + vRoot.Length + 3;
					vRoot = null;
				}
			}
		}

		/// <summary>
		/// True when the end tag of pStartElement completes in pCurrent (it may begin at the end of pPrevious).
		/// </summary>
		public bool IsFooterPacket(DataHolder pPrevious, DataHolder pCurrent, ref string pStartElement)
		{
			if (pStartElement == null || pStartElement.Length == 0 || pCurrent == null)
				return false;
			string vTag = "</" + pStartElement + ">";
			StringBuilder vText = new StringBuilder();
			AppendText(vText, pPrevious);
			// Only the last vTag.Length - 1 characters of pPrevious are kept: enough for a tag
			// split across the border, never a whole tag. With "</A>" and pPrevious "xx</A", "</A"
			// is kept.
			if (vText.Length >= vTag.Length)
				vText.Remove(0, vText.Length - vTag.Length + 1);
			AppendText(vText, pCurrent);
			return vText.ToString().IndexOf(vTag, StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		/// Cuts pPacket at the end of the first end tag of pStartElement after its start tag; what follows it
		/// (the start of the next message, all in pLast, the packet's last chunk) stays in pLast. True when there was such a rest.
		/// </summary>
		public bool KeepRestAfterMessage(ref byte[] pPacket, DataHolder pLast, string pStartElement)
		{
			StringBuilder vText = new StringBuilder();
			AppendText(vText, new DataHolder(pPacket, pPacket.Length));
			string vAll = vText.ToString();
			// When the start tag is not found, the end tag is searched for from the beginning.
			int vStart = Math.Max(0, vAll.IndexOf("<" + pStartElement, StringComparison.Ordinal));
			int vClose = vAll.IndexOf("</" + pStartElement + ">", vStart, StringComparison.Ordinal);
			// vRest is the number of bytes after the end tag. For example, in a 30-byte packet
			// with "</A>" at 20, vRest is 30 - 24 = 6.
			int vRest = vClose < 0 ? 0 : pPacket.Length - (vClose + pStartElement.Length + 3);
			// The rest must lie wholly inside pLast; otherwise nothing is cut.
			if (vRest <= 0 || vRest >= pLast.szBuffer)
				return false;
			Array.Resize(ref pPacket, pPacket.Length - vRest);
			byte[] cnRest = new byte[vRest];
			// The rest is the tail of pLast, so pLast keeps only those bytes.
			Array.Copy(pLast.cnBuffer, pLast.szBuffer - vRest, cnRest, 0, vRest);
			pLast.cnBuffer = cnRest;
			pLast.szBuffer = vRest;
			return true;
		}

		// one char per byte, so that positions in the text are positions in the chunks
		private static void AppendText(StringBuilder pText, DataHolder pData)
		{
			if (pData == null || pData.cnBuffer == null)
				return;
			for (int i = 0; i < pData.szBuffer; i++)
				pText.Append((char)pData.cnBuffer[i]);
		}

		// name of the start tag at pStart, null when it is not a start tag or is not complete yet
		private static string TagName(string pText, int pStart)
		{
			int i = pStart;
			while (i < pText.Length && (char.IsLetterOrDigit(pText[i]) || pText[i] == '_' || pText[i] == ':' || pText[i] == '-' || pText[i] == '.'))
				i++;
			// A name must start with a letter or '_'; "</", "<?" and "<!" give null. Reaching the
			// end of the text means the tag is not complete yet.
			if (i == pStart || i >= pText.Length || !char.IsLetter(pText[pStart]) && pText[pStart] != '_')
				return null;
			// The name must be followed by '>', '/' or white space, so "<Ab>" gives "Ab".
			if (pText[i] != '>' && pText[i] != '/' && !char.IsWhiteSpace(pText[i]))
				return null;
			return pText.Substring(pStart, i - pStart);
		}
	}
}
