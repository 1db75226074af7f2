using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

// The core of RfidReader: constructors, the serial port, the request queue and its worker, the
// dispatcher that hands each answer line to the Parse... method of the waiting request, the events
// with their On... raisers, and the reader's state. The answer parsers and the public commands are
// in RfidReader.Answers.cs, RfidReader.Commands.cs and RfidReader.MemoryAndBattery.cs.
//
// Port settings: 115200 baud, 8 data bits, no parity, one stop bit, no handshake. The readers are
// USB devices with a virtual COM port, where the baud rate does not limit the transfer; DtrEnable
// and RtsEnable stay off, as nothing in the protocol uses them. The encoding is Latin-1, so every
// byte of tag memory travels as one character (the parsers take each character as one byte).
// Answers are lines ending in "\r\n"; a request ends with "OK" or a line starting with "ERROR".

namespace ReaderManagement {
public partial class RfidReader {



	#region Constants

	private const int BaudRate = 115200;

	/// <summary>
	/// Milliseconds a request waits for its next answer line before it fails.
	/// </summary>
	private const int DefaultRequestTimeout = 3000;

	// Answers whose data may hold line ends: the data length stands in the header, and the line
	// runs on until that many characters have come.
	private static readonly Regex lengthHeaderRegex = new Regex(@"^(\+DATA ?(\d+)[:=]|\+MEMENTRY,\d+,(\d+):|\+PREPAREDDATA,\d+,(\d+):)");

	// A tag reported in scan mode: "+TAG=<uid>[,ANT=n][,RSSI=n][,TYPE=text][,TEMP=n][,DATA=raw]"; a
	// tag that left an antenna: "-TAG=<uid>[,ANT=n]". DATA comes last, so its raw part may hold commas.
	private static readonly Regex scanModeTagRegex = new Regex(@"^([+-])TAG=([0-9A-Fa-f]+)((?:,(?:ANT|RSSI|TYPE|TEMP)=[^,]*)*)(?:,DATA=(.*))?$", RegexOptions.Singleline);

	#endregion



	#region Constructors

	/// <summary>
	/// A reader without a port (RfidNetworkReader derives from it). Events are raised through the
	/// SynchronizationContext of the creating thread; without one they are raised directly.
	/// </summary>
	public RfidReader() {

		this.context = SynchronizationContext.Current;

		this.RequestTimeout = DefaultRequestTimeout;

	}



	/// <summary>
	/// A reader on a serial port: opens the port (throws if it can't) and starts the request worker.
	/// </summary>
	public RfidReader(string portName) : this() {

		this.portName = portName;

		MySerialPort = new SerialPort(portName, BaudRate, Parity.None, 8, StopBits.One);

		MySerialPort.Handshake = Handshake.None;

		MySerialPort.Encoding = Encoding.Latin1;

		MySerialPort.NewLine = "\r\n";

		MySerialPort.WriteTimeout = 1000;

		MySerialPort.DataReceived += new SerialDataReceivedEventHandler(MySerialPort_DataReceived);

		MySerialPort.Open();



		workerThread = new Thread(RequestWorker) { IsBackground = true, Name = "RfidReader " + portName };

		workerThread.Start();

	}



	/// <summary>
	/// A test reader: no port I/O; the commands with a test branch answer at once, the others are
	/// dropped. Its tags arrive from InitializeReader(), after the listeners are attached.
	/// </summary>
	public RfidReader(string testPortName, bool allowSoundPlay, bool allowHfPowerSet, int antennaCount, int tagCount, bool stressTest) : this() {

		this.portName = testPortName;

		this.IsTestReader = true;

		this.AllowSoundPlay = allowSoundPlay;

		this.AllowHfPowerSet = allowHfPowerSet;

		this.testAntennaCount = antennaCount;

		this.testTagCount = tagCount;

		this.testStress = stressTest;

		this.currentTestUid = this.createUID(1);

		this.currentTestAnt = 1;

		this.currentTestMem = "GALNEREL TAG MEMORY CONTENT              ";

	}

	#endregion



	#region Fields

	private readonly SynchronizationContext context;

	private string portName;

	private SerialPort MySerialPort;

	private Thread workerThread;

	private volatile bool closed;

	private int testAntennaCount;

	private int testTagCount;

	private bool testStress;

	private string currentTestUid;

	private short currentTestAnt;

	private string currentTestMem;

	// queue: one list per priority, the higher one is served first
	private readonly object queueLock = new object();

	private readonly List<Request> highPriorityQueue = new List<Request>();

	private readonly List<Request> defaultPriorityQueue = new List<Request>();

	// requests a helper thread waits for (ReadTagMemoryHelper, WriteTagMemoryHelper)
	private readonly Dictionary<Request, ManualResetEvent> requestDoneEvents = new Dictionary<Request, ManualResetEvent>();

	// answer lines and the timeout of the waiting request are handled one at a time
	private readonly object dispatchLock = new object();

	private readonly AutoResetEvent answerReceived = new AutoResetEvent(false);

	private readonly StringBuilder receiveBuffer = new StringBuilder();

	private volatile RequestType waitForConfirmation = RequestType.None;

	private Request currentRequest;

	private readonly object requestInfoLock = new object();

	private object requestAnswer;

	private string requestAssociatedUid;

	private bool[] requestBlocksToLock;

	private int ReadRegisterResponsesLeft;

	private int ReadConfigRegisterResponsesLeft;

	private int currentMemoryBlock;

	private bool readTagMemoryBlockSuccess;

	private bool writeTagMemoryBlockSuccess;

	// reader state
	private readonly List<RfidTag> tagList = new List<RfidTag>();

	private TagSystemInformation tagInformation;

	private readonly object tagInformationLock = new object();

	private byte[,] tagMemory;

	public readonly object tagMemoryLock = new object();

	private short[] tagMemoryReadWriteProgress;

	public readonly object tagMemoryReadWriteProgressLock = new object();

	private byte[] registerContent = new byte[256];

	private readonly object registerContentLock = new object();

	private byte[] configRegisterContent = new byte[256];

	private readonly object configRegisterContentLock = new object();

	private ScanModeFlags scanModeF = ScanModeFlags.Unknown;

	private readonly object scanModeFLock = new object();

	private ScanModeFlags scanModeFNew = ScanModeFlags.Unknown;

	private readonly object scanModeFNewLock = new object();

	private bool[] NewIsoModes;

	private short newHfFieldStatusToSet;

	// hold tag mode (demoMode): tags are not removed; showTags: held tags are shown
	private bool demoMode;

	private bool showTags = true;

	private readonly object demoModeLock = new object();

	// switching to HID mode: read config register 0, set its bit 0x40, reset
	private bool switchModeRegisterRead;

	// EMVCo test: 0 = select, 1 = transceive, 2 = deselect
	private int emvCoTestState;

	private bool emvCoTestHasFailed;

	private string emvCoTestMessage = "";

	private string emvCoErrorMessage = "";

	// firmware update
	private byte[] firmware;

	private int updateStep;

	private int currentUpdatePacket;

	private readonly object currentUpdatePacketLock = new object();

	private int totalUpdatePackets;

