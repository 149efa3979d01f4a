using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using System.Xml.Serialization;
using Fendevan.Common;
using Fendevan.Communication.Serial;
using Fendevan.Common.Editors;
using Fendevan.RKCA.Kernel;

namespace Fendevan.RKCE.Kernel
{
	/// <summary>
	/// Common part of ConfigEncoder
	/// </summary>
	public class ConfigBaseEncoder
	{
		//Define serial port
		private int m_Port;

		//Define the folder of log file
		private string m_PathTrace;

		//Define Global Time Out
		private int m_FunctionTimeOut;

		//Define Time Out of network when work in remote
		private int m_CallTimeOut;

		/// <summary>
		/// Define the location of log file
		/// </summary>
		[Browsable(false), XmlIgnore()]
		public string PathTrace
		{
			get
			{
				return m_PathTrace;
			}
			set
			{
				m_PathTrace = value;
			}
		}

		/// <summary>
		/// Set serial port to use
		/// </summary>
		[XmlAttribute("Port"), Description("Serial COM port used.")]
		public int Port
		{
			get
			{
				return m_Port;
			}
			set
			{
				m_Port = value;
			}
		}

		/// <summary>
		/// Set OmronTimeOut
		/// </summary>
		[Description("TimeOut on call omron encoder."), XmlAttribute("CallTimeOut")]
		public int CallTimeOut
		{
			get
			{
				return m_CallTimeOut;
			}
			set
			{
				m_CallTimeOut = value;
			}
		}

		/// <summary>
		/// Set global function TimeOut
		/// </summary>
		[Description("Global function TimeOut."), XmlAttribute("FunctionTimeOut")]
		public int FunctionTimeOut
		{
			get
			{
				return m_FunctionTimeOut;
			}
			set
			{
				m_FunctionTimeOut = value;
			}
		}

		/// <summary>
		/// These defaults are used when a config is built in code. XmlSerializer also calls this
		/// constructor first, so they survive for any attribute missing from the XML.
		/// </summary>
		public ConfigBaseEncoder()
		{
            m_Port = 3;
			m_CallTimeOut = 5;
			m_FunctionTimeOut = 40;
			// PathTrace is marked XmlIgnore, so every deserialized instance carries this default
			// until code sets it.
			m_PathTrace = "C:\\Fendevan\\logfiles\\";			
		}
	}

	/// <summary>
	/// Antenna access library for OmRKCA dll.
	/// </summary>
	[XmlType("AntennaAccessLibrary"), TypeConverter(typeof(ExpandableObjectConverter))]
	public class AntennaAccessLibrary
	{
		/// <summary>
		/// ClassInfo names the type to instantiate and AssemblyName the file holding it; the
		/// defaults are set as a matching pair.
		/// </summary>
		string m_ClassInfo;
        string m_AssemblyName;

		/// <summary>
		/// Create new instance of antenna access library
		/// </summary>
		public AntennaAccessLibrary()
		{
			m_AssemblyName = "RKCA_ProActive.dll";
			m_ClassInfo = "Fendevan.RKCA.ProActive.ProActiveKernel";
		}

		/// <summary>
		/// Gets or sets Assembly used to instantiate the antenna object.
		/// </summary>
		[XmlAttribute("AssemblyName"),
        Editor(typeof(FileNameEditorEx), typeof(UITypeEditor)),
        OpenFilter("Library Files(*.DLL)|*.DLL|All files (*.*)|*.*", "RKCA_*.dll"),
		Description("Gets or sets Assembly used to instantiate the antenna object.")]
		public string AssemblyName
		{
			get
			{
				return this.m_AssemblyName;
			}
			set
			{
				// Only the file name is kept and any directory part is dropped, e.g.
				// "C:\libs\RKCA_Foo" becomes "RKCA_Foo.dll".
				string newValue = value;
				string oldDll = m_AssemblyName;
                
				try
				{
					newValue = System.IO.Path.GetFileName(newValue);
				}
				catch
				{
					// If the value cannot be parsed as a path, the previous assembly name is kept
					// and still goes through the extension check below.
					newValue = oldDll;
				}

				// The extension test ignores case, so "RKCA_Foo.DLL" is kept as typed. An empty
				// name stays empty, with no ".dll" added.
				if (newValue.Length != 0 && !newValue.ToLower().EndsWith(".dll"))
					m_AssemblyName = newValue+".dll";
				else
					m_AssemblyName = newValue;
			}
		}

		/// <summary>
		/// Gets or sets Namespace.ClassName which must be instantiated.
		/// </summary>
		[XmlAttribute("ClassInfo"),
		TypeConverter(typeof(ClassOnModuleBaseConverter)),
		Description("Gets or sets Namespace.ClassName which must be instantiated."),
		BaseName("Fendevan.RKCA.Kernel.BaseAntenna"),
		BackScanTarget("", "AssemblyName"),
		RefreshProperties(RefreshProperties.All)]
		public string ClassInfo
		{
			// RefreshProperties.All makes a property grid re-read every property after ClassInfo
			// changes.
			get { return this.m_ClassInfo; }
			set { m_ClassInfo = value; }
		}

