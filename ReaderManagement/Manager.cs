using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;

namespace ReaderManagement
{
	/// <summary>
	/// Finds the readers on the serial ports, keeps the list of local readers and the catalogue of
	/// reader types, and tells of readers added and lost; every event is posted through the
	/// synchronization context of the thread that created the manager.
	/// A port is probed with "ATI"; the first reader type whose SearchString is found in the answer
	/// names the reader. A type whose SearchString names a Selretec reader gives a SelretecReader,
	/// every other type an RfidReader.
	/// </summary>
	public class Manager
	{
		#region fields
		private const String READERTYPESFILENAME = "ReaderTypes.xml";
		private const String SELRETECSEARCHSTRING = "Selretec";
		private const int AUTOSCANINTERVAL = 5000;
		private const int PROBEBAUDRATE = 115200;
		private const int PROBETIMEOUT = 500;

		private SynchronizationContext context;
		private String readerTypesFile;
		private List<ReaderType> readerTypes = new List<ReaderType>();
		private object readerTypesLock = new object();
		private Dictionary<string, RfidReader> readerList = new Dictionary<string, RfidReader>();
		private Dictionary<string, SelretecReader> selretecReaderList = new Dictionary<string, SelretecReader>();
		private object readerListLock = new object();
		private bool scanInProgress;
		private object scanInProgressLock = new object();
		private System.Timers.Timer autoScanTimer;
		private int testReaderCount;
		private NetworkManager networkManager;

		/// <summary>
		/// One port is probed at a time, by this manager's scan or by LF's.
		/// </summary>
		internal object portProbeLock = new object();

		/// <summary>
		/// The serial ports a scan probes; tests name ports the system does not list (pseudo-terminals).
		/// </summary>
		internal Func<string[]> PortNames = SerialPort.GetPortNames;
		#endregion

		#region Konstruktoren - Instanzmethoden
		#region constructors
		/// <summary>
		/// Reads the reader types from the folder given; without a file there the default types are used.
		/// </summary>
		/// <param name="appDataFolder">folder of the reader types file</param>
		/// <param name="networkReaderSupport">true also manages the readers of the network service
		/// (NetworkManager); false runs with the local readers only</param>
		public Manager(string appDataFolder, bool networkReaderSupport)
		{
			context = SynchronizationContext.Current ?? new SynchronizationContext();
			readerTypesFile = Path.Combine(appDataFolder, READERTYPESFILENAME);

			if (File.Exists(readerTypesFile))
			{
				using (FileStream stream = File.OpenRead(readerTypesFile))
				{
					readerTypes = new XmlSerializer(typeof(List<ReaderType>)).Deserialize(stream) as List<ReaderType>;
				}
			}
			else
			{
				readerTypes.Add(new ReaderType("Selretec reader", SELRETECSEARCHSTRING, false, false));
				readerTypes.Add(new ReaderType("RFID reader", "S/N", false, false));
			}

			LF = new LFManager(context, this);

			autoScanTimer = new System.Timers.Timer(AUTOSCANINTERVAL);
			autoScanTimer.Elapsed += new ElapsedEventHandler(autoScanTimer_Elapsed);
			autoScanTimer.AutoReset = true;

			#region network readers
			if (networkReaderSupport)
			{
				networkManager = new NetworkManager(context, this);
				networkManager.readerListChanged += new ReaderListChangedEventHandler(networkManager_readerListChanged);
				networkManager.StartWcfCommunication();
			}
			#endregion
		}
		#endregion

		#region properties
		/// <summary>
		/// The LF sensor readers.
		/// </summary>
		public LFManager LF { get; private set; }
		#endregion

		#region reader types
		/// <summary>
		/// Copies of the reader types, in the order they are searched.
		/// </summary>
		public List<ReaderType> GetReaderTypes()
		{
			lock (readerTypesLock)
			{
				List<ReaderType> copy = new List<ReaderType>();
				foreach (ReaderType readerType in readerTypes)
				{
					copy.Add(readerType.Clone() as ReaderType);
				}
				return copy;
			}
		}

		public void ClearReaderTypesList()
		{
			lock (readerTypesLock)
			{
				readerTypes.Clear();
			}
		}

		public void AddReaderType(ReaderType readerType)
		{
			lock (readerTypesLock)
			{
				readerTypes.Add(readerType.Clone() as ReaderType);
			}
		}

		public void WriteReaderTypesToFile()
		{
			lock (readerTypesLock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(readerTypesFile));
				using (FileStream stream = File.Create(readerTypesFile))
				{
					new XmlSerializer(typeof(List<ReaderType>)).Serialize(stream, readerTypes);
				}
			}
		}