	private readonly object totalUpdatePacketsLock = new object();

	// 4B5B code: the 16 data symbols for the nibbles 0..F, then the control symbols Q I J K T R S H
	// (J = 0x18 starts a packet, T = 0x0D ends it).
	private readonly byte[] encodedBits = {
		0x1E, 0x09, 0x14, 0x15, 0x0A, 0x0B, 0x0E, 0x0F, 0x12, 0x13, 0x16, 0x17, 0x1A, 0x1B, 0x1C, 0x1D,
		0x00, 0x1F, 0x18, 0x11, 0x0D, 0x07, 0x19, 0x04 };

	private Regex parseForTagRegex;

	private Match parseForTagMatch;

	private readonly Regex parseReadAllTagsFromMemoryAnswerRegex = new Regex(@"\d+,\d+:.*", RegexOptions.Singleline);

	#endregion



	#region Properties

	/// <summary>
	/// Progress codes of a tag memory row besides -1 (not yet), 0 (failed), 1 (written) and 2 (read):
	/// the operation running on that row.
	/// </summary>
	public enum TagMemOperationStatus {

		READING = 3,

		WRITING = 4,

		ERASING = 5

	}



	public enum RequestPriority {

		Default,

		High

	}



	public string PortName {

		get { return portName; }

		internal set { portName = value; }

	}

	/// <summary>
	/// The catalogue name of the reader's kind.
	/// </summary>
	public string ReaderType { get; set; }

	public object objRef { get; set; }

	public bool AllowSoundPlay { get; set; }

	public bool AllowHfPowerSet { get; set; }

	public bool IsTestReader { get; private set; }

	public bool IsoselectEnabled { get; private set; }

	public int AntennaeCount { get; private set; }

	public string SerialNumber { get; set; }

	public string FirmwareVersion { get; private set; }

	public string FirmwareBuild { get; private set; }

	public string FirmwareDate { get; private set; }

	/// <summary>
	/// -1 while unknown.
	/// </summary>
	public short HfFieldStatus { get; private set; } = -1;

	/// <summary>
	/// ISO 15693, ISO 14443A, ISO 14443B; null while unknown.
	/// </summary>
	public bool[] IsoModes { get; private set; }

	public bool UpdateInProgress { get; private set; }

	/// <summary>
	/// Milliseconds a request waits for its next answer line before it fails.
	/// </summary>
	internal int RequestTimeout { get; set; }

	public TagSystemInformation TagInformation {

		get {

			lock (tagInformationLock) {

				return tagInformation;

			}

		}

		private set {

			lock (tagInformationLock) {

				tagInformation = value;

			}

		}

	}

	private List<RfidTag> TagList {

		get { return tagList; }

	}

	private RequestType WaitForConfirmation {

		get { return waitForConfirmation; }

		set { waitForConfirmation = value; }

	}

	private Request CurrentRequest {

		get { return currentRequest; }

		set { currentRequest = value; }

	}

	private object RequestAnswer {

		get { return requestAnswer; }

		set { requestAnswer = value; }

	}

	private string RequestAssociatedUid {

		get {

			lock (requestInfoLock) {

				return requestAssociatedUid;

			}

		}

		set {

			lock (requestInfoLock) {

				requestAssociatedUid = value;

			}

		}

	}

	private bool[] RequestBlocksToLock {

		get {

			lock (requestInfoLock) {

				return requestBlocksToLock;

			}

		}

		set {

			lock (requestInfoLock) {

				requestBlocksToLock = value;

			}

		}

	}

	private int CurrentMemoryBlock {

		get { return currentMemoryBlock; }

		set { currentMemoryBlock = value; }

	}

	#endregion



	#region Public Methods

	/// <summary>
	/// The start-up queries: reader information, antenna count, scan mode, HF field status and ISO
	/// modes. A test reader brings its antennas and tags instead.
	/// </summary>
	public void InitializeReader() {

		if (IsTestReader) {

			ConfigureTestReader(testAntennaCount, testTagCount);

			if (testStress) {

				Thread stressTestThread = new Thread(StressTest) { IsBackground = true };

				stressTestThread.Start();

			}

			return;

		}

		UpdateReaderInformations();

		UpdateAntennaeCount();

		UpdateScanMode();

		UpdateHfFieldStatus();

		UpdateIsoModes();

	}



	/// <summary>
	/// Closes the port and ends the request worker.
	/// </summary>
	public void CloseSerialPort() {

		closed = true;

		lock (queueLock) {

			Monitor.PulseAll(queueLock);

		}

		try {

			if (MySerialPort != null && MySerialPort.IsOpen)

				MySerialPort.Close();

		}

		catch (Exception) {

		}

	}



	/// <summary>
	/// A UID is 8 to 20 hexadecimal characters.
	/// </summary>
	public static bool IsValidUid(string uid) {

		return uid != null && Regex.IsMatch(uid, @"^[0-9A-Fa-f]{8,20}$");

	}



	public RfidReaderInfos Infos {

		get {

			return new RfidReaderInfos() {

				SerialNumber = this.SerialNumber,

				FirmwareVersion = this.FirmwareVersion,

				FirmwareBuild = this.FirmwareBuild,

				FirmwareDate = this.FirmwareDate

			};

		}

	}



	/// <summary>
	/// Hold tag mode: tags stay in the list when the reader no longer sees them. Starting it
	/// again while it is on keeps the tags hidden or shown as they are.
	/// </summary>
	public void StartHoldTagMode() {

		lock (tagList) {

			lock (demoModeLock) {

				if (demoMode)

					return;

				demoMode = true;

				showTags = true;

			}

		}

	}



	public void StopHoldTagMode() {

		lock (tagList) {

			lock (demoModeLock) {

				if (demoMode && !showTags)

					RaiseForAllTags(TagListAction.TagAdded);

				demoMode = false;

				showTags = true;

			}

		}

	}



	/// <summary>
	/// Shows the held tags again.
	/// </summary>
	public void StartDemo() {

		lock (tagList) {

			lock (demoModeLock) {

				if (!showTags)

					RaiseForAllTags(TagListAction.TagAdded);

				showTags = true;

			}

		}

	}



	/// <summary>
	/// Hides the held tags; they stay in the list.
	/// </summary>
	public void StopDemo() {

		lock (tagList) {

			lock (demoModeLock) {

				if (showTags)

					RaiseForAllTags(TagListAction.TagRemoved);

				showTags = false;

			}

		}

	}



	/// <summary>
	/// Drops every held tag.
	/// </summary>
	public void HoldTagModeRemoveAllTags() {

		lock (tagList) {

			lock (demoModeLock) {

				RaiseForAllTags(TagListAction.TagRemoved);

				tagList.Clear();

			}

		}

	}



