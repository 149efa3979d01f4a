// Stand-in for the RFID antenna reader (the ProActive antenna plug-in RKCA_ProActive.dll), not the real
// device driver: it plays the reader with one RFID tag in its field, the card held by the encoder.
// WriteData stores the data on that tag and reports it back; ReadData reports the data of the tag,
// which is what was last written to it (a blank tag holds nothing). Results come through OnResultData.
using System.Threading;

using Fendevan.RKCA.Kernel;

namespace Fendevan.RKCA.ProActive
{
	public class ProActiveKernel : BaseAntenna
	{
		private string m_TagData = string.Empty;

		public ProActiveKernel(ConfigBaseAntenna pConfig)
		{
			FunctionTimeOut = pConfig.FunctionTimeOut;
			CallTimeOut = pConfig.CallTimeOut;
		}

		public override bool ReadData(object options)
		{
			base.ReadData(options);
			m_ActiveOperation = ActiveOperationAntenna.ReadData;
			string data = m_TagData;
			ThreadPool.QueueUserWorkItem(delegate { FireResultDataEvent(new EventArgsResultData(data, ActiveOperationAntenna.ReadData)); });
			return true;
		}

		public override bool WriteData(object options)
		{
			base.WriteData(options);
			m_ActiveOperation = ActiveOperationAntenna.WriteData;
			string data = options as string;
			m_TagData = data;
			ThreadPool.QueueUserWorkItem(delegate { FireResultDataEvent(new EventArgsResultData(data, ActiveOperationAntenna.WriteData)); });
			return true;
		}

		public override void Dispose()
		{
		}
	}
}
