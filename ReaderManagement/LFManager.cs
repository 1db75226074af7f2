using System;
using System.Collections.Generic;
using System.Threading;

namespace ReaderManagement
{
	/// <summary>
	/// Finds the LF sensor readers (RfidReaderTI_LF_MDR2) on the serial ports the manager does not
	/// use and tells of readers added and removed through the manager's synchronization context.
	/// </summary>
	public class LFManager
	{
		#region fields
		private SynchronizationContext context;
		private Manager myManager;
		private List<RfidReaderTI_LF_MDR2> readerList = new List<RfidReaderTI_LF_MDR2>();
		private object readerListLock = new object();
		private bool scanInProgress;
		private object scanInProgressLock = new object();
		#endregion

		#region Konstruktoren - Instanzmethoden
		public LFManager(SynchronizationContext context, Manager manager)
		{
			this.context = context;
			myManager = manager;
		}

		/// <summary>
		/// Starts one scan of the free serial ports; false while a scan is running.
		/// </summary>
		public bool ScanOnce()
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
			scanThread.Start();
			return true;
		}

		/// <summary>
		/// A port whose answer to the measure request is a sensor reading holds an LF reader.
		/// </summary>
		private void Scan()
		{
			SynchronizationContext.SetSynchronizationContext(context);
			try
			{
				foreach (string portName in myManager.PortNames())
				{
					RfidReaderTI_LF_MDR2 reader;
					lock (myManager.portProbeLock)
					{
						if (myManager.PortInUse(portName))
						{
							continue;
						}
						string answer = Manager.Probe(portName, RfidReaderTI_LF_MDR2.MEASUREREQUEST);
						if (answer == null || !RfidReaderTI_LF_MDR2.AnswerRegex.IsMatch(answer))
						{
							continue;
						}
						try
						{
							reader = new RfidReaderTI_LF_MDR2(portName);
						}
						catch (Exception ex)
						{
							Console.WriteLine("EXCEPTION in method Scan : {0}", ex.Message);
							continue;
						}
						lock (readerListLock)
						{
							readerList.Add(reader);
						}
					}
					OnLFReaderListChanged(new LFReaderListChangedEventArgs(ReaderListAction.ReaderAdded, reader));
				}
			}
			finally
			{
				lock (scanInProgressLock)
				{
					scanInProgress = false;
				}
			}
		}

		/// <summary>
		/// Closes and drops every LF reader.
		/// </summary>
		public void RemoveReader()
		{
			List<RfidReaderTI_LF_MDR2> removed;
			lock (readerListLock)
			{
				removed = new List<RfidReaderTI_LF_MDR2>(readerList);
				readerList.Clear();
			}
			foreach (RfidReaderTI_LF_MDR2 reader in removed)
			{
				reader.CloseSerialPort();
				OnLFReaderListChanged(new LFReaderListChangedEventArgs(ReaderListAction.ReaderRemoved, reader));
			}
		}

		internal bool PortInUse(string portName)
		{
			lock (readerListLock)
			{
				return readerList.Exists(reader => reader.PortName == portName);
			}
		}

		internal void CloseAllPorts()
		{
			lock (readerListLock)
			{
				foreach (RfidReaderTI_LF_MDR2 reader in readerList)
				{
					reader.CloseSerialPort();
				}
			}
		}
		#endregion

		#region Event - Definitionen
		public event LFReaderListChangedEventHandler LFreaderListChanged;

		protected virtual void OnLFReaderListChanged(LFReaderListChangedEventArgs e)
		{
			context.Post(delegate(object innerArgs)
			{
				if (LFreaderListChanged != null)
				{
					LFreaderListChanged(this, e);
				}
			}, e);
		}
		#endregion
	}
}