	/// <summary>
	/// Sends the firmware to the reader's boot loader; false if there is nothing to send or no port.
	/// The reader asks for each packet with CAN; updateProgressChanged, updateSuccessful and
	/// updateFailed tell how it goes.
	/// </summary>
	public bool UpdateFirmware(byte[] newFirmware) {

		if (newFirmware == null || newFirmware.Length == 0 || IsTestReader || UpdateInProgress || MySerialPort == null || !MySerialPort.IsOpen)

			return false;

		lock (dispatchLock) {

			firmware = newFirmware;

			TotalUpdatePackets = (newFirmware.Length + 3) / 4;

			CurrentUpdatePacket = 0;

			updateStep = 1;

			UpdateInProgress = true;

		}

		OnUpdateStarted();

		try {

			MySerialPort.Write(encodedBits, 18, 1);

		}

		catch (Exception) {

			UpdateInProgress = false;

			OnUpdatedFailed();

		}

		return true;

	}

	#endregion



	#region Private Helpers

	private byte encode_4b5b(byte nibble) {

		return encodedBits[nibble & 0x0F];

	}



	/// <summary>
	/// Compares the firmware version with a version such as "2.06"; false while it is unknown.
	/// </summary>
	private bool FirmwareVersionGreaterOrEqualThan(string version) {

		decimal current, wanted;

		if (!decimal.TryParse(FirmwareVersion, NumberStyles.Number, CultureInfo.InvariantCulture, out current) ||

			!decimal.TryParse(version, NumberStyles.Number, CultureInfo.InvariantCulture, out wanted))

			return false;

		return current >= wanted;

	}



	/// <summary>
	/// Raises tagChanged with the action for a clone of every tag in the list, also while the tags
	/// are hidden. Called with tagList and demoModeLock held.
	/// </summary>
	private void RaiseForAllTags(TagListAction action) {

		foreach (RfidTag tag in tagList)

			RaiseInContext(tagChanged, h => h(this, new TagChangedEventArgs(action, tag.Clone() as RfidTag)));

	}



	private void LockTransponderBlock(string uid, int block) {

		AddRequestToQueue(new Request("AT+Lock," + uid + "," + block + "\r\n", RequestType.LockTransponderBlock), RequestPriority.High);

	}



	/// <summary>
	/// Reads the memory of the last visited tag block by block (a background thread).
	/// </summary>
	private void ReadTagMemoryHelper() {

		TagSystemInformation info = TagInformation;

		short[] progress = TagMemoryReadWriteProgress;

		if (info == null || TagMemory == null || progress == null) {

			OnReadTagMemoryFailed();

			return;

		}

		bool success = true;

		for (int block = 0; block < progress.Length; block++) {

			lock (tagMemoryReadWriteProgressLock)

				progress[block] = (short)TagMemOperationStatus.READING;

			OnReadWriteTagMemRowProgress(new ReadWriteTagMemProgressEventArgs(block, true));

			readTagMemoryBlockSuccess = false;

			ProcessRequestAndWait(new Request("AT+R," + info.Uid + "," + block + ",1\r\n", RequestType.GetTagMemoryBlock, new object[] { block }));

			if (!readTagMemoryBlockSuccess)

				success = false;

		}

		if (success)

			OnReadTagMemorySuccessful();

		else

			OnReadTagMemoryFailed();

	}



	/// <summary>
	/// Writes each block of the new memory that differs from TagMemory (a background thread). A
	/// written block is taken into TagMemory.
	/// </summary>
	private void WriteTagMemoryHelper(object toWrite) {

		TagMemoryToWrite memoryToWrite = toWrite as TagMemoryToWrite;

		TagSystemInformation info = TagInformation;

		short[] progress = TagMemoryReadWriteProgress;

		byte[,] newMemory = memoryToWrite.NewTagMemory;

		string uid = string.IsNullOrEmpty(memoryToWrite.Uid) ? (info == null ? null : info.Uid) : memoryToWrite.Uid;

		// The memory being written over; a scan-mode change may replace TagMemory meanwhile.
		byte[,] oldMemory = TagMemory;

		if (uid == null || oldMemory == null || progress == null)

			return;

		int blockSize = newMemory.GetLength(1);

		for (int block = 0; block < newMemory.GetLength(0) && block < progress.Length; block++) {

			bool changed = false, erase = true;

			lock (tagMemoryLock) {

				for (int i = 0; i < blockSize; i++) {

					if (block >= oldMemory.GetLength(0) || i >= oldMemory.GetLength(1) || oldMemory[block, i] != newMemory[block, i])

						changed = true;

					if (newMemory[block, i] != 0)

						erase = false;

				}

			}

			if (!changed)

				continue;

			lock (tagMemoryReadWriteProgressLock)

				progress[block] = (short)(erase ? TagMemOperationStatus.ERASING : TagMemOperationStatus.WRITING);

			OnReadWriteTagMemRowProgress(new ReadWriteTagMemProgressEventArgs(block, false));

			byte[] data = new byte[blockSize];

			for (int i = 0; i < blockSize; i++)

				data[i] = newMemory[block, i];

			writeTagMemoryBlockSuccess = false;

			lock (requestInfoLock) {

				RequestAssociatedUid = uid;

				RequestBlocksToLock = memoryToWrite.BlocksToLock;

			}

			ProcessRequestAndWait(new Request(new object[] { uid, "AT+Write," + uid + "," + (block * blockSize) + "," + blockSize + "\r", data }, RequestType.WriteTagMemoryBlock, new object[] { block }));

			if (writeTagMemoryBlockSuccess) {

				lock (tagMemoryLock) {

					for (int i = 0; i < blockSize && block < oldMemory.GetLength(0) && i < oldMemory.GetLength(1); i++)

						oldMemory[block, i] = newMemory[block, i];

				}

			}

		}

	}

	#endregion



	#region Request Queue

	private void AddRequestToQueue(Request request) {

		AddRequestToQueue(request, RequestPriority.Default);

	}



	/// <summary>
	/// Queues a request for the worker; a test reader sends nothing.
	/// </summary>
	private void AddRequestToQueue(Request request, RequestPriority priority) {

		if (IsTestReader || MySerialPort == null) {

			SignalRequestDone(request);

			return;

		}

		lock (queueLock) {

			if (priority == RequestPriority.High)

				highPriorityQueue.Add(request);

			else

				defaultPriorityQueue.Add(request);

			Monitor.PulseAll(queueLock);

		}

	}



	/// <summary>
	/// Queues a request and waits until the worker has finished it (not from an event handler).
	/// </summary>
	private void ProcessRequestAndWait(Request request) {

		ManualResetEvent done = new ManualResetEvent(false);

		lock (requestDoneEvents)

			requestDoneEvents[request] = done;

		AddRequestToQueue(request);

		done.WaitOne();

		done.Dispose();

	}



	private void SignalRequestDone(Request request) {

		ManualResetEvent done;

		lock (requestDoneEvents) {

			if (!requestDoneEvents.TryGetValue(request, out done))

				return;

			requestDoneEvents.Remove(request);

		}

		done.Set();

	}