		/// <summary>
		/// The first reader type whose SearchString is in the answer, or null.
		/// </summary>
		private ReaderType FindReaderType(string answer)
		{
			lock (readerTypesLock)
			{
				foreach (ReaderType readerType in readerTypes)
				{
					if (!String.IsNullOrEmpty(readerType.SearchString) && answer.Contains(readerType.SearchString))
					{
						return readerType;
					}
				}
			}
			return null;
		}
		#endregion

		#region scan
		/// <summary>
		/// Starts one scan of the serial ports; false while a scan is running.
		/// </summary>
		public bool ScanOnce()
		{
			return StartScan(false);
		}

		public void StartAutoScan()
		{
			autoScanTimer.Start();
		}

		public void StopAutoScan()
		{
			autoScanTimer.Stop();
		}

		void autoScanTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			StartScan(true);
		}

		private bool StartScan(bool automaticScan)
		{
			lock (scanInProgressLock)
			{
				if (scanInProgress)
				{
					return false;
				}
				scanInProgress = true;
			}
			Thread scanThread = new Thread(Scan) { IsBackground = true };
			scanThread.Start(automaticScan);
			return true;
		}

		/// <summary>
		/// Drops the readers whose port is gone, probes every free port, lists the HID readers and
		/// reports the count of readers added. Readers are created with this manager's context, so
		/// their events reach the same thread as the manager's.
		/// </summary>
		private void Scan(object automaticScan)
		{
			SynchronizationContext.SetSynchronizationContext(context);
			int readerCount = 0;
			try
			{
				List<string> portNames = new List<string>(PortNames());

				foreach (RfidReader reader in GetLocalReaders())
				{
					if (!reader.IsTestReader && !portNames.Contains(reader.PortName))
					{
						RemoveReader(reader.PortName);
					}
				}
				foreach (SelretecReader reader in GetSelretecReaders())
				{
					if (!portNames.Contains(reader.PortName))
					{
						RemoveSelretecReader(reader.PortName);
					}
				}

				foreach (string portName in portNames)
				{
					if (AddReader(portName))
					{
						readerCount++;
					}
				}

				OnNewHIDReaderList(new HIDReaderEventArgs(HIDReader.FindReaders()));
			}
			finally
			{
				lock (scanInProgressLock)
				{
					scanInProgress = false;
				}
				OnScanCompleted(new ScanCompletedEventArgs(readerCount, (bool)automaticScan, true));
			}
		}

		/// <summary>
		/// Probes a free port and adds the reader its answer names; true if one was added.
		/// </summary>
		private bool AddReader(string portName)
		{
			ReaderType readerType;
			lock (portProbeLock)
			{
				if (PortInUse(portName))
				{
					return false;
				}
				string answer = Probe(portName, "ATI\r\n");
				readerType = answer == null ? null : FindReaderType(answer);
				if (readerType == null)
				{
					return false;
				}
				try
				{
					if (readerType.SearchString.Contains(SELRETECSEARCHSTRING))
					{
						SelretecReader selretecReader = new SelretecReader(portName);
						selretecReader.ReaderType = readerType.Name;
						lock (readerListLock)
						{
							selretecReaderList.Add(portName, selretecReader);
						}
						OnSelretecReaderListChanged(new SelretecReaderListChangedEventArgs(selretecReader, ReaderListAction.ReaderAdded));
						selretecReader.Start();
						return true;
					}
					RfidReader reader = new RfidReader(portName);
					reader.ReaderType = readerType.Name;
					reader.AllowSoundPlay = readerType.AllowSoundPlay;
					reader.AllowHfPowerSet = readerType.AllowHfPowerSet;
					lock (readerListLock)
					{
						readerList.Add(portName, reader);
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("EXCEPTION in method AddReader : {0}", ex.Message);
					return false;
				}
			}
			OnReaderListChanged(new ReaderListChangedEventArgs(portName, ReaderListAction.ReaderAdded, true));
			return true;
		}

		/// <summary>
		/// Sends the request and returns the answer lines up to OK or ERROR (or those that came
		/// before the device fell silent); null if the port can't be opened.
		/// </summary>
		internal static string Probe(string portName, string request)
		{
			string answer = "";
			try
			{
				using (SerialPort port = new SerialPort(portName, PROBEBAUDRATE))
				{
					port.NewLine = "\r\n";
					port.ReadTimeout = PROBETIMEOUT;
					port.Open();
					port.DiscardInBuffer();
					port.Write(request);
					while (true)
					{
						string line = port.ReadLine().Trim();
						answer += line + "\r\n";
						if (line == "OK" || line.StartsWith("ERROR"))
						{
							return answer;
						}
					}
				}
			}
			catch (TimeoutException)
			{
				return answer;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// True if a reader of this manager or of LF holds the port.
		/// </summary>
		internal bool PortInUse(string portName)
		{
			lock (readerListLock)
			{
				if (readerList.ContainsKey(portName) || selretecReaderList.ContainsKey(portName))
				{
					return true;
				}
			}
			return LF.PortInUse(portName);
		}
		#endregion

		#region reader list
		public RfidReader GetReader(string portName)
		{
			lock (readerListLock)
			{
				RfidReader reader;
				if (readerList.TryGetValue(portName, out reader))
				{
					return reader;
				}
				return networkManager == null ? null : networkManager.GetReader(portName);
			}
		}

		/// <summary>
		/// Network readers reach the listeners like the local ones.
		/// </summary>
		void networkManager_readerListChanged(object sender, ReaderListChangedEventArgs e)
		{
			OnReaderListChanged(e);
		}

		private List<RfidReader> GetLocalReaders()
		{
			lock (readerListLock)
			{
				return new List<RfidReader>(readerList.Values);
			}
		}

		private List<SelretecReader> GetSelretecReaders()
		{
			lock (readerListLock)
			{
				return new List<SelretecReader>(selretecReaderList.Values);
			}
		}

		/// <summary>
		/// Adds a test reader named "TEST" and a number; it talks to no port.
		/// </summary>
		public void AddTestReader(string readerType, bool allowSoundPlay, bool allowHfPowerSet, int antennaCount, int tagCount, bool stressTest)
		{
			string portName;
			lock (readerListLock)
			{
				testReaderCount++;
				portName = "TEST" + testReaderCount;
				RfidReader reader = new RfidReader(portName, allowSoundPlay, allowHfPowerSet, antennaCount, tagCount, stressTest);
				reader.ReaderType = readerType;
				readerList.Add(portName, reader);
			}
			OnReaderListChanged(new ReaderListChangedEventArgs(portName, ReaderListAction.ReaderAdded, true));
		}

		/// <summary>
		/// Closes and drops the reader on this port; null drops every reader.
		/// </summary>
		public void RemoveReader(string portName)
		{
			foreach (RfidReader reader in GetLocalReaders())
			{
				if (portName == null || reader.PortName == portName)
				{
					lock (readerListLock)
					{
						readerList.Remove(reader.PortName);
					}
					reader.CloseSerialPort();
					OnReaderListChanged(new ReaderListChangedEventArgs(reader.PortName, ReaderListAction.ReaderRemoved, true));
				}
			}
		}

		/// <summary>
		/// Drops every reader, Selretec readers too.
		/// </summary>
		public void RemoveReader()
		{
			RemoveReader(null);
			RemoveSelretecReader(null);
		}

		/// <summary>
		/// Closes and drops the Selretec reader on this port; null drops every one.
		/// </summary>
		public void RemoveSelretecReader(string portName)
		{
			foreach (SelretecReader reader in GetSelretecReaders())
			{
				if (portName == null || reader.PortName == portName)
				{
					lock (readerListLock)
					{
						selretecReaderList.Remove(reader.PortName);
					}
					reader.CloseSerialPort();
					OnSelretecReaderListChanged(new SelretecReaderListChangedEventArgs(reader, ReaderListAction.ReaderRemoved));
				}
			}
		}

		/// <summary>
		/// Closes the ports of all readers; the lists stay as they are.
		/// </summary>
		public void CloseAllPorts()
		{
			foreach (RfidReader reader in GetLocalReaders())
			{
				reader.CloseSerialPort();
			}
			foreach (SelretecReader reader in GetSelretecReaders())
			{
				reader.CloseSerialPort();
			}
			LF.CloseAllPorts();
		}
		#endregion
		#endregion

		#region Event - Definitionen
		public event ScanCompletedEventHandler scanCompleted;

		public event ReaderListChangedEventHandler readerListChanged;

		public event SelretecReaderListChangedEventHandler selretecReaderListChanged;

		public event HIDReaderEventHandler newHIDReaderList;

		protected virtual void OnScanCompleted(ScanCompletedEventArgs e)
		{
			context.Post(delegate(object innerArgs)
			{
				if (scanCompleted != null)
				{
					scanCompleted(this, e);
				}
			}, e);
		}

		protected virtual void OnReaderListChanged(ReaderListChangedEventArgs e)
		{
			context.Post(delegate(object innerArgs)
			{
				if (readerListChanged != null)
				{
					readerListChanged(this, e);
				}
			}, e);
		}

		protected virtual void OnSelretecReaderListChanged(SelretecReaderListChangedEventArgs e)
		{
			context.Post(delegate(object innerArgs)
			{
				if (selretecReaderListChanged != null)
				{
					selretecReaderListChanged(this, e);
				}
			}, e);
		}

		protected virtual void OnNewHIDReaderList(HIDReaderEventArgs e)
		{
			context.Post(delegate(object innerArgs)
			{
				if (newHIDReaderList != null)
				{
					newHIDReaderList(this, e);
				}
			}, e);
		}
		#endregion
	}
}
