/*
 * Watches a local Windows service and talks to it over a duplex net.tcp WCF channel. It mirrors
 * the service's objects into local dictionaries: fpOpenConnector key/values, network readers keyed
 * by "RR<digits>" control units, and tag attribute maps keyed by control units starting with
 * "TAG". StartWcfCommunication must run first; it checks the service is installed, starts a
 * one-second status poll, builds the client, subscribes with a 30-second ping, and then calls Dump
 * to clear local state and request a full resend. Replies and create, change and destroy notices
 * all feed the same dictionaries. Every outgoing event is posted to the SynchronizationContext
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.ServiceModel;
using ReaderManagement.LowLevelService;
using System.Timers;
using System.Text.RegularExpressions;

namespace ReaderManagement
{
	public class NetworkManager
	{
		#region Network-Definition
		#region fields
		/// <summary>
		/// Exact service name matched in CheckForWcfService and used to open the ServiceController.
		/// </summary>
		private const String WCFSERVICENAME = "fpOpenConnector-service";
		/// <summary>
		/// Address of the local low-level service.
		/// </summary>
		public static String WcfServiceAddress = "net.tcp://localhost/LowLevelService";

		/// <summary>
		/// Every event in this class is raised through Post on this context, so handlers run
		/// asynchronously on its thread rather than on the timer or WCF thread.
		/// </summary>
		private SynchronizationContext context;
		private Manager myManager;
		/// <summary>
		/// Replaced on every InitWcfCommunication; the previous client is aborted first.
		/// </summary>
		private LowLevelServiceClient myLowLevelServiceClient;
		/// <summary>
		/// A new instance is built on each connect, so its four notification handlers are attached
		/// once per instance and never pile up across reconnects.
		/// </summary>
		private WcfCallbacks myWcfCallbacks;
		private ServiceController myServiceController;
		/// <summary>
		/// Created only after a successful subscription; it pings the service every 30 seconds.
		/// </summary>
		private System.Timers.Timer subscriptionTimer;
		private bool wcfServiceIsInstalled;
		private System.Timers.Timer serviceControllerStatusUpdateTimer;
		/// <summary>
		/// Status seen at the previous poll; only a difference from it triggers reconnect and Dump.
		/// </summary>
		private ServiceControllerStatus lastServiceControllerStatus;
		private object myManagerLock = new object();
		private object myServiceControllerLock = new object();
		private object wcfServiceIsInstalledLock = new object();
		private Dictionary<string, DeviceBridge> deviceBridges = new Dictionary<string, DeviceBridge>();
		/// <summary>
		/// Values of the M_FPOPENCONNECTOR control unit, key by key as reported by the service.
		/// </summary>
		private Dictionary<string, string> fpOpenConnector = new Dictionary<string, string>();
		private object fpOpenConnectorLock = new object();
		/// <summary>
		/// Network readers keyed by their full control unit name, for example "RR12".
		/// </summary>
		private Dictionary<string, RfidNetworkReader> networkReader = new Dictionary<string, RfidNetworkReader>();
		private object networkReaderLock = new object();
		/// <summary>
		/// Raw attribute map of each tag keyed by its control unit; keys read here include "uid",
		/// "rrident", "antenna", "rssi", "blocksize" and "dataspace".
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> tagList = new Dictionary<string, Dictionary<string, string>>();
		private object tagListLock = new object();
		#endregion
		#endregion

		#region Konstruktoren - Instanzmethoden
		#region public
		#region constructors
		/// <summary>
		/// Only stores the context and manager; nothing connects until StartWcfCommunication is
		/// called.
		/// </summary>
		public NetworkManager(SynchronizationContext context, Manager manager)
		{
			this.context = context;
			MyManager = manager;
		}
		#endregion

		#region properties - accessors und events
		#region Multithread-Lock
		/// <summary>
		/// These accessors lock only around reading or writing the reference, not around use of the
		/// object returned.
		/// </summary>
		public Manager MyManager
		{
			get
			{
				lock (myManagerLock)
				{
					return myManager;
				}
			}
			set
			{
				lock (myManagerLock)
				{
					myManager = value;
				}
			}
		}

		public ServiceController MyServiceController
		{
			get
			{
				lock (myServiceControllerLock)
				{
					return myServiceController;
				}
			}
			set
			{
				lock (myServiceControllerLock)
				{
					myServiceController = value;
				}
			}
		}

		public bool WcfServiceIsInstalled
		{
			get
			{
				lock (wcfServiceIsInstalledLock)
				{
					return wcfServiceIsInstalled;
				}
			}
			set
			{
				lock (wcfServiceIsInstalledLock)
				{
					wcfServiceIsInstalled = value;
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Raised after Dump empties the connector values and after replies or change notices fill
		/// them in.
		/// </summary>
		public event EventHandler fpOpenConnectorSpecChanged;

		/// <summary>
		/// Raised by the one-second poll whenever the service status differs from the last one
		/// seen.
		/// </summary>
		public event EventHandler serviceControllerStatusChange;

		public event EventHandler subscribeToLowLevelServiceFailed;

		public event EventHandler subscribeToLowLevelServiceSuccessful;

		/// <summary>
		/// Raised when Start, Stop or Restart of the service throws any exception.
		/// </summary>
		public event EventHandler userHasNotRequestedRights;

		/// <summary>
		/// Raised on every CheckForWcfService call, whether the service was found or not.
		/// </summary>
		public event EventHandler wcfServiceStatusUpdated;
		#endregion
		#endregion

		#region subroutines - ausführende Methoden

		public void StartWcfCommunication()
		{
			// The order matters: the controller must exist before its Status is read, and the
			// client must exist before subscribing or before Dump sends Common_GetAsync. If the
			// service is missing, WcfServiceIsInstalled stays false and every later public call
			// returns at once.
			if (CheckForWcfService())
			{
				InitServiceController();
				InitWcfCommunication();
				SubscribeToLowLevelService();
				Dump();
			}
		}

		#region StartWcfCommunication subroutines
		private bool CheckForWcfService()
		{
			// Linear scan of all installed services, comparing names exactly.
			foreach (ServiceController service in ServiceController.GetServices())
			{
				if (service.ServiceName == WCFSERVICENAME)
				{
					WcfServiceIsInstalled = true;
					TriggerEventInGuiContext(wcfServiceStatusUpdated);
					return true;
				}
			}
			WcfServiceIsInstalled = false;
			TriggerEventInGuiContext(wcfServiceStatusUpdated);
			return false;
		}

		private void InitServiceController()
		{
			if (!WcfServiceIsInstalled) { return; }

			MyServiceController = new ServiceController(WCFSERVICENAME);
			// The starting status is recorded so that the first timer tick reacts only to a real
			// change.
			lastServiceControllerStatus = MyServiceController.Status;

			// With AutoReset, Elapsed fires every 1000 ms on a thread-pool thread, not on the
			// context thread.
			serviceControllerStatusUpdateTimer = new System.Timers.Timer();
			serviceControllerStatusUpdateTimer.Interval = 1000;
			serviceControllerStatusUpdateTimer.Elapsed += new ElapsedEventHandler(serviceControllerStatusUpdateTimer_Elapsed);
			serviceControllerStatusUpdateTimer.AutoReset = true;
			serviceControllerStatusUpdateTimer.Start();
		}

		private void InitWcfCommunication()
		{
			if (!WcfServiceIsInstalled) { return; }
			try
			{
				// The client and callbacks are created on a background thread, and Join blocks
				// until it ends, so myWcfCallbacks is set before the handlers below are attached.
				Thread startupThread = new Thread(StartupCallbackReceiver) {IsBackground = true};
				startupThread.Start();
				startupThread.Join();

				myWcfCallbacks.createNotice += new WcfCallbacks.NotificationEvent(myWcfCallbacks_createNotice);
				myWcfCallbacks.destroyNotice += new WcfCallbacks.NotificationEvent(myWcfCallbacks_destroyNotice);
				myWcfCallbacks.asyncGetReply += new WcfCallbacks.NotificationEvent(myWcfCallbacks_asyncGetReply);
				myWcfCallbacks.changeNotice += new WcfCallbacks.NotificationEvent(myWcfCallbacks_changeNotice);
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method initWcfCommunication : {0}", ex.Message);
			}
		}

		/// <summary>
		/// Reads fpOpenConnector and data of the with Network-Devices connected RFID-Readers from the lowlevel Service.
		/// </summary>
		public void Dump()
		{
			// Empties the local mirror and then asks the service to resend everything; the answers
			// arrive one control unit at a time in myWcfCallbacks_asyncGetReply.
			if (!WcfServiceIsInstalled) { return; }
			try
			{
				// The dictionary is replaced rather than cleared, so a caller still holding the
				// old one keeps its old contents.
				FpOpenConnector = new Dictionary<string, string>();

				lock (networkReaderLock)
				{
					// Keys are copied first because removing from a Dictionary while enumerating
					// it throws; each reader gets a ReaderRemoved event before it is removed.
					List<string> networkReaderKeys = new List<string>();
					foreach (KeyValuePair<string, RfidNetworkReader> entry in networkReader)
					{
						networkReaderKeys.Add(entry.Key);
					}
					foreach (string networkReaderKey in networkReaderKeys)
					{
						OnReaderListChanged(new ReaderListChangedEventArgs(networkReaderKey, ReaderListAction.ReaderRemoved, false));
						networkReader.Remove(networkReaderKey);
					}
				}
				lock (tagListLock)
				{
                    // Tags are cleared with the same copy-then-remove pattern, but no TagRemoved
                    // events are raised here.
                    List<string> taglistKeys = new List<string>();
                    foreach (KeyValuePair<string, Dictionary<string, string>> entry in TagList)
                    {
                        taglistKeys.Add(entry.Key);
                    }
                    foreach (string taglistKey in taglistKeys)
					{
						TagList.Remove(taglistKey);
					}
				}

				
				// Listeners see the emptied connector data before any reply fills it again.
				TriggerEventInGuiContext(fpOpenConnectorSpecChanged);

				// The resend request goes out only while the service is Running; otherwise the
				// mirror stays empty until a status change calls Dump again.
				if (MyServiceController.Status == ServiceControllerStatus.Running)
				{
					myLowLevelServiceClient.Common_GetAsync(null, null, null);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method Dump : {0}", ex.Message);
			}

		}

		public Dictionary<string, DeviceBridge> DeviceBridges
		{
			get
			{
				lock (deviceBridges)
				{
					return deviceBridges;
				}
			}
			set
			{
				lock (deviceBridges)
				{
					deviceBridges = value;
				}
			}
		}

		/// <summary>
		/// Each reply names one control unit and carries parallel arrays: changes holds the keys
		/// and newValues the values at the same index.
		/// </summary>
		void myWcfCallbacks_asyncGetReply(WcfCallbacks.NotificationEventArgs args)
		{
			Console.WriteLine("REPLY  : " + args.sControlUnit);

			try
			{
				// Every key i is set to newValues[i], and missing keys are added; for example,
				// changes {"a","b"} with newValues {"1","2"} gives a=1 and b=2, followed by one
				// change event for the whole batch.
				if (args.sControlUnit == "M_FPOPENCONNECTOR")
				{
					for (int i = 0; i < args.changes.Length; i++)
					{
						if (FpOpenConnector.ContainsKey(args.changes[i]))
						{
							FpOpenConnector[args.changes[i]] = args.newValues[i];
						}
						else
						{
							FpOpenConnector.Add(args.changes[i], args.newValues[i]);
						}
					}
					TriggerEventInGuiContext(fpOpenConnectorSpecChanged);
				}
				// Matches "RR" followed only by digits, so "RR12" matches but "RR" and "RR1x" do
				// not.
				Regex regex = new Regex(@"^RR\d+$");
				if (regex.Match(args.sControlUnit).Success)
				{
					AddNetworkReader(args);
				}
				// Anchored only at the start, so any control unit beginning with "TAG" counts as a
				// tag.
				Regex tagRegex = new Regex(@"^TAG");
				if (tagRegex.Match(args.sControlUnit).Success)
				{
					AddRfidTag(args);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method myWcfCallbacks_asyncGetReply : {0}", ex.Message);
			}
		}

		/// <summary>
		/// Reads only the "dbid" entry, as the serial number; Dictionary.Add throws if the control
		/// unit is already present.
		/// </summary>
		private void AddDeviceBridge(WcfCallbacks.NotificationEventArgs args)
		{
			DeviceBridge newDeviceBridge = new DeviceBridge();

			// Werte Einlesen
			for (int i = 0; i < args.changes.Length; i++)
			{
				string paraItem = args.changes[i];

				if (paraItem == "dbid")
				{
					newDeviceBridge.SerialNumber = args.newValues[i];
				}
			}
			DeviceBridges.Add(args.sControlUnit, newDeviceBridge);
		}

		private void AddNetworkReader(WcfCallbacks.NotificationEventArgs args)
		{
			// Only the first notice for a control unit creates a reader; later notices for the
			// same key change nothing, because none of their values are read here.
			lock (networkReaderLock)
			{
				if (!NetworkReader.ContainsKey(args.sControlUnit))
				{
					RfidNetworkReader rfidReader = new RfidNetworkReader(this);

					// Substring(2) drops the "RR" prefix, so "RR12" gives serial "12".
					rfidReader.SerialNumber = args.sControlUnit.Substring(2);
					// The reader list and GetReader name the reader by its control unit.
					rfidReader.PortName = args.sControlUnit;

					NetworkReader.Add(args.sControlUnit, rfidReader);
					OnReaderListChanged(new ReaderListChangedEventArgs(args.sControlUnit, ReaderListAction.ReaderAdded, false));
				}
			}
		}

		/// <summary>
		/// Merges the notice's key/value pairs into the tag's map and, once the map holds
		/// "rrident", reports the tag as added or updated.
		/// </summary>
		private void AddRfidTag(WcfCallbacks.NotificationEventArgs args)
		{
			lock (tagListLock)
			{
				Dictionary<string, string> tag;
				if (TagList.TryGetValue(args.sControlUnit, out tag))
				{
					// If changes or newValues is null, a known tag is left as it is and no event
					// is raised.
					if (args.changes != null && args.newValues != null)
					{
                        // newTag marks the notice in which "rrident" first arrives for a tag
                        // already stored, so that moment is reported as TagAdded rather than
                        // TagUpdated.
                        bool newTag = false;
						for (int i = 0; i < args.changes.Length; i++)
						{
							if (tag.ContainsKey(args.changes[i]))
							{
								tag[args.changes[i]] = args.newValues[i];
							}
							else
							{
								tag.Add(args.changes[i], args.newValues[i]);
                                if (args.changes[i] == "rrident")
                                {
                                    newTag = true;
                                }
							}
						}
						string rrIdent;
						if (tag.TryGetValue("rrident", out rrIdent))
						{
                            if (newTag)
                            {
                                // CreateTag builds the event's tag from every stored entry that
                                // shares this uid, not just this one.
                                OnTagChanged(new NetworkTagChangedEventArgs(TagListAction.TagAdded, rrIdent, CreateTag(tag["uid"])));
                            }
                            else
                            {
                                OnTagChanged(new NetworkTagChangedEventArgs(TagListAction.TagUpdated, rrIdent, CreateTag(tag["uid"])));
                            }
						}
					}
				}
				else
				{
					// A first sighting is stored even without attributes; TagAdded is raised now
					// only if "rrident" is already present, otherwise the newTag path raises it
					// later.
					tag = new Dictionary<string, string>();
					if (args.changes != null && args.newValues != null)
					{
						for (int i = 0; i < args.changes.Length; i++)
						{
							if (tag.ContainsKey(args.changes[i]))
							{
								tag[args.changes[i]] = args.newValues[i];
							}
							else
							{
								tag.Add(args.changes[i], args.newValues[i]);
							}
						}
					}
					// The entry is stored before CreateTag runs, so the RfidTag in the event
					// includes it.
					TagList.Add(args.sControlUnit, tag);
					string rrIdent;
					if (tag.TryGetValue("rrident", out rrIdent))
					{
						OnTagChanged(new NetworkTagChangedEventArgs(TagListAction.TagAdded, rrIdent, CreateTag(tag["uid"])));
					}
				}
			}
		}

		/// <summary>
		/// Runs every second; on a status change it reconnects when the service is Running and
		/// always calls Dump, so a stop clears all readers and tags.
		/// </summary>
		void serviceControllerStatusUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (!WcfServiceIsInstalled) { return; }
			// While this lock is held, Start, Stop and Restart wait; the lock is reentrant, so the
			// MyServiceController getter inside still works.
			lock (myServiceControllerLock)
			{
				// Refresh is needed because ServiceController caches Status until it is refreshed.
				MyServiceController.Refresh();
				if (lastServiceControllerStatus != MyServiceController.Status)
				{
					lastServiceControllerStatus = MyServiceController.Status;
					if (MyServiceController.Status == ServiceControllerStatus.Running)
					{
						InitWcfCommunication();
						SubscribeToLowLevelService();
					}
					Dump();
					TriggerEventInGuiContext(serviceControllerStatusChange);
				}
			}
		}

		/// <summary>
		/// Versucht den Network-Service zu beenden.
		/// </summary>
		public void StopNetworkService()
		{
			if (!WcfServiceIsInstalled) { return; }
			try
			{
				lock (myServiceControllerLock)
				{
					MyServiceController.Stop();
				}
			}
			catch (Exception)
			{
				TriggerEventInGuiContext(userHasNotRequestedRights);
			}

		}

		/// <summary>
		/// Versucht den Network-Service zu starten.
		/// </summary>
		public void StartNetworkService()
		{
			if (!WcfServiceIsInstalled) { return; }
			try
			{
				lock (myServiceControllerLock)
				{
					MyServiceController.Start();
				}
			}
			catch (Exception)
			{
				TriggerEventInGuiContext(userHasNotRequestedRights);
			}

		}

		/// <summary>
		/// Versucht den Network-Service zu stoppen und wieder zu starten.
		/// </summary>
		public void RestartNetworkService()
		{
			if (!WcfServiceIsInstalled) { return; }
			try
			{
				lock (myServiceControllerLock)
				{
					// WaitForStatus waits up to 10 seconds for Stopped; if it throws, Start is
					// skipped and userHasNotRequestedRights is raised.
					MyServiceController.Stop();
					myServiceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
					myServiceController.Start();
				}
			}
			catch (Exception)
			{
				TriggerEventInGuiContext(userHasNotRequestedRights);
			}

		}



		public Dictionary<string, string> FpOpenConnector
		{
			get
			{
				lock (fpOpenConnectorLock)
				{
					return fpOpenConnector;
				}
			}
			set
			{
				lock (fpOpenConnectorLock)
				{
					fpOpenConnector = value;
				}
			}
		}


		/// <summary>
		/// Versucht eine Subscription zum lowlevel Service durchzuführen.
		/// </summary>
		public bool SubscribeToLowLevelService()
		{
			// Returns true only when the service is Running and Common_Subscribe returns true;
			// every other path raises subscribeToLowLevelServiceFailed.
			if (!WcfServiceIsInstalled) { return false; }
			try
			{
				if (MyServiceController.Status == ServiceControllerStatus.Running)
				{
					bool success = myLowLevelServiceClient.Common_Subscribe();
					if (success)
					{
						// The old keep-alive timer is disposed so that a resubscription leaves
						// only one timer pinging.
						if (subscriptionTimer != null) subscriptionTimer.Dispose();
						subscriptionTimer = new System.Timers.Timer();
						subscriptionTimer.Interval = 30000;
						subscriptionTimer.Elapsed += new ElapsedEventHandler(subscriptionTimer_Elapsed);
						subscriptionTimer.AutoReset = true;
						subscriptionTimer.Start();

						TriggerEventInGuiContext(subscribeToLowLevelServiceSuccessful);
						return true;
					}
					else
					{
						TriggerEventInGuiContext(subscribeToLowLevelServiceFailed);
						return false;
					}
				}
				else
				{
					TriggerEventInGuiContext(subscribeToLowLevelServiceFailed);
					return false;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method SubscribeToLowLevelService : {0}", ex.Message);
				TriggerEventInGuiContext(subscribeToLowLevelServiceFailed);
				return false;
			}
		}
		#endregion

		/// <summary>
		/// Runs on the startup thread from InitWcfCommunication.
		/// </summary>
		private void StartupCallbackReceiver()
		{
			if (!WcfServiceIsInstalled) { return; }
			try
			{
				myWcfCallbacks = new WcfCallbacks(context);
				if (myLowLevelServiceClient != null) myLowLevelServiceClient.Abort();
				// The InstanceContext wraps the callbacks so that the service can call back over
				// this channel; the binding uses NetTcpBinding defaults.
				myLowLevelServiceClient = new LowLevelServiceClient(new InstanceContext(myWcfCallbacks), new NetTcpBinding(), new EndpointAddress(WcfServiceAddress));
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method StartupCallbackReceiver : {0}", ex.Message);
			}
		}

		void subscriptionTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// A failed ping is only logged; resubscribing happens only when the status poll sees a
			// change.
			if (!WcfServiceIsInstalled) { return; }
			try
			{
				myLowLevelServiceClient.Common_Ping();
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method subscriptionTimer_Elapsed : {0}", ex.Message);
			}
		}

		/// <summary>
		/// Add the IP-Adresse to the WCF Service for connection to the Hardware RFID-Modul.
		/// </summary>
		/// <param name="ip">IP-Address</param>
		/// <param name="rwCom">The community word for the read/write communication</param>
		/// <param name="trapCom">The community word for the trap-communication</param>
		public void AddNetworkDeviceV2(string ip, string rwCom, string trapCom)
		{
			if (!WcfServiceIsInstalled) { return; }
			// The two community words go to Common_Config in this fixed order with type "rfid2";
			// nothing is sent unless the service is Running, and no result is reported.
			string[] dataList = new string[2] { rwCom, trapCom };
			try
			{
				if (MyServiceController.Status == ServiceControllerStatus.Running)
				{
					myLowLevelServiceClient.Common_Config(ip, "rfid2", dataList);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method AddNetworkDeviceV2 : {0}", ex.Message);
			}
		}

		/// <summary>
		/// Add the IP-Adresse to the WCF Service for connection to the Hardware RFID-Modul.
		/// </summary>
		/// <param name="ip">IP-Address</param>
		/// <param name="authentication">The authentication phrase</param>
		/// <param name="encryption">The encryption phrase</param>
		/// <param name="userName">The username to login</param>
		public void AddNetworkDeviceV3(string ip, string userName, string authentication, string encryption)
		{
			if (!WcfServiceIsInstalled) { return; }
			// User name, authentication and encryption phrases go in this fixed order with type
			// "rfid3"; the same Running check applies.
			string[] dataList = new string[3] { userName, authentication, encryption };
			try
			{
				if (MyServiceController.Status == ServiceControllerStatus.Running)
				{
					myLowLevelServiceClient.Common_Config(ip, "rfid3", dataList);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("EXCEPTION in method AddNetworkDeviceV3 : {0}", ex.Message);
			}
		}

		public Dictionary<string, RfidNetworkReader> NetworkReader
		{
			get
			{
				lock (networkReader)
				{
					return networkReader;
				}
			}
			set
			{
				lock (networkReader)
				{
					networkReader = value;
				}
			}
		}

		public Dictionary<string, Dictionary<string, string>> TagList
		{
			get
			{
				lock (tagListLock)
				{
					return tagList;
				}
			}
			set
			{
				lock (tagListLock)
				{
					tagList = value;
				}
			}
		}

		/// <summary>
		/// Handles readers and tags the same way replies do, but ignores M_FPOPENCONNECTOR.
		/// </summary>
		void myWcfCallbacks_createNotice(WcfCallbacks.NotificationEventArgs args)
		{
			Console.WriteLine("CREATE : " + args.sControlUnit);
			Regex regex = new Regex(@"^RR\d+$");
			if (regex.Match(args.sControlUnit).Success)
			{
				AddNetworkReader(args);
			}
			Regex tagRegex = new Regex(@"^TAG");
			if (tagRegex.Match(args.sControlUnit).Success)
			{
				AddRfidTag(args);
			}
		}

		/// <summary>
		/// Returns one RfidTag per distinct uid among entries whose "rrident" equals ident, and an
		/// empty list when none match.
		/// </summary>
		public List<RfidTag> CreateTagList(string ident)
		{
			lock (tagListLock)
			{
				List<RfidTag> tags = new List<RfidTag>();
				foreach (KeyValuePair<string, Dictionary<string, string>> item in TagList)
				{
					string rrIdent;
					string uid;
					if (item.Value.TryGetValue("rrident", out rrIdent) && item.Value.TryGetValue("uid", out uid) && rrIdent == ident)
					{
						bool tagExists = false;
						for (int i = 0; i < tags.Count; i++)
						{
							if (tags[i].Uid == uid)
							{
								tagExists = true;
								break;
							}
						}
						if (!tagExists)
						{
							// CreateTag gathers every entry with this uid regardless of its
							// rrident, so antennas from all such entries end up on the tag.
							RfidTag tag = CreateTag(uid);
							if (tag != null)
							{
								tags.Add(tag);
							}
						}
					}
				}
				return tags;
			}
		}

		/// <summary>
		/// Builds one RfidTag from every entry with the given uid: the first match supplies uid,
		/// data and block size, and each further match only adds an antenna. Returns null when
		/// nothing matches; the lock is reentrant, so calls from AddRfidTag still work.
		/// </summary>
		public RfidTag CreateTag(string uid)
		{
			lock (tagListLock)
			{
				RfidTag resultTag = null;
                foreach (KeyValuePair<string, Dictionary<string, string>> item in TagList)
				{
					string curUid = "";
					if (item.Value.TryGetValue("uid", out curUid) && uid == curUid)
					{
                        int curAntenna = 0;
						short curRssiValue = 0;

						if (item.Value.ContainsKey("antenna"))
						{
                            curAntenna = Convert.ToInt32(item.Value["antenna"]);
						}
						if (item.Value.ContainsKey("rssi"))
						{
                            // The stored RSSI is one less than the reported value, so an "rssi" of
                            // "5" becomes 4.
                            curRssiValue = (short)(Convert.ToInt32(item.Value["rssi"]) - 1);
						}

						if (resultTag == null)
						{
							string dataSpace = null;
							int blockSize = 0;
							string blockSizeStr = "";

							// The data is decoded only when both "blocksize" and "dataspace"
							// exist; otherwise the data stays null and the block size 0.
							if (item.Value.TryGetValue("blocksize", out blockSizeStr) 
								&& item.Value.TryGetValue("dataspace", out dataSpace))
							{
								// Space-separated hex bytes each become one character; for
								// example, "0A 00 FF" becomes the characters with codes 10, 0 and
								// 255.
								string[] dataArray = dataSpace.Split(new char[] { ' ' });
								dataSpace = "";
								for (int i = 0; i < dataArray.Length; i++)
								{
									dataSpace += ConvertToByte(dataArray[i]);
								}
								blockSize = Convert.ToInt32(blockSizeStr);
							}
							resultTag = new RfidTag(item.Value["uid"], new RfidAntenna(curAntenna, curRssiValue, 0), dataSpace, blockSize);
						}
						else
						{
							resultTag.AddAntenna(new RfidAntenna(curAntenna, curRssiValue, 0));
						}
					}
				}
				return resultTag;
			}
		}

		public string ConvertToByte(string hexValue)
		{
			// Empty text, "00" and unparsable text all give a single character with code 0, so
			// every token adds exactly one character.
			string result = ((char)0).ToString();
			if (hexValue != "" && hexValue != "00")
			{
				try
				{
					result = ((char)Convert.ToUInt32(hexValue, 16)).ToString();
				}
				catch (Exception)
				{
					result = ((char)0).ToString();
				}
			}
			return result;
		}

		public RfidNetworkReader GetReader(string rrIdent)
		{
			// A null check comes first because Dictionary.TryGetValue throws on a null key.
			if (rrIdent == null) return null;
			lock (networkReaderLock)
			{
				RfidNetworkReader reader;
				if (NetworkReader.TryGetValue(rrIdent, out reader))
				{
					return reader;
				}
				else
				{
					return null;
				}
			}
		}

		void myWcfCallbacks_destroyNotice(WcfCallbacks.NotificationEventArgs args)
		{
			Console.WriteLine("DESTR. : " + args.sControlUnit);
			// Removal uses the full control unit name; ReaderRemoved is posted even if no reader
			// was stored under it.
			Regex regex = new Regex(@"^RR\d+$");
			Match match = regex.Match(args.sControlUnit);
			if (match.Success)
			{
				lock (networkReaderLock)
				{
					NetworkReader.Remove(match.Value);
					OnReaderListChanged(new ReaderListChangedEventArgs(match.Value, ReaderListAction.ReaderRemoved, false));
				}
			}
			Regex tagRegex = new Regex(@"^TAG");
			match = tagRegex.Match(args.sControlUnit);
			if (match.Success)
			{
				lock (tagListLock)
				{
					Dictionary<string, string> tag;
					string rrIdent;
					// TagRemoved is raised only for a known tag that has "rrident"; CreateTag runs
					// before the removal, so the event's tag still includes this entry.
					if (TagList.TryGetValue(args.sControlUnit, out tag) 
						&& tag.TryGetValue("rrident", out rrIdent))
					{
						OnTagChanged(new NetworkTagChangedEventArgs(TagListAction.TagRemoved, rrIdent, CreateTag(tag["uid"])));
					}
					TagList.Remove(args.sControlUnit);
				}
			}
		}

		void myWcfCallbacks_changeNotice(WcfCallbacks.NotificationEventArgs args)
		{
			Console.WriteLine("CHANGE : " + args.sControlUnit);

			if (args.sControlUnit == "M_FPOPENCONNECTOR")
			{
				// Unlike the reply handler, the indexer adds or overwrites each key, and one
				// change event is posted per key rather than per batch.
				for (int i = 0; i < args.changes.Length; i++)
				{
					FpOpenConnector[args.changes[i]] = args.newValues[i];
					TriggerEventInGuiContext(fpOpenConnectorSpecChanged);
				}  
			}
			Regex regex = new Regex(@"^RR\d+$");
			if (regex.Match(args.sControlUnit).Success)
			{
                // A change notice for an unknown reader adds it; for a known reader nothing
                // happens.
                AddNetworkReader(args);
			}
			Regex tagRegex = new Regex(@"^TAG");
			if (tagRegex.Match(args.sControlUnit).Success)
			{
				AddRfidTag(args);
			}
            
		}
		#endregion
		#endregion
		#endregion

		#region Event - Definitionen

		#region protected virtual on[EventName]
		public event ReaderListChangedEventHandler readerListChanged;

		protected virtual void OnReaderListChanged(ReaderListChangedEventArgs e)
		{
			if (readerListChanged != null)
			{
				// The subscriber check happens when posting, but the handler field is read only
				// when the posted delegate runs on the context's thread.
				context.Post(delegate(object innerArgs)
				{
					readerListChanged(this, e);
				}, e);
			}
		}

		public event NetworkTagChangedEventHandler tagChanged;

		protected virtual void OnTagChanged(NetworkTagChangedEventArgs e)
		{
			if (tagChanged != null)
			{
				context.Post(delegate(object innerArgs)
				{
					tagChanged(this, e);
				}, e);
			}
		}

		protected virtual void TriggerEventInGuiContext(EventHandler eventHandler)
		{
			// The handler delegate is captured when this is called, so subscribers added before
			// the post runs are not invoked.
			if (eventHandler != null)
			{
				context.Post(delegate(object innerArgs)
				{
					eventHandler(this, EventArgs.Empty);
				}, null);
			}
		}

		protected virtual void TriggerEventInGuiContext(EventHandler eventHandler, EventArgs args)
		{
			if (eventHandler != null)
			{
				context.Post(delegate(object innerArgs)
				{
					eventHandler(this, args);
				}, args);
			}
		}

		#endregion
		#endregion
	}
}