	/// <summary>
	/// Sends one request at a time and waits until its parser has seen OK or ERROR. A request without
	/// an answer line for RequestTimeout milliseconds fails as if the reader had answered ERROR.
	/// </summary>
	private void RequestWorker() {

		while (!closed) {

			Request request = null;

			lock (queueLock) {

				while (!closed && (UpdateInProgress || (highPriorityQueue.Count == 0 && defaultPriorityQueue.Count == 0)))

					Monitor.Wait(queueLock, 100);

				if (closed)

					break;

				List<Request> queue = highPriorityQueue.Count > 0 ? highPriorityQueue : defaultPriorityQueue;

				request = queue[0];

				queue.RemoveAt(0);

			}

			try {

				bool sent;

				lock (dispatchLock) {

					answerReceived.Reset();

					sent = SendRequest(request);

				}

				while (sent && waitForConfirmation != RequestType.None) {

					if (answerReceived.WaitOne(RequestTimeout))

						continue;

					lock (dispatchLock) {

						if (waitForConfirmation != RequestType.None) {

							DispatchAnswer("ERROR");

							waitForConfirmation = RequestType.None;

						}

					}

				}

			}

			catch (Exception e) {

				waitForConfirmation = RequestType.None;

				OnReceivedErrorMessage(new StringEventArgs(e.Message));

			}

			SignalRequestDone(request);

		}

	}



	/// <summary>
	/// Sets what the request's parser reads and writes the request to the port. Called with
	/// dispatchLock held. False if nothing was sent.
	/// </summary>
	private bool SendRequest(Request request) {

		CurrentRequest = request;

		RequestAnswer = null;

		RequestType type = request.Type;

		object toSend = request.ToSend;

		switch (type) {

			case RequestType.ChangeScanMode:

				ScanModeFNew = ConvertScanModeToFlags((short)toSend);

				toSend = "AT+SCAN=" + (short)toSend + "\r\n";

				break;

			case RequestType.ChangeScanModeFlags:

				ScanModeFNew = (ScanModeFlags)toSend;

				toSend = ScanModeCommand(ScanModeFNew);

				break;

			case RequestType.ResetScanMode:

				ScanModeFNew = ScanModeF;

				toSend = ScanModeCommand(ScanModeFNew);

				break;

			case RequestType.ChangeHfFieldStatus:

				newHfFieldStatusToSet = (short)toSend;

				toSend = "AT+RF=" + newHfFieldStatusToSet + "\r\n";

				break;

			case RequestType.IsoSelection:

				NewIsoModes = (bool[])toSend;

				List<string> isoModes = new List<string>();

				if (NewIsoModes[0]) isoModes.Add("15");

				if (NewIsoModes[1]) isoModes.Add("14A");

				if (NewIsoModes[2]) isoModes.Add("14B");

				toSend = "AT+ISOSEL=" + string.Join(",", isoModes) + "\r\n";

				break;

			case RequestType.SetLEDState:

				GetSetLEDStateArgs led = (GetSetLEDStateArgs)toSend;

				toSend = "AT+LED," + led.Antenna + "=" + led.State + "\r\n";

				break;

			case RequestType.SwitchMode:

				// read config register 0, set its bit 0x40, then reset; each parser queues the next step
				if (!switchModeRegisterRead) {

					switchModeRegisterRead = true;

					type = RequestType.SwitchModeRead;

					ReadConfigRegisterResponsesLeft = 1;

					toSend = "AT+Config,0?\r";

				}

				else if ((ConfigRegisterContent[0] & 64) == 0) {

					byte value = (byte)(ConfigRegisterContent[0] | 64);

					type = RequestType.SwitchModeWrite;

					CurrentRequest = new Request(null, type, new object[] { new WriteConfigRegisterEventArgs() { Register = 0, Value = value } });

					toSend = "AT+Config,0=" + value.ToString("X2") + "\r";

				}

				else {

					switchModeRegisterRead = false;

					type = RequestType.SwitchModeReset;

					toSend = "ATZ1000\r\n";

				}

				break;

			case RequestType.ReadRegister:

			case RequestType.ReadConfigRegister:

				KeyValuePair<int, string> commands = (KeyValuePair<int, string>)toSend;

				if (type == RequestType.ReadRegister)

					ReadRegisterResponsesLeft = commands.Key;

				else

					ReadConfigRegisterResponsesLeft = commands.Key;

				toSend = commands.Value;

				break;

			case RequestType.GetTagMemoryBlock:

			case RequestType.WriteTagMemoryBlock:

				CurrentMemoryBlock = (int)request.Parameters[0];

				break;

			case RequestType.EMVcoTest:

				string command = (string)toSend;

				emvCoTestState = command.StartsWith("AT+Select") ? 0 : command.StartsWith("AT+Transceive") ? 1 : 2;

				break;

		}

		// uid-bound requests: { uid, command } or { uid, header, bytes }
		object[] parts = toSend as object[];

		if (parts != null) {

			if (type != RequestType.WriteTagMemoryBlock)

				RequestAssociatedUid = parts[0] as string;

			toSend = null;

		}

		waitForConfirmation = type;

		try {

			if (parts != null) {

				for (int i = 1; i < parts.Length; i++) {

					if (parts[i] is byte[])

						MySerialPort.Write((byte[])parts[i], 0, ((byte[])parts[i]).Length);

					else

						MySerialPort.Write((string)parts[i]);

				}

			}

			else

				MySerialPort.Write((string)toSend);

		}

		catch (Exception e) {

			DispatchAnswer("ERROR");

			waitForConfirmation = RequestType.None;

			OnReceivedErrorMessage(new StringEventArgs(e.Message));

			return false;

		}

		return true;

	}



	/// <summary>
	/// "AT+SCAN=" with the words the reader reports for the flags, or OFF.
	/// </summary>
	private static string ScanModeCommand(ScanModeFlags flags) {

		if ((flags & ScanModeFlags.Enable) == 0)

			return "AT+SCAN=OFF\r\n";

		List<string> words = new List<string>();

		if ((flags & ScanModeFlags.AC) != 0) words.Add("AC");

		if ((flags & ScanModeFlags.Ant) != 0) words.Add("ANT");

		if ((flags & ScanModeFlags.Rssi) != 0) words.Add("RSSI");

		if ((flags & ScanModeFlags.Data) != 0) words.Add("DATA");

		if ((flags & ScanModeFlags.Short) != 0) words.Add("SHORT");

		if ((flags & ScanModeFlags.Type) != 0) words.Add("TYPE");

		if ((flags & ScanModeFlags.Temperature) != 0) words.Add("TEMPERATURE");

		if ((flags & ScanModeFlags.Beep) != 0) words.Add("BEEP");

		return "AT+SCAN=ON" + (words.Count > 0 ? "," + string.Join(",", words) : "") + "\r\n";

	}

	#endregion



	#region Answer Dispatch

	private void MySerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e) {

		try {

			SerialPort port = (SerialPort)sender;

			int count = port.BytesToRead;

			if (count <= 0)

				return;

			byte[] bytes = new byte[count];

			count = port.Read(bytes, 0, count);

			lock (dispatchLock) {

				for (int i = 0; i < count; i++) {

					// while updating, each byte is a control answer of the boot loader
					if (UpdateInProgress)

						InterpretUpdateCommand(bytes[i]);

					else

						receiveBuffer.Append((char)bytes[i]);

				}

				string line;

				while ((line = TakeLine()) != null) {

					if (line.Length == 0)

						continue;

					try {

						DispatchAnswer(line);

					}

					catch (Exception ex) {

						OnReceivedErrorMessage(new StringEventArgs(ex.Message));

					}

					answerReceived.Set();

				}

			}

		}

		catch (Exception) {

		}

	}