        /// <summary>
        /// To string override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This is the text shown for the collapsed expandable property, e.g.
            // "{Fendevan.RKCA.ProActive.ProActiveKernel}" with the defaults.
            return "{" + this.m_ClassInfo + "}";
        }
	}

	/// <summary>
	/// Config OmronKernel 
	/// </summary>
	[XmlType("ConfigOmronKernel"), TypeConverter(typeof(ExpandableObjectConverter))]
	public class ConfigOmronKernel : ConfigBaseEncoder
	{
		//Baudrate 9600, 19200, 38400, 57600 bit for serial communication
		private BaudRates m_BaudRates;

		//Set true if running in HighDensity
		private bool m_HighDensity;


		private bool m_OmronInSimulation;
		private string m_OnSimulationMainReadStr;
		private string m_OnSimulationSecondReadStr;
		private string m_OnSimulationLastReadStr;

		public ConfigOmronKernel()
		{
			m_BaudRates = BaudRates.br9600;

			m_HighDensity = false;

			m_OmronInSimulation = false;

			// The simulation strings start empty rather than null, so they can be used without a
			// null check.
			m_OnSimulationMainReadStr = m_OnSimulationSecondReadStr = m_OnSimulationLastReadStr = "";
		}

		/// <summary>
		/// Set speed on serial port com
		/// </summary>
		[Description("Speed of serial COM port."), XmlAttribute("BaudRate")]
		public BaudRates BaudRate
		{
			get
			{
				return m_BaudRates;
			}
			set
			{
				m_BaudRates = value;
			}
		}
		
		/// <summary>
		/// Set true -> the OmRKCE will work in High density
		/// </summary>
		[Description("When read/write use HighDensity."), XmlAttribute("HighDensity")]
		public bool HighDensity
		{
			get
			{
				return m_HighDensity;
			}
			set
			{
				m_HighDensity = value;
			}
		}

		[XmlAttribute("OmronInSimulation")]
		public bool OmronInSimulation
		{
			get
			{
				return m_OmronInSimulation;
			}
			set
			{
				m_OmronInSimulation = value;
			}
		}

		[XmlAttribute("OnSimulationMainReadStr")]
		public string OnSimulationMainReadStr
		{
			get
			{
				return m_OnSimulationMainReadStr;
			}
			set
			{
				m_OnSimulationMainReadStr = value;
			}
		}

		[XmlAttribute("OnSimulationSecondReadStr")]
		public string OnSimulationSecondReadStr
		{
			get
			{
				return m_OnSimulationSecondReadStr;
			}
			set
			{
				m_OnSimulationSecondReadStr = value;
			}
		}

		[XmlAttribute("OnSimulationLastReadStr")]
		public string OnSimulationLastReadStr
		{
			get
			{
				return m_OnSimulationLastReadStr;
			}
			set
			{
				m_OnSimulationLastReadStr = value;
			}
		}
	}

	public class ConfigNewEncoder : ConfigBaseEncoder
	{
		private bool m_ReadExtraInfo;

		/// <summary>
		/// This property has no XmlAttribute, so XmlSerializer writes it as a child element, unlike
		/// the attribute-mapped settings of the base class.
		/// </summary>
		public bool ReadExtendedCardInfo
		{
			get
			{
				return m_ReadExtraInfo;
			}
			set
			{
				m_ReadExtraInfo = value;
			}
		}

		/// <summary>
		/// The fixed label is the text shown for this config object.
		/// </summary>
		public override string ToString()
		{
			return "RFID_NewEncoder Settings";
		}
	}

	/// <summary>
	/// Config DigitalConcepts Kernel 
	/// </summary>
	[XmlInclude(typeof(ConfigBaseEncoder))]
	[XmlType("ConfigDigitalConcept")]
	public class ConfigDigitalConcept : ConfigBaseEncoder
	{
		public override string ToString()
		{
			return "ConfigDigitalConcept"; 
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	[XmlType("ConfigDE5240Kernel")]
	public class ConfigDE5240Kernel : ConfigBaseEncoder
	{
		private BaudRates m_BaudRates;

		/// <summary>
		/// The base constructor runs first, so these assignments replace its values:
		/// FunctionTimeOut stays 40 and CallTimeOut goes from 5 to 10.
		/// </summary>
		public ConfigDE5240Kernel()
		{
			m_BaudRates = BaudRates.br9600;
			FunctionTimeOut = 40;
			CallTimeOut = 10;
		}

		/// <summary>
		/// Set speed on serial port com
		/// </summary>
		[Description("Speed of serial COM port."), XmlAttribute("BaudRate")]
		public BaudRates BaudRate
		{
			get
			{
				return m_BaudRates;
			}
			set
			{
				m_BaudRates = value;
			}
		}

		public override string ToString()
		{
			return "ConfigDE5240Kernel";
		}
	}
}