	/// <summary>
	/// The next whole line in the receive buffer, without its line end; null if none is complete.
	/// A line with a length header runs on until its data is complete; a CR its data ends with stays.
	/// </summary>
	private string TakeLine() {

		string buffer = receiveBuffer.ToString();

		int searchFrom = 0;

		Match header = lengthHeaderRegex.Match(buffer);

		if (header.Success) {

			string length = header.Groups[2].Success ? header.Groups[2].Value : header.Groups[3].Success ? header.Groups[3].Value : header.Groups[4].Value;

			searchFrom = header.Length + Convert.ToInt32(length);

			if (searchFrom > buffer.Length)

				return null;

		}

		int end = buffer.IndexOf('\n', searchFrom);

		if (end < 0)

			return null;

		receiveBuffer.Remove(0, end + 1);

		return buffer.Substring(0, searchFrom) + buffer.Substring(searchFrom, end - searchFrom).TrimEnd('\r');

	}



	/// <summary>
	/// Hands an answer line to the parser of the waiting request. Tags reported in scan mode go to
	/// the scan mode parser whatever is waiting. Called with dispatchLock held.
	/// </summary>
	private void DispatchAnswer(string answer) {

		if (scanModeTagRegex.IsMatch(answer)) {

			ParseScanModeAnswer(answer);

			return;

		}

		switch (waitForConfirmation) {

			case RequestType.None:

				if (answer.StartsWith("ERROR"))

					OnReceivedErrorMessage(new StringEventArgs(answer));

				break;

			case RequestType.ChangeScanMode:

			case RequestType.ChangeScanModeFlags:

			case RequestType.ResetScanMode: ParseChangeScanModeFlagsAnswer(answer); break;

			case RequestType.UpdateScanMode: ParseUpdateScanModeAnswer(answer); break;

			case RequestType.UpdateAntennaCount: ParseUpdateAntennaCountAnswer(answer); break;

			case RequestType.UpdateTagInformations: ParseUpdateTagInformationsAnswer(answer); break;

			case RequestType.GetTagMemoryBlock: ParseGetTagMemoryBlockAnswer(answer); break;

			case RequestType.GetTagMemoryBunch: ParseGetTagMemoryBunchAnswer(answer); break;

			case RequestType.WriteTagMemoryBlock: ParseWriteTagMemoryBlockAnswer(answer); break;

			case RequestType.InventoryScan: ParseInventoryScanAnswer(answer); break;

			case RequestType.UpdateHfFieldStatus: ParseUpdateHfFieldStatusAnswer(answer); break;

			case RequestType.ChangeHfFieldStatus: ParseChangeHfFieldStatusAnswer(answer); break;

			case RequestType.PlaySound: ParsePlaySoundAnswer(answer); break;

			case RequestType.UpdateReaderInformations: ParseUpdateReaderInformationsAnswer(answer); break;

			case RequestType.SetHfPower: ParseSetHfPowerAnswer(answer); break;

			case RequestType.ActivateAntenna: ParseActivateAntennaAnswer(answer); break;

			case RequestType.IsoSelection: ParseIsoSelectionAnswer(answer); break;

			case RequestType.UpdateIsoMode: ParseUpdateIsoModeAnswer(answer); break;

			case RequestType.Reflect: ParseReflectAnswer(answer); break;

			case RequestType.ReadRegister: ParseReadRegisterAnswer(answer); break;

			case RequestType.WriteRegister: ParseWriteRegisterAnswer(answer); break;

			case RequestType.ReadConfigRegister: ParseReadConfigRegisterAnswer(answer, false); break;

			case RequestType.WriteConfigRegister: ParseWriteConfigRegisterAnswer(answer, false); break;

			case RequestType.ReaderReset: ParseReaderResetAnswer(answer, false); break;

			case RequestType.SwitchModeRead: ParseReadConfigRegisterAnswer(answer, true); break;

			case RequestType.SwitchModeWrite: ParseWriteConfigRegisterAnswer(answer, true); break;

			case RequestType.SwitchModeReset: ParseReaderResetAnswer(answer, true); break;

			case RequestType.GetLEDStateSingle: ParseGetLEDStateSingleAnswer(answer); break;

			case RequestType.GetLEDStateMulti: ParseGetAllLEDStatesAnswer(answer); break;

			case RequestType.SetLEDState: ParseSetLEDStateAnswer(answer); break;

			case RequestType.ReadTagMemory: ParseReadTagMemory(answer); break;

			case RequestType.WriteTagMemory: ParseWriteTagMemory(answer); break;

			case RequestType.GetChallenge: ParseGetChallengeAnswer(answer); break;

			case RequestType.TrfStandby: ParseTrfStandbyAnswer(answer); break;

			case RequestType.TrfWakeUp: ParseTrfWakeUpAnswer(answer); break;

			case RequestType.EMVcoTest: ParseEmvCoTestAnswer(answer); break;

			case RequestType.ChangeBatteryChargeState: ParseChangeBatteryChargeStateAnswer(answer); break;

			case RequestType.GetBatteryChargeState: ParseGetBatteryChargeStateAnswer(answer); break;

			case RequestType.ChangeBatteryChargeCurrent: ParseChangeBatteryChargeCurrentAnswer(answer); break;

			case RequestType.GetBatteryVoltage: ParseGetBatteryVoltageAnswer(answer); break;

			case RequestType.GetBatteryCapacity: ParseGetBatteryCapacityAnswer(answer); break;

			case RequestType.GetBatteryCurrent: ParseGetBatteryCurrentAnswer(answer); break;

			case RequestType.GetBatteryPercent: ParseGetBatteryPercentAnswer(answer); break;

			case RequestType.GetBatteryTimeRemaining: ParseGetBatteryTimeRemainingAnswer(answer); break;

			case RequestType.SetSigningKey: ParseSetSigningKeyAnswer(answer); break;

			case RequestType.SignTransponder: ParseSignTransponderAnswer(answer); break;

			case RequestType.VerifyTransponder: ParseVerifyTransponderAnswer(answer); break;

			case RequestType.Iso14443ATransceive: ParseTransceiveIso14443AAnswer(answer); break;

			case RequestType.Iso14443ASelect: ParseSelectIso14443AAnswer(answer); break;

			case RequestType.SetWriteTagToMemoryState: ParseSetWriteTagToMemoryStateAnswer(answer); break;

			case RequestType.GetWriteTagToMemoryState: ParseGetWriteTagToMemoryStateAnswer(answer); break;

			case RequestType.ReadTagFromMemory: ParseReadTagFromMemoryAnswer(answer); break;

			case RequestType.ReadAllTagsFromMemory: ParseReadAllTagsFromMemoryAnswer(answer); break;

			case RequestType.ClearReaderMemory: ParseClearReaderMemoryAnswer(answer); break;

			case RequestType.GetReaderMemorySize: ParseGetReaderMemorySizeAnswer(answer); break;

			case RequestType.SetWriteTagToMemoryMode: ParseSetWriteTagToMemoryModeAnswer(answer); break;

			case RequestType.GetWriteTagToMemoryMode: ParseGetWriteTagToMemoryModeAnswer(answer); break;

			case RequestType.SetWritePrepare: ParseSetWritePrepareAnswer(answer); break;

			case RequestType.GetWritePrepare: ParseGetWritePrepareAnswer(answer); break;

			case RequestType.ClearWritePrepare: ParseClearWritePrepareAnswer(answer); break;

			case RequestType.WritePrepare: ParseWritePrepareAnswer(answer); break;

			case RequestType.GetDeviceTime: ParseGetDeviceTimeAnswer(answer); break;

			case RequestType.WriteDisplay: ParseWriteDisplayAnswer(answer); break;

			default:

				// requests without answer data (LockTransponderBlock and others)
				if (answer.Equals("OK") || answer.StartsWith("ERROR"))

					waitForConfirmation = RequestType.None;

				break;

		}

	}

	#endregion



	#region Scan Mode, LED And Reflect Parsers



	/// <summary>
	/// A tag reported in scan mode. Without ANT the antenna is 1; RSSI, TYPE, TEMP and DATA are
	/// there as the scan mode flags ask.
	/// </summary>
	private void ParseScanModeAnswer(string answer) {

		Match match = scanModeTagRegex.Match(answer);

		string uid = match.Groups[2].Value;

		short antenna = 1, rssi = 0;

		string type = "";

		int temperature = 0;

		foreach (string field in match.Groups[3].Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {

			string name = field.Substring(0, field.IndexOf('='));

			string value = field.Substring(field.IndexOf('=') + 1);

			if (name == "ANT")

				antenna = Convert.ToInt16(value);

			else if (name == "RSSI")

				rssi = Convert.ToInt16(value);

			else if (name == "TYPE")

				type = value;

			else if (name == "TEMP")

				temperature = Convert.ToInt32(value);

		}

		if (match.Groups[1].Value == "-")

			RemoveRfidTagAntenna(uid, antenna);

		else if (match.Groups[4].Success)

			AddRfidTag(uid, rssi, 0, antenna, match.Groups[4].Value, 4, type, temperature);

		else

			AddRfidTag(uid, rssi, 0, antenna, null, 0, type, temperature);

	}



	/// <summary>
	/// "+LED,&lt;antenna&gt;=&lt;state&gt;" then OK.
	/// </summary>
	private void ParseGetLEDStateSingleAnswer(string answer) {

		Match match = Regex.Match(answer, @"^\+LED,(\d+)=(\d)");

		if (match.Success) {

			RequestAnswer = new LEDStateSingleEventArgs(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt16(match.Groups[2].Value));

		}

		else if (answer.Equals("OK")) {

			if (RequestAnswer != null)

				OnGetLEDStateSingleSuccessful(RequestAnswer as LEDStateSingleEventArgs);

			else

				OnGetLEDStateSingleFailed();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnGetLEDStateSingleFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	/// <summary>
	/// "+LED=&lt;one digit per antenna&gt;" then OK.
	/// </summary>
	private void ParseGetAllLEDStatesAnswer(string answer) {

		if (answer.StartsWith("+LED=")) {

			RequestAnswer = answer.Substring(5);

		}

		else if (answer.Equals("OK")) {

			if (RequestAnswer != null)

				OnGetAllLEDStatesSuccessful(new LEDStatesEventArgs((string)RequestAnswer));

			else

				OnGetAllLEDStatesFailed();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnGetAllLEDStatesFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	/// <summary>
	/// An ERROR sends the request again at high priority while it has retries left.
	/// </summary>
	private void ParseSetLEDStateAnswer(string answer) {

		GetSetLEDStateArgs led = CurrentRequest.ToSend as GetSetLEDStateArgs;

		if (answer.Equals("OK")) {

			OnSetLEDStateSuccessful(new LEDStateSingleEventArgs(led.Antenna, led.State));

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			if (led.Retries > 0)

				AddRequestToQueue(new Request(new GetSetLEDStateArgs(led.Antenna, led.State, (short)(led.Retries - 1)), RequestType.SetLEDState), RequestPriority.High);

			else

				OnSetLEDStateFailed(new LEDStateSingleEventArgs(led.Antenna, led.State));

			waitForConfirmation = RequestType.None;

		}

	}



	/// <summary>
	/// "+REFLECT,&lt;retries&gt;=&lt;answer&gt;" then OK; ERROR may carry a reason after a separator.
	/// </summary>
	private void ParseReflectAnswer(string answer) {

		Match match = Regex.Match(answer, @"^\+REFLECT,(\d+)=(.*)$");

		if (match.Success) {

			RequestAnswer = new ReflectEventArgs(match.Groups[2].Value, Convert.ToInt32(match.Groups[1].Value));

		}

		else if (answer.Equals("OK")) {

			if (RequestAnswer != null)

				OnReflectSuccessful(RequestAnswer as ReflectEventArgs);

			else

				OnReflectFailed(new ReflectEventArgs("", 0));

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnReflectFailed(new ReflectEventArgs(answer.Length > 6 ? answer.Substring(6).Trim() : "", 0));

			waitForConfirmation = RequestType.None;

		}

	}

	#endregion



	#region Event Raising

	/// <summary>
	/// Runs the handler through the reader's SynchronizationContext (posted, in order), or directly
	/// without one.
	/// </summary>
	private void RaiseInContext<T>(T handler, Action<T> raise) where T : Delegate {

		if (handler == null)

			return;

		if (context == null)

			raise(handler);

		else

			context.Post(state => raise(handler), null);

	}



	private void TriggerEventInGuiContext(EventHandler handler) {

		RaiseInContext(handler, h => h(this, EventArgs.Empty));

	}



	private void TriggerEventInContext<T>(EventHandler<T> handler, T args) {

		RaiseInContext(handler, h => h(this, args));

	}



	/// <summary>
	/// The success or failure event of a request whose parser reports through its type.
	/// </summary>
	private void TriggerEvent(bool success, RequestType type) {

		switch (type) {

			case RequestType.ChangeScanMode:

				TriggerEventInGuiContext(success ? changeScanModeSuccessful : changeScanModeFailed);

				break;

			case RequestType.UpdateScanMode:

				TriggerEventInGuiContext(success ? updateScanModeSuccessful : updateScanModeFailed);

				break;

			case RequestType.UpdateAntennaCount:

				TriggerEventInGuiContext(success ? updateAntennaCountSuccessful : updateAntennaCountFailed);

				break;

			case RequestType.UpdateTagInformations:

				TriggerEventInGuiContext(success ? tagSystemInformationReceived : tagSystemInformationNotReceived);

				break;

			case RequestType.UpdateIsoMode:

				// a reader that tells its ISO modes can select them
				if (success && IsoModes != null)

					IsoselectEnabled = true;

				TriggerEventInGuiContext(success ? updateIsoModesSuccessful : updateIsoModesFailed);

				break;

			case RequestType.IsoSelection:

				TriggerEventInGuiContext(success ? setIsoModesSuccessful : setIsoModesFailed);

				break;

		}

	}



	/// <summary>
	/// Hidden held tags (hold tag mode with the tags not shown) raise no tagChanged.
	/// </summary>
	private void OnTagChanged(TagChangedEventArgs e) {

		lock (demoModeLock) {

			if (demoMode && !showTags)

				return;

		}

		RaiseInContext(tagChanged, h => h(this, e));

	}

	private void OnReadWriteTagMemRowProgress(ReadWriteTagMemProgressEventArgs e) { RaiseInContext(readWriteTagMemRowProgress, h => h(this, e)); }

	private void OnReceivedErrorMessage(StringEventArgs e) { RaiseInContext(receivedErrorMessage, h => h(this, e)); }

	private void OnActivateAntennaSuccessful() { TriggerEventInGuiContext(activateAntennaSuccessful); }

	private void OnActivateAntennaFailed() { TriggerEventInGuiContext(activateAntennaFailed); }

	private void OnChangeBatteryChargeStateSuccessful() { TriggerEventInGuiContext(changeBatteryChargeStateSuccessful); }

	private void OnChangeBatteryChargeStateFailed() { TriggerEventInGuiContext(changeBatteryChargeStateFailed); }

	private void OnChangeBatteryCurrentSuccessful() { TriggerEventInGuiContext(changeBatteryCurrentSuccessful); }

	private void OnChangeBatteryCurrentFailed() { TriggerEventInGuiContext(changeBatteryCurrentFailed); }

	private void OnChangeHfFieldStatusSuccessful() { TriggerEventInGuiContext(changeHfFieldStatusSuccessful); }

	private void OnChangeHfFieldStatusFailed() { TriggerEventInGuiContext(changeHfFieldStatusFailed); }

	private void OnEmvCoTestSuccessful() { TriggerEventInGuiContext(emvCoTestSuccessful); }

	private void OnEmvCoTestFailed(StringEventArgs e) { RaiseInContext(emvCoTestFailed, h => h(this, e)); }

	private void OnGetBatteryCapacitySuccessful(IntegerEventArgs e) { RaiseInContext(getBatteryCapacitySuccessful, h => h(this, e)); }

	private void OnGetBatteryCapacityFailed() { TriggerEventInGuiContext(getBatteryCapacityFailed); }

	private void OnGetBatteryCurrentSuccessful(IntegerEventArgs e) { RaiseInContext(getBatteryCurrentSuccessful, h => h(this, e)); }

	private void OnGetBatteryCurrentFailed() { TriggerEventInGuiContext(getBatteryCurrentFailed); }

	private void OnGetBatteryPercentSuccessful(IntegerEventArgs e) { RaiseInContext(getBatteryPercentSuccessful, h => h(this, e)); }

	private void OnGetBatteryPercentFailed() { TriggerEventInGuiContext(getBatteryPercentFailed); }

	private void OnGetBatteryTimeRemainingSuccessful(IntegerEventArgs e) { RaiseInContext(getBatteryTimeRemainingSuccessful, h => h(this, e)); }

	private void OnGetBatteryTimeRemainingFailed() { TriggerEventInGuiContext(getBatteryTimeRemainingFailed); }

	private void OnGetBatteryVoltageSuccessful(IntegerEventArgs e) { RaiseInContext(getBatteryVoltageSuccessful, h => h(this, e)); }

	private void OnGetBatteryVoltageFailed() { TriggerEventInGuiContext(getBatteryVoltageFailed); }

	private void OnGetChallengeSuccessful(StringEventArgs e) { RaiseInContext(getChallengeSuccessful, h => h(this, e)); }

	private void OnGetChallengeFailed() { TriggerEventInGuiContext(getChallengeFailed); }

	private void OnGetReaderInformationsSuccessful() { TriggerEventInGuiContext(getReaderInformationsSuccessful); }

	private void OnGetReaderInformationsFailed() { TriggerEventInGuiContext(getReaderInformationsFailed); }

	private void OnGetLEDStateSingleSuccessful(LEDStateSingleEventArgs e) { RaiseInContext(getLEDStateSingleSuccessful, h => h(this, e)); }

	private void OnGetLEDStateSingleFailed() { TriggerEventInGuiContext(getLEDStateSingleFailed); }

	private void OnGetAllLEDStatesSuccessful(LEDStatesEventArgs e) { RaiseInContext(getAllLEDStatesSuccessful, h => h(this, e)); }

	private void OnGetAllLEDStatesFailed() { TriggerEventInGuiContext(getAllLEDStatesFailed); }

	private void OnHfFieldStatusUpdateSuccessful() { TriggerEventInGuiContext(hfFieldStatusUpdateSuccessful); }

	private void OnHfFieldStatusUpdateFailed() { TriggerEventInGuiContext(hfFieldStatusUpdateFailed); }

	private void OnInventoryScanComplete() { TriggerEventInGuiContext(inventoryScanComplete); }

	private void OnPlaySoundSuccessful() { TriggerEventInGuiContext(playSoundSuccessful); }

	private void OnPlaySoundFailed() { TriggerEventInGuiContext(playSoundFailed); }

	private void OnReadRegisterSuccessful(ReadRegisterEventArgs e) { RaiseInContext(readRegisterSuccessful, h => h(this, e)); }

	private void OnReadSelectedTagMemorySuccessful(TagMemoryChangedEventArgs e) { RaiseInContext(readSelectedTagMemorySuccessful, h => h(this, e)); }

	private void OnReadSelectedTagMemoryFailed(StringEventArgs e) { RaiseInContext(readSelectedTagMemoryFailed, h => h(this, e)); }

	private void OnReadTagMemorySuccessful() { TriggerEventInGuiContext(readTagMemorySuccessful); }

	private void OnReadTagMemoryFailed() { TriggerEventInGuiContext(readTagMemoryFailed); }

	private void OnReaderResetSuccessful() { TriggerEventInGuiContext(readerResetSuccessful); }

	private void OnReflectSuccessful(ReflectEventArgs e) { RaiseInContext(reflectSuccessful, h => h(this, e)); }

	private void OnReflectFailed(ReflectEventArgs e) { RaiseInContext(reflectFailed, h => h(this, e)); }

	private void OnSelectIso14443ASuccessful() { TriggerEventInGuiContext(selectIso14443ASuccessful); }

	private void OnSelectIso14443AFailed() { TriggerEventInGuiContext(selectIso14443AFailed); }

	private void OnSetHfPowerSuccessful() { TriggerEventInGuiContext(setHfPowerSuccessful); }

	private void OnSetHfPowerFailed() { TriggerEventInGuiContext(setHfPowerFailed); }

	private void OnSetLEDStateSuccessful(LEDStateSingleEventArgs e) { RaiseInContext(setLEDStateSuccessful, h => h(this, e)); }

	private void OnSetLEDStateFailed(LEDStateSingleEventArgs e) { RaiseInContext(setLEDStateFailed, h => h(this, e)); }

	private void OnSetSigningKeySuccessful() { TriggerEventInGuiContext(setSigningKeySuccessful); }

	private void OnSetSigningKeyFailed(StringEventArgs e) { RaiseInContext(setSigningKeyFailed, h => h(this, e)); }

	private void OnSignTransponderSuccessful(StringEventArgs e) { RaiseInContext(signTransponderSuccessful, h => h(this, e)); }

	private void OnSignTransponderFailed(StringEventArgs e) { RaiseInContext(signTransponderFailed, h => h(this, e)); }

	private void OnVerifyTransponderSuccessful(StringEventArgs e) { RaiseInContext(verifyTransponderSuccessful, h => h(this, e)); }

	private void OnVerifyTransponderFailed(StringEventArgs e) { RaiseInContext(verifyTransponderFailed, h => h(this, e)); }

	private void OnSwitchModeSuccessful() { TriggerEventInGuiContext(switchModeSuccessful); }

	private void OnSwitchModeFailed() { switchModeRegisterRead = false; TriggerEventInGuiContext(switchModeFailed); }

	private void OnTransceiveIso14443ASuccessful(ByteArrayEventArgs e) { RaiseInContext(transceiveIso14443ASuccessful, h => h(this, e)); }

	private void OnTransceiveIso14443AFailed() { TriggerEventInGuiContext(transceiveIso14443AFailed); }

	private void OnTrfStandbySuccessful() { TriggerEventInGuiContext(trfStandbySuccessful); }

	private void OnTrfStandbyFailed() { TriggerEventInGuiContext(trfStandbyFailed); }

	private void OnTrfWakeUpSuccessful() { TriggerEventInGuiContext(trfWakeUpSuccessful); }

	private void OnTrfWakeUpFailed() { TriggerEventInGuiContext(trfWakeUpFailed); }

	private void OnUpdateAntennaCountSuccessful() { TriggerEventInGuiContext(updateAntennaCountSuccessful); }

	private void OnUpdateStarted() { TriggerEventInGuiContext(updateStarted); }

	private void OnUpdateProgressChanged() { TriggerEventInGuiContext(updateProgressChanged); }

	private void OnUpdatedSuccessful() { TriggerEventInGuiContext(updateSuccessful); }

	private void OnUpdatedFailed() { TriggerEventInGuiContext(updateFailed); }

	private void OnWriteSelectedTagMemorySuccessful(MemoryContentArgs e) { RaiseInContext(writeSelectedTagMemorySuccessful, h => h(this, e)); }

	private void OnWriteSelectedTagMemoryFailed(MemoryContentArgs e) { RaiseInContext(writeSelectedTagMemoryFailed, h => h(this, e)); }

	#endregion



	#region Events

	public event TagChangedEventHandler tagChanged;

	public event StringEventHandler receivedErrorMessage;

	public event EventHandler activateAntennaSuccessful;

	public event EventHandler activateAntennaFailed;

	public event EventHandler changeBatteryChargeStateSuccessful;

	public event EventHandler changeBatteryChargeStateFailed;

	public event EventHandler changeBatteryCurrentSuccessful;

	public event EventHandler changeBatteryCurrentFailed;

	public event EventHandler changeHfFieldStatusSuccessful;

	public event EventHandler changeHfFieldStatusFailed;

	public event EventHandler changeScanModeSuccessful;

	public event EventHandler changeScanModeFailed;

	public event EventHandler emvCoTestSuccessful;

	public event StringEventHandler emvCoTestFailed;

	public event IntegerEventHandler getBatteryCapacitySuccessful;

	public event EventHandler getBatteryCapacityFailed;

	public event IntegerEventHandler getBatteryCurrentSuccessful;

	public event EventHandler getBatteryCurrentFailed;

	public event IntegerEventHandler getBatteryPercentSuccessful;

	public event EventHandler getBatteryPercentFailed;

	public event IntegerEventHandler getBatteryTimeRemainingSuccessful;

	public event EventHandler getBatteryTimeRemainingFailed;

	public event IntegerEventHandler getBatteryVoltageSuccessful;

	public event EventHandler getBatteryVoltageFailed;

	public event StringEventHandler getChallengeSuccessful;

	public event EventHandler getChallengeFailed;

	public event EventHandler getReaderInformationsSuccessful;

	public event EventHandler getReaderInformationsFailed;

	public event GetLEDStateSingleEventHandler getLEDStateSingleSuccessful;

	public event EventHandler getLEDStateSingleFailed;

	public event GetAllLEDStatesEventHandler getAllLEDStatesSuccessful;

	public event EventHandler getAllLEDStatesFailed;

	public event EventHandler hfFieldStatusUpdateSuccessful;

	public event EventHandler hfFieldStatusUpdateFailed;

	public event EventHandler inventoryScanComplete;

	public event EventHandler playSoundSuccessful;

	public event EventHandler playSoundFailed;

	public event ReadRegisterEventHandler readRegisterSuccessful;

	public event TagMemoryChangedEventHandler readSelectedTagMemorySuccessful;

	public event StringEventHandler readSelectedTagMemoryFailed;

	public event EventHandler readTagMemorySuccessful;

	public event EventHandler readTagMemoryFailed;

	public event ReadWriteTagMemRowProgressEventHandler readWriteTagMemRowProgress;

	public event EventHandler readerResetSuccessful;

	public event ReflectEventHandler reflectSuccessful;

	public event ReflectEventHandler reflectFailed;

	public event EventHandler selectIso14443ASuccessful;

	public event EventHandler selectIso14443AFailed;

	public event EventHandler setHfPowerSuccessful;

	public event EventHandler setHfPowerFailed;

	public event EventHandler setIsoModesSuccessful;

	public event EventHandler setIsoModesFailed;

	public event GetLEDStateSingleEventHandler setLEDStateSuccessful;

	public event GetLEDStateSingleEventHandler setLEDStateFailed;

	public event EventHandler setSigningKeySuccessful;

	public event StringEventHandler setSigningKeyFailed;

	public event StringEventHandler signTransponderSuccessful;

	public event StringEventHandler signTransponderFailed;

	public event StringEventHandler verifyTransponderSuccessful;

	public event StringEventHandler verifyTransponderFailed;

	public event EventHandler switchModeSuccessful;

	public event EventHandler switchModeFailed;

	public event EventHandler tagSystemInformationReceived;

	public event EventHandler tagSystemInformationNotReceived;

	public event ByteArrayEventHandler transceiveIso14443ASuccessful;

	public event EventHandler transceiveIso14443AFailed;

	public event EventHandler trfStandbySuccessful;

	public event EventHandler trfStandbyFailed;

	public event EventHandler trfWakeUpSuccessful;

	public event EventHandler trfWakeUpFailed;

	public event EventHandler updateAntennaCountSuccessful;

	public event EventHandler updateAntennaCountFailed;

	public event EventHandler updateIsoModesSuccessful;

	public event EventHandler updateIsoModesFailed;

	public event EventHandler updateScanModeSuccessful;

	public event EventHandler updateScanModeFailed;

	public event EventHandler updateStarted;

	public event EventHandler updateProgressChanged;

	public event EventHandler updateSuccessful;

	public event EventHandler updateFailed;

	public event WriteMemoryContentEventHandler writeSelectedTagMemorySuccessful;

	public event WriteMemoryContentEventHandler writeSelectedTagMemoryFailed;

	#endregion

}

}
