/*
 * Drives a stepper-motor board over a serial port by queueing five-byte command frames that one
 * background worker thread sends one at a time. Each public Set, Start, Stop or Update call wraps
 * a Request with three callbacks: one that builds the frame from the settings when the worker
 * dequeues it, one that checks the bytes gathered by the DataReceived handler, and one run if no
 * accepted reply arrives in time. The worker and the receive handler meet through
 * awaitResponseLock, AwaitResponse and currentRequest, and Monitor.Wait and Pulse end the wait.
 * Settings are guarded by objLock, and results are raised as events through an optional
 * SynchronizationContext. The port can be found by FTDI device description, and settings can be
 * loaded from an XML file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using FTD2XX_NET;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.IO;


namespace ReaderManagement.Devices.DRV8811EVM
{
	/// <summary>
	/// Instances come from the CreateDRV8811 factories or from the constructor with an open port.
	/// The constructor starts a worker thread that loops while the port is open, so CloseSerialPort
	/// is what lets that thread leave its loop.
	/// </summary>
	public class DRV8811
	{
		#region [Attributes]
		/// <summary>
		/// How long the worker waits for a reply before it calls the request's timeout handler.
		/// </summary>
		protected static long REQUEST_TIMEOUT_MS = 5000;

		/// <summary>
		/// Line settings that InitSerialPort applies to a port before it is opened: 9600 baud, 8
		/// data bits, no parity, one stop bit, and 1000 ms read and write timeouts.
		/// </summary>
		protected static int SP_BAUD_RATE = 9600;
		protected static StopBits SP_STOP_BITS = StopBits.One;
		protected static Parity SP_PARITY = Parity.None;
		protected static int SP_DATA_BITS = 8;
		protected static int SP_READ_TIMEOUT = 1000;
		protected static int SP_WRITE_TIMEOUT = 1000;
		protected static Encoding SP_ENCODING = Encoding.ASCII;

		/// <summary>
		/// GetDeviceComPort picks an FTDI device whose description equals this text, ignoring case,
		/// and whose serial number starts with the next prefix.
		/// </summary>
		protected static readonly string FTDI_MOTOR_DESCRIPTION = "Stepper motor control";
		protected static readonly string FTDI_MOTOR_SERIAL_NUMBER_START = "KTS";

		/// <summary>
		/// These defaults are both the initial field values and the fallbacks SetConfigFromFile
		/// uses for missing or unreadable attributes.
		/// </summary>
		public static readonly MotorStates DEFAULT_MOTOR_STATE = MotorStates.Disabled;
		public static readonly MotorDirections DEFAULT_MOTOR_DIRECTION = MotorDirections.Forward;
		public static readonly MotorSteps DEFAULT_MOTOR_STEPS = MotorSteps.Full;
		public static readonly MotorSynchRecirculations DEFAULT_MOTOR_SYNCH_RECIRCULATION = MotorSynchRecirculations.Enabled;
		public static readonly double DEFAULT_CURRENT_VREF = 0.0;
		public static readonly int DEFAULT_MOVE_STEP_COUNT = 1;
		public static readonly int DEFAULT_PULSES_PER_SECOND = 1000;
		public static readonly byte DEFAULT_ACCELERATION_RATE = 50;
		public static readonly byte DEFAULT_TIME_BASE = 1;
		#endregion


		/// <summary>
		/// Snapshot of the speed settings, taken under objLock when a step request is queued, so
		/// later property changes do not alter a request already waiting in the queue.
		/// </summary>
		protected class StepSpeedConfig
		{
			public int PulsePerSecond { get; set; }
			public byte AccelerationRate { get; set; }
			public byte TimeBase { get; set; }
			public int Steps { get; set; }
		}

		#region [Request]
		/// <summary>
		/// One queued command. Content starts null and is filled by InitRequest on the worker
		/// thread just before sending; Args carries the caller's values, which the callbacks read
		/// back through currentRequest.
		/// </summary>
		protected class Request
		{
			public Request(byte[] content, object args, Func<bool> initRequest, Func<List<byte>, bool> parseResponse, Action<object> triggerTimeout)
			{
				this.Content = content;
				this.Args = args;
				this.InitRequest = initRequest;
				this.ParseResponse = parseResponse;
				this.TriggerTimeout = triggerTimeout;
			}

			public byte[] Content { get; set; }
			public Func<bool> InitRequest { get; protected set; }
			/// <summary>
			/// ParseResponse is handed the shared receive buffer, which grows by up to three bytes
			/// per pass. Returning true ends the wait; returning false leaves the receive handler
			/// to keep or drop the bytes.
			/// </summary>
			public Func<List<byte>, bool> ParseResponse { get; protected set; }
			/// <summary>
			/// TriggerTimeout receives Args and runs on the worker thread when the wait expires
			/// with AwaitResponse still set.
			/// </summary>
			public Action<object> TriggerTimeout { get; protected set; }
			public object Args { get; set; }
		}
		#endregion

		#region [Trigger Events]

		#region [MotorState]
		public event EventHandler motorStateChanged;
		/// <summary>
		/// Raised from the MotorState setter, so it fires on every assignment, including both the
		/// build step and the reply step of SetMotorState(double, MotorStates).
		/// </summary>
		protected virtual void OnMotorStateChanged()
		{
			TriggerEventInGuiContext(motorStateChanged);
		}
		#endregion

		#region [MotorSteps]
		/// <summary>
		/// Handlers get Success true with a null Obj after an accepted reply, or Success false with
		/// the request's Args after a timeout.
		/// </summary>
		public delegate void RequestEventHandler(Object sender, RequestEventArgs e);

		public event RequestEventHandler motorStepsChanged;
		protected virtual void OnMotorStepsChanged(bool success, object obj)
		{
			TriggerEventInGuiContext(motorStepsChanged, new RequestEventArgs(success, obj));
		}
		#endregion

		#region [MotorDirection]
		public event RequestEventHandler motorDirectionChanged;
		protected virtual void OnMotorDirectionChanged(bool success, object obj)
		{
			TriggerEventInGuiContext(motorDirectionChanged, new RequestEventArgs(success, obj));
		}
		#endregion

		#region [MotorSynchRecirculation]
		public event RequestEventHandler motorSynchRecirculationChanged;
		protected virtual void OnMotorSynchRecirculationChanged(bool success, object obj)
		{
			TriggerEventInGuiContext(motorSynchRecirculationChanged, new RequestEventArgs(success, obj));
		}
		#endregion

		#region [CurrentVref]
		public event RequestEventHandler currentVRefChanged;
		protected virtual void OnCurrentVRefChanged(bool success, object obj)
		{
			TriggerEventInGuiContext(currentVRefChanged, new RequestEventArgs(success, obj));
		}
		#endregion

		#region [Pulse Step]
		public event RequestEventHandler pulseStep;
		protected virtual void OnPulseStep(bool success, object obj)
		{
			TriggerEventInGuiContext(pulseStep, new RequestEventArgs(success, obj));
		}

		public event RequestEventHandler moveSteps;
		protected virtual void OnMoveSteps(bool success, object obj)
		{
			TriggerEventInGuiContext(moveSteps, new RequestEventArgs(success, obj));
		}
		#endregion

		#region [IsRunning]
		public event EventHandler isRunningChanged;
		/// <summary>
		/// Raised from the IsRunning setter, which StartSteps and StopSteps call while building
		/// their frames, before any reply.
		/// </summary>
		protected virtual void OnIsRunningChanged()
		{
			TriggerEventInGuiContext(isRunningChanged);
		}
		#endregion

		#region [Steps]
		public event RequestEventHandler stepsStarted;
		protected virtual void OnStepsStarted(bool success, object obj)
		{
			TriggerEventInGuiContext(stepsStarted, new RequestEventArgs(success, obj));
		}

		public event RequestEventHandler stepsStopped;
		protected virtual void OnStepsStopped(bool success, object obj)
		{
			TriggerEventInGuiContext(stepsStopped, new RequestEventArgs(success, obj));
		}

		public event RequestEventHandler stepsUpdated;
		protected virtual void OnStepsUpdated(bool success, object obj)
		{
			TriggerEventInGuiContext(stepsUpdated, new RequestEventArgs(success, obj));
		}
		#endregion

		#region [RequestEventArgs]
		public class RequestEventArgs : EventArgs
		{
			public RequestEventArgs(bool Success, object obj)
			{
				this.Success = Success;
				this.Obj = obj;
			}

			public Boolean Success { get; private set; }
			public object Obj { get; private set; }
		}
		#endregion
		#endregion

		#region [Properties]

		#region [MotorState]
		/// <summary>
		/// Guards all motor and speed settings. The properties below lock it, and the request build
		/// callbacks hold it while they read several settings and build a frame; the lock is
		/// reentrant, so property access inside those blocks works.
		/// </summary>
		protected object objLock = new object();

		protected MotorStates motorState = DEFAULT_MOTOR_STATE;
		public MotorStates MotorState
		{
			get
			{
				lock (objLock)
				{
					return motorState;
				}
			}
			// The change event is raised while objLock is held; with no synchronization context
			// the handlers run inside that lock.
			protected set
			{
				lock (objLock)
				{
					motorState = value;
					OnMotorStateChanged();
				}
			}
		}
		#endregion

		#region [MotorDirection]

		protected MotorDirections motorDirection = DEFAULT_MOTOR_DIRECTION;
		public MotorDirections MotorDirection
		{
			get
			{
				lock (objLock)
				{
					return motorDirection;
				}
			}
			// Unlike MotorState, this setter raises no event; motorDirectionChanged comes only
			// from SetMotorDirection's reply or timeout.
			protected set
			{
				lock (objLock)
				{
					motorDirection = value;
				}
			}
		}
		#endregion

		#region [MotorSteps]
		// step mode
		protected MotorSteps motorStep = DEFAULT_MOTOR_STEPS;
		public MotorSteps MotorStep
		{
			get
			{
				lock (objLock)
				{
					return motorStep;
				}
			}
			protected set
			{
				lock (objLock)
				{
					motorStep = value;
				}
			}
		}
		#endregion

		#region [MotorSynchRecirculation]

		// synch recirculation
		protected MotorSynchRecirculations motorSynchRecirculation = DEFAULT_MOTOR_SYNCH_RECIRCULATION;
		public MotorSynchRecirculations MotorSynchRecirculation
		{
			get
			{
				lock (objLock)
				{
					return motorSynchRecirculation;
				}
			}
			protected set
			{
				lock (objLock)
				{
					motorSynchRecirculation = value;
				}
			}
		}

		#endregion

		#region [CurrentVref]
		protected double currentVRef = DEFAULT_CURRENT_VREF;
		public double CurrentVRef
		{
			get
			{
				lock (objLock)
				{
					return currentVRef;
				}
			}
			protected set
			{
				lock (objLock)
				{
					currentVRef = value;
				}
			}
		}
		#endregion

		#region [Pulse Step]
		protected int moveStepCount = DEFAULT_MOVE_STEP_COUNT;
		public int MoveStepCount
		{
			get
			{
				lock (objLock)
				{
					return moveStepCount;
				}
			}
			// Clamped to 1..65535 because StartMoveSteps sends the count in two bytes: 0 becomes 1
			// and 70000 becomes 65535.
			set
			{
				lock (objLock)
				{
					if (value < 1)
					{
						value = 1;
					}
					else if (value > 65535)
					{
						value = 65535;
					}
					moveStepCount = value;
				}
			}
		}

		#endregion

		#region [IsRunning]

		protected bool isRunning = false;
		public bool IsRunning
		{
			get
			{
				lock (objLock)
				{
					return isRunning;
				}
			}
			protected set
			{
				lock (objLock)
				{
					isRunning = value;
					OnIsRunningChanged();
				}
			}
		}
		#endregion

		#region [Steps]
		protected int pulsePerSecond = DEFAULT_PULSES_PER_SECOND;
		public int PulsePerSecond
		{
			get
			{
				lock (objLock)
				{
					return pulsePerSecond;
				}
			}
			// Clamped to 62..2000 so ComputePPSEncoding never divides by zero and its result fits
			// two frame bytes: 4000000 / 62 = 64516 and 4000000 / 2000 = 2000.
			set
			{
				lock (objLock)
				{
					if (value < 62)
					{
						value = 62;
					}
					else if (value > 2000)
					{
						value = 2000;
					}
					pulsePerSecond = value;
				}
			}
		}

		protected byte accelerationRate = DEFAULT_ACCELERATION_RATE;
		public byte AccelerationRate
		{
			get
			{
				lock (objLock)
				{
					return accelerationRate;
				}
			}
			// Any byte value is taken unchecked; StartSteps, StopSteps and UpdateSteps send it as
			// frame byte 3.
			set
			{
				lock (objLock)
				{
					accelerationRate = value;
				}
			}
		}

		protected byte timeBase = DEFAULT_TIME_BASE;
		public byte TimeBase
		{
			get
			{
				lock (objLock)
				{
					return timeBase;
				}
			}
			// Any byte value is taken unchecked and sent as frame byte 4 by the same three step
			// requests.
			set
			{
				lock (objLock)
				{
					timeBase = value;
				}
			}
		}
		#endregion

		#endregion

		#region [Construct]
		/// <summary>
		/// Every access below goes through the SerialPort property, which locks on the port object.
		/// </summary>
		private SerialPort serialPort = new SerialPort();

		/// <summary>
		/// requestQueueLock guards requestQueue and the set and reset of waitHandle, so an enqueue
		/// cannot slip between the worker finding the queue empty and resetting the handle.
		/// </summary>
		protected object requestQueueLock = new object();
		protected LinkedList<Request> requestQueue = new LinkedList<Request>();

		/// <summary>
		/// The worker waits on this monitor after a write, and the receive handler pulses it when a
		/// reply is accepted; it also guards awaitResponse.
		/// </summary>
		protected object awaitResponseLock = new object();

		/// <summary>
		/// Manual-reset event that stays signalled while requests wait; only the worker resets it,
		/// after finding the queue empty.
		/// </summary>
		protected ManualResetEvent waitHandle;

		/// <summary>
		/// Written only by the worker; the receive handler and the request callbacks read it to
		/// reach Args and ParseResponse.
		/// </summary>
		protected Request currentRequest;
		protected bool awaitResponse = false;

		protected Stopwatch requestTimeoutWatch = new Stopwatch();

		/// <summary>
		/// When null, events are raised synchronously on whichever thread changes the state.
		/// </summary>
		private SynchronizationContext synchContext;

		/// <summary>
		/// The DataReceived handler is attached before anything is written, then StartComRequest
		/// writes its frame directly, outside the queue. With setConfigOnStartup and a non-null
		/// path, MotorConfig.xml in that folder is read and its requests are queued; a missing file
		/// leaves the defaults.
		/// </summary>
		public DRV8811(SerialPort sp, SynchronizationContext context, string applicationPath, bool setConfigOnStartup)
		{
			this.SerialPort = sp;
			this.SerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
			this.synchContext = context;
			this.waitHandle = new ManualResetEvent(false);

			// process this queue in another thread
			new Thread(SendRequest) { IsBackground = true }.Start();

			this.StartComRequest();

			if (setConfigOnStartup && applicationPath != null)
			{
				SetConfigFromFile(Path.Combine(applicationPath, "MotorConfig.xml"));
			}
		}

		/// <summary>
		/// Detaches the receive handler when the object is collected.
		/// </summary>
		~DRV8811()
		{
			this.SerialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
		}

		/// <summary>
		/// Applies the fixed line settings and tries to open the port, swallowing any open failure.
		/// After a 100 ms pause, a port that is not open is disposed and null is returned, so
		/// callers must check for null.
		/// </summary>
		public static DRV8811 CreateDRV8811(string portName, SynchronizationContext context, string applicationPath, bool setConfigOnStartup)
		{
			SerialPort sp = new SerialPort();

			InitSerialPort(sp, portName);
			try
			{
				sp.Open();
			}
			catch (Exception ex) { }
			Thread.Sleep(100);

			if (!sp.IsOpen)
			{
				sp.Dispose();
				return null;
			}

			return new DRV8811(sp, context, applicationPath, setConfigOnStartup);
		}

		/// <summary>
		/// Returns null when GetDeviceComPort finds no matching FTDI device or no port name.
		/// </summary>
		public static DRV8811 CreateDRV8811(SynchronizationContext context, string applicationPath, bool setConfigOnStartup)
		{
			string portName = GetDeviceComPort();
			if (String.IsNullOrEmpty(portName))
			{
				return null;
			}
			return CreateDRV8811(portName, context, applicationPath, setConfigOnStartup);
		}

		#endregion

		#region [Motor Controls Request]

		/// <summary>
		/// Set by the first SetCurrentVRef frame build and not cleared anywhere here; until then,
		/// motor control frames leave the current bytes at zero.
		/// </summary>
		protected bool currentWasSet = false;

		/// <summary>
		/// Byte 0 is command 3, and byte 1 ORs the four enum values together with 0x02. Bytes 2 to
		/// 4 carry the current only once currentWasSet is true. A NaN current reuses the stored
		/// CurrentVRef; any other value is also stored as CurrentVRef.
		/// </summary>
		protected byte[] CreateMotorControlsRequest(double current, MotorStates state, MotorSteps steps, MotorDirections direction, MotorSynchRecirculations synch)
		{
			byte[] request = new byte[5] { 3, 0x00, 0x00, 0x00, 0x00 };
			request[1] |= (byte)state;
			request[1] |= (byte)steps;
			request[1] |= (byte)direction;
			request[1] |= (byte)synch;
			request[1] |= 0x02;

			// if current was set PREVIOUSLY, then we must continue to set it here
			if (currentWasSet)
			{
				int currentValue;
				if (Double.IsNaN(current))
				{
					currentValue = ComputeCurrentValue(this.CurrentVRef);
				}
				else
				{
					this.CurrentVRef = current;
					currentValue = ComputeCurrentValue(current);
				}

				// Bytes 3 and 4 hold a 12-bit value: 1.0 gives 1638, so byte 3 is (1638 >> 8) &
				// 0x0f = 6 and byte 4 is 1638 & 0xff = 102.
				request[2] = 0x40;
				request[3] = (byte)((currentValue >> 8) & 0x0f);
				request[4] = (byte)((currentValue >> 0) & 0xff);
			}
			return request;
		}
		#endregion

		#region [Communication Related Methods]

		/// <summary>
		/// Writes its frame straight to the port, bypassing the queue and waiting for no reply,
		/// then pauses 150 ms.
		/// </summary>
		public void StartComRequest()
		{
			byte[] request = new byte[5] { 0xf1, 0x00, 0x00, 0x00, 0x00 };
			this.SendDataViaSerialPort(request);
			Thread.Sleep(150);
		}

		/// <summary>
		/// Resends the motor control frame built from the stored settings. Its reply check accepts
		/// whatever bytes are present, so the first data received ends the wait; it has no timeout
		/// action and raises no request event.
		/// </summary>
		protected void SetMotorState()
		{
			AddRequestToQueue(
				new Request(null, null,
				() =>
				{
					// init request
					lock (objLock)
					{
						currentRequest.Content = CreateMotorControlsRequest(this.CurrentVRef, this.MotorState, this.MotorStep, this.MotorDirection, this.MotorSynchRecirculation);
					}
					return true;
				},
				o =>
				{
					// validate response
					return true;
				},
				o =>
				{
					// handle timeout
				})
				);
		}

		/// <summary>
		/// The requested state is stored twice: when the frame is built, before sending, and again
		/// on an accepted reply, and each store raises motorStateChanged. A timeout raises nothing,
		/// and the state stored at build time stays.
		/// </summary>
		public void SetMotorState(double current, MotorStates state)
		{
			AddRequestToQueue(
				new Request(null, new KeyValuePair<double, MotorStates>(current, state),
				() =>
				{
					// init request
					lock (objLock)
					{
						this.MotorState = ((KeyValuePair<double, MotorStates>)this.currentRequest.Args).Value;
						currentRequest.Content = CreateMotorControlsRequest(
							((KeyValuePair<double, MotorStates>)this.currentRequest.Args).Key,
							((KeyValuePair<double, MotorStates>)this.currentRequest.Args).Value,
							this.MotorStep, this.MotorDirection, this.MotorSynchRecirculation);
					}
					return true;
				},
				o =>
				{
					// validate response
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						// A reply is accepted only as the exact three bytes 00 00 01. Fewer bytes
						// keep the request waiting for more; any other three are dropped.
						this.MotorState = ((KeyValuePair<double, MotorStates>)this.currentRequest.Args).Value;
						return true;
					}
					return false;
				},
				o =>
				{
					// handle timeout
				})
				);
		}

		/// <summary>
		/// Follows SetMotorState's pattern: MotorStep is updated when the frame is built, and
		/// motorStepsChanged reports the reply or the timeout. The other settings are read when the
		/// worker builds the frame, not when this method is called.
		/// </summary>
		public void SetMotorSteps(double current, MotorSteps steps)
		{
			AddRequestToQueue(
				new Request(null, new KeyValuePair<double, MotorSteps>(current, steps),
					// init request
				() =>
				{
					lock (objLock)
					{
						this.MotorStep = ((KeyValuePair<double, MotorSteps>)this.currentRequest.Args).Value;
						currentRequest.Content = CreateMotorControlsRequest(
							((KeyValuePair<double, MotorSteps>)this.currentRequest.Args).Key,
							this.MotorState, ((KeyValuePair<double, MotorSteps>)this.currentRequest.Args).Value,
							this.MotorDirection, this.MotorSynchRecirculation);
					}
					return true;
				},
					// validate response
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						this.MotorStep = ((KeyValuePair<double, MotorSteps>)this.currentRequest.Args).Value;
						this.OnMotorStepsChanged(true, null);
						return true;
					}
					return false;
				},
					// handle timeout
				o =>
				{
					this.OnMotorStepsChanged(false, o);
				})
				);
		}

		/// <summary>
		/// Same pattern for direction. A timeout raises motorDirectionChanged with Success false
		/// but leaves the direction that was stored at frame build time.
		/// </summary>
		public void SetMotorDirection(double current, MotorDirections direction)
		{
			AddRequestToQueue(
				new Request(null, new KeyValuePair<double, MotorDirections>(current, direction),
					// init request
				() =>
				{
					lock (objLock)
					{
						this.MotorDirection = ((KeyValuePair<double, MotorDirections>)this.currentRequest.Args).Value;
						currentRequest.Content = CreateMotorControlsRequest(
							((KeyValuePair<double, MotorDirections>)this.currentRequest.Args).Key,
							this.MotorState, this.MotorStep, ((KeyValuePair<double, MotorDirections>)this.currentRequest.Args).Value,
							this.MotorSynchRecirculation);
					}
					return true;
				},
					// validate response
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						this.MotorDirection = ((KeyValuePair<double, MotorDirections>)this.currentRequest.Args).Value;
						this.OnMotorDirectionChanged(true, null);
						return true;
					}
					return false;
				},
					// handle timeout
				o =>
				{
					this.OnMotorDirectionChanged(false, o);
				})
				);
		}

		/// <summary>
		/// Same pattern for MotorSynchRecirculation, reported through
		/// motorSynchRecirculationChanged.
		/// </summary>
		public void SetMotorSynchRecirculation(double current, MotorSynchRecirculations synchRecirculation)
		{
			AddRequestToQueue(
				new Request(null, new KeyValuePair<double, MotorSynchRecirculations>(current, synchRecirculation),
					// init request
				() =>
				{
					lock (objLock)
					{
						this.MotorSynchRecirculation = ((KeyValuePair<double, MotorSynchRecirculations>)this.currentRequest.Args).Value;
						currentRequest.Content = CreateMotorControlsRequest(
							((KeyValuePair<double, MotorSynchRecirculations>)this.currentRequest.Args).Key,
							this.MotorState, this.MotorStep, this.MotorDirection,
							((KeyValuePair<double, MotorSynchRecirculations>)this.currentRequest.Args).Value);
					}
					return true;
				},
					// validate response
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						this.MotorSynchRecirculation = ((KeyValuePair<double, MotorSynchRecirculations>)this.currentRequest.Args).Value;
						this.OnMotorSynchRecirculationChanged(true, null);
						return true;
					}
					return false;
				},
					// handle timeout
				o =>
				{
					this.OnMotorSynchRecirculationChanged(false, o);
				})
				);
		}

		/// <summary>
		/// Scales the value by 1638 and rounds with Convert.ToInt32, which rounds halves to even;
		/// 2.5 gives 4095, the largest value the 12-bit field holds.
		/// </summary>
		protected int ComputeCurrentValue(double val)
		{
			return Convert.ToInt32(val * 1638.0);
		}

		/// <summary>
		/// Values below 0 or above 2.5 return here with nothing queued and no event raised.
		/// </summary>
		public void SetCurrentVRef(double vRef)
		{
			// validate
			if (vRef < 0 || vRef > 2.5)
			{
				return;
			}

			AddRequestToQueue(
			   new Request(null, vRef,
				   // init request
			   () =>
			   {
				   lock (objLock)
				   {
					   this.CurrentVRef = (double)this.currentRequest.Args;

					   // From here on, every motor control frame also carries the current.
					   currentWasSet = true;

					   int currentValue = ComputeCurrentValue((double)this.currentRequest.Args);

					   // Byte 0 is command 5, byte 1 is 0x01 and byte 2 is 0x40, followed by the
					   // same 12-bit current split that CreateMotorControlsRequest uses.
					   currentRequest.Content = new byte[5]
						{0x05, 0x01, 0x40, (byte)((currentValue >> 8) & 0x0f), (byte)((currentValue >> 0) & 0xff)};
				   }
				   return true;
			   },
				   // validate response
			   o =>
			   {
				   if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
				   {
					   // Uses the captured vRef, which is the same value as this request's Args.
					   this.CurrentVRef = vRef;
					   this.OnCurrentVRefChanged(true, null);
					   return true;
				   }
				   return false;
			   },
				   // handle timeout
			   o =>
			   {
				   this.OnCurrentVRefChanged(false, o);
			   })
			   );
		}

		/// <summary>
		/// Queues a fixed frame that depends on no setting; the reply or the timeout is reported
		/// through pulseStep.
		/// </summary>
		public void StartPulseStep()
		{
			AddRequestToQueue(
				new Request(null, null,
				() =>
				{
					lock (objLock)
					{


						currentRequest.Content = new byte[5] { 0x0F, 0x01, 0x00, 0x64, 0x00 };

					}

					return true;
				},
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{

						this.OnPulseStep(true, null);
						return true;
					}
					return false;

				},
				o =>
				{
					this.OnPulseStep(false, o);
				})
				);
		}

		/// <summary>
		/// Turns pulses per second into a 16-bit period by integer division: 1000 pps gives 4000,
		/// which is sent as 0x0F and 0xA0.
		/// </summary>
		protected int ComputePPSEncoding(int pps)
		{
			return (4000000 / pps);
		}

		/// <summary>
		/// Takes the speed settings and step count now; the frame carries only the period and the
		/// step count from that snapshot, not later property values.
		/// </summary>
		public void StartMoveSteps()
		{
			StepSpeedConfig sc = new StepSpeedConfig();
			lock (objLock)
			{
				sc.TimeBase = this.TimeBase;
				sc.AccelerationRate = this.AccelerationRate;
				sc.PulsePerSecond = this.PulsePerSecond;
				sc.Steps = this.MoveStepCount;
			}
			AddRequestToQueue(
				new Request(null, sc,
				() =>
				{
					lock (objLock)
					{

						StepSpeedConfig ssc = this.currentRequest.Args as StepSpeedConfig;
						// The encoded period is sent as bytes 1–2 of the frame.
						int period = ComputePPSEncoding(ssc.PulsePerSecond);

						currentRequest.Content = new byte[5]
						{
							0x15,
							(byte) ((period >> 8) & 0xff),
							(byte) ((period >> 0) & 0xff),
							(byte) ((ssc.Steps >> 8) & 0xff),
							(byte) ((ssc.Steps >> 0) & 0xff)
						};

					}
					return true;
				},
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						this.OnMoveSteps(true, null);
						return true;
					}
					return false;

				},
				o =>
				{
					this.OnMoveSteps(false, o);
				})
				);
		}

		/// <summary>
		/// Sets IsRunning true while building the frame, before any reply, so a timeout still
		/// leaves it true. The frame is command 18, period high byte, period low byte, acceleration
		/// rate and time base.
		/// </summary>
		public void StartSteps()
		{
			StepSpeedConfig sc = new StepSpeedConfig();
			lock (objLock)
			{
				sc.TimeBase = this.TimeBase;
				sc.AccelerationRate = this.AccelerationRate;
				sc.PulsePerSecond = this.PulsePerSecond;
			}
			AddRequestToQueue(
				new Request(null, sc,
				() =>
				{
					lock (objLock)
					{
						this.IsRunning = true;

						StepSpeedConfig ssc = this.currentRequest.Args as StepSpeedConfig;
						int period = ComputePPSEncoding(ssc.PulsePerSecond);

						currentRequest.Content = new byte[5]
						{
							18,
							(byte) ((period >> 8) & 0xff),
							(byte) ((period >> 0) & 0xff),
							ssc.AccelerationRate,
							ssc.TimeBase
						};

					}
					return true;
				},
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						this.OnStepsStarted(true, null);
						return true;
					}
					return false;

				},
				o =>
				{
					this.OnStepsStarted(false, o);
				})
				);
		}

		/// <summary>
		/// Clears IsRunning at frame build time, before any reply; the frame layout matches
		/// StartSteps, with command 19.
		/// </summary>
		public void StopSteps()
		{
			StepSpeedConfig sc = new StepSpeedConfig();
			lock (objLock)
			{
				sc.TimeBase = this.TimeBase;
				sc.AccelerationRate = this.AccelerationRate;
				sc.PulsePerSecond = this.PulsePerSecond;
			}
			AddRequestToQueue(
				new Request(null, sc,
				() =>
				{
					lock (objLock)
					{
						this.IsRunning = false;

						StepSpeedConfig ssc = this.currentRequest.Args as StepSpeedConfig;
						int period = ComputePPSEncoding(ssc.PulsePerSecond);

						currentRequest.Content = new byte[5]
						{
							19,
							(byte) ((period >> 8) & 0xff),
							(byte) ((period >> 0) & 0xff),
							ssc.AccelerationRate,
							ssc.TimeBase
						};
					}
					return true;
				},
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						this.OnStepsStopped(true, null);
						return true;
					}
					return false;

				},
				o =>
				{
					this.OnStepsStopped(false, o);
				})
				);
		}

		/// <summary>
		/// Sends the new speed only if IsRunning is true when the worker dequeues the request.
		/// Otherwise InitRequest returns false, the worker skips the request, and no stepsUpdated
		/// event is raised.
		/// </summary>
		public void UpdateSteps()
		{
			StepSpeedConfig sc = new StepSpeedConfig();
			lock (objLock)
			{
				sc.TimeBase = this.TimeBase;
				sc.AccelerationRate = this.AccelerationRate;
				sc.PulsePerSecond = this.PulsePerSecond;
			}
			AddRequestToQueue(
				new Request(null, sc,
				() =>
				{
					lock (objLock)
					{
						if (!IsRunning)
						{
							return false;
						}

						StepSpeedConfig ssc = this.currentRequest.Args as StepSpeedConfig;
						int period = ComputePPSEncoding(ssc.PulsePerSecond);

						currentRequest.Content = new byte[5]
						{
							20,
							(byte) ((period >> 8) & 0xff),
							(byte) ((period >> 0) & 0xff),
							ssc.AccelerationRate,
							ssc.TimeBase
						};
					}
					return true;
				},
				o =>
				{
					if (o.Count == 3 && o[0] == 0x00 && o[1] == 0x00 && o[2] == 0x01)
					{
						this.OnStepsUpdated(true, null);
						return true;
					}
					return false;

				},
				o =>
				{
					this.OnStepsUpdated(false, o);
				})
				);
		}

		#endregion

		#region [SerialPort]
		/// <summary>
		/// Locks the port object itself on both get and set.
		/// </summary>
		private SerialPort SerialPort
		{
			get
			{
				lock (serialPort)
				{
					return serialPort;
				}
			}
			set
			{
				lock (serialPort)
				{
					serialPort = value;
				}
			}
		}

		/// <summary>
		/// Sets only the name and the fixed line settings; it must run before Open to take effect
		/// on the opened line.
		/// </summary>
		public static void InitSerialPort(SerialPort sp, string portName)
		{

			sp.PortName = portName;
			sp.BaudRate = SP_BAUD_RATE;
			sp.StopBits = SP_STOP_BITS;
			sp.Parity = SP_PARITY;
			sp.DataBits = SP_DATA_BITS;
			sp.ReadTimeout = SP_READ_TIMEOUT;
			sp.WriteTimeout = SP_WRITE_TIMEOUT;
			sp.Encoding = SP_ENCODING;
		}

		/// <summary>
		/// Sends a frame with MotorStates.Disabled directly, outside the queue, keeping the other
		/// stored settings, then waits 150 ms before closing. The MotorState property is left
		/// unchanged, and any exception in these steps is swallowed.
		/// </summary>
		public void CloseSerialPort()
		{
			try
			{
				byte[] request = CreateMotorControlsRequest(
					this.CurrentVRef, MotorStates.Disabled, this.MotorStep,
					this.MotorDirection, this.MotorSynchRecirculation);
				SendDataViaSerialPort(request);
				Thread.Sleep(150);


				// Closed under the parse lock, so a reply being handled is not cut off mid-read.
				lock (dataParseLock)
				{
					this.SerialPort.Close();
					this.SerialPort.Dispose();
				}
			}
			catch (Exception ex) { }
			lock (requestQueueLock)
			{
				// Wakes the worker, which ends once it sees the port closed.
				waitHandle.Set();
			}
		}

		public string PortName
		{
			get
			{
				lock (SerialPort)
				{
					return serialPort.PortName;
				}
			}
		}

		#endregion

		#region [Request]

		/// <summary>
		/// Appends the request and signals the worker under requestQueueLock; a null request is
		/// ignored.
		/// </summary>
		private void AddRequestToQueue(Request request)
		{
			if (request == null)
			{
				return;
			}
			lock (requestQueueLock)
			{
				requestQueue.AddLast(request);
				waitHandle.Set();
			}
		}

		/// <summary>
		/// Puts a request ahead of all waiting ones. Nothing calls it.
		/// </summary>
		private void AddPriorityRequestToQueue(Request request)
		{
			if (request == null)
			{
				return;
			}
			lock (requestQueueLock)
			{
				requestQueue.AddFirst(request);
				waitHandle.Set();
			}
		}
		#endregion

		#region [AwaitResponse]

		/// <summary>
		/// The lock is reentrant, so the worker and the receive handler can use this property while
		/// they already hold awaitResponseLock.
		/// </summary>
		protected bool AwaitResponse
		{
			get
			{
				lock (awaitResponseLock)
				{
					return awaitResponse;
				}
			}
			set
			{
				lock (awaitResponseLock)
				{
					awaitResponse = value;
				}
			}
		}

		/// <summary>
		/// Returns false on any write error instead of throwing; it serves the direct frames that
		/// bypass the queue.
		/// </summary>
		protected bool SendDataViaSerialPort(byte[] data)
		{
			try
			{
				SerialPort.Write(data, 0, data.Length);
			}
			catch (Exception exc)
			{
				return false;
			}
			return true;
		}
		#endregion

		#region [Process Requests]
		/// <summary>
		/// Worker loop. It waits while the queue is empty, takes one request, builds its content
		/// and writes it. After a write it waits up to REQUEST_TIMEOUT_MS, with awaitResponseLock
		/// released so the reply can be parsed, until the receive handler accepts the reply. If none
		/// came, the request's timeout handler is called; a reply later than that is discarded.
		/// The loop ends once the port is closed.
		/// </summary>
		protected void SendRequest(object obj)
		{
			// The open check happens only at the top of each pass, so after CloseSerialPort the
			// worker leaves only when its current pass ends.
			while (SerialPort.IsOpen)
			{
				waitHandle.WaitOne();
				currentRequest = null;

				lock (requestQueueLock)
				{
					if (requestQueue.Count > 0)
					{
						currentRequest = requestQueue.First();
						requestQueue.RemoveFirst();
					}
					else
					{
						// Reset under the same lock that AddRequestToQueue uses, so a request
						// added at this moment sets the handle again after the reset rather than
						// before it.
						waitHandle.Reset();
					}
				}

				if (currentRequest == null)
				{
					AwaitResponse = false;
					continue;
				}

				// A false InitRequest skips the request: nothing is written and no callback runs.
				// UpdateSteps relies on this when the motor is not running.
				if (currentRequest.InitRequest != null && !currentRequest.InitRequest())
				{
					AwaitResponse = false;
					continue;
				}

				// The write and the setting of AwaitResponse happen inside the lock, so the
				// receive handler cannot test AwaitResponse before it is set for this request.
				lock (awaitResponseLock)
				{
					try
					{
						SerialPort.Write(currentRequest.Content, 0, currentRequest.Content.Length);
						AwaitResponse = true;
						// Waits up to REQUEST_TIMEOUT_MS and releases the lock meanwhile; a Pulse
						// from the receive handler, sent after it clears AwaitResponse, ends the
						// wait early.
						Monitor.Wait(awaitResponseLock, (int)REQUEST_TIMEOUT_MS);
						// If AwaitResponse is still true, no reply was accepted, and the handler
						// gets Args, which the step and setting requests pass on as the event's
						// Obj.
						if (AwaitResponse && currentRequest.TriggerTimeout != null)
						{
							currentRequest.TriggerTimeout(currentRequest.Args);
						}
						AwaitResponse = false;
						continue;
					}
					catch (Exception exc)
					{
						// A write failure drops the request without calling its timeout handler.
						AwaitResponse = false;
						continue;
					}
				}
			}
		}

		#region [SerialPort data received]
		/// <summary>
		/// Reply bytes gathered across passes of the receive handler; the list is also locked on
		/// itself.
		/// </summary>
		protected List<byte> receivedData = new List<byte>();
		/// <summary>
		/// Serializes receive passes with each other and with closing the port.
		/// </summary>
		protected object dataParseLock = new object();

		/// <summary>
		/// Runs on the serial port's event thread. Locks are taken in the order dataParseLock, then
		/// awaitResponseLock, then receivedData.
		/// </summary>
		private void SerialPort_DataReceived(Object sender, SerialDataReceivedEventArgs e)
		{
			lock (dataParseLock)
			{
				while (SerialPort.IsOpen && SerialPort.BytesToRead > 0)
				{
					// Reads at most three bytes per pass, the length the reply checks look for; a
					// ReadByte timeout or other error ends this pass's reads early.
					for (int i = 0; i < 3; i++)
					{
						if (SerialPort.BytesToRead == 0)
						{
							break;
						}
						try
						{
							lock (receivedData)
							{
								receivedData.Add((byte)SerialPort.ReadByte());
							}
						}
						catch
						{
							break;
						}
					}

					lock (awaitResponseLock)
					{
						if (!AwaitResponse)
						{
							// we can be asynch - ignore it
							lock (receivedData)
							{
								receivedData.Clear();
							}
							continue;
						}

						lock (receivedData)
						{
							// Bytes build up across passes until ParseResponse accepts them. A
							// full reply that is not accepted is dropped, so the next reply starts
							// from an empty buffer.
							if (currentRequest.ParseResponse(receivedData))
							{
								receivedData.Clear();
								AwaitResponse = false;
								Monitor.Pulse(awaitResponseLock);
							}
							else if (receivedData.Count >= 3)
							{
								receivedData.Clear();
							}
						}
					}
				}
			}

		}

		#endregion

		#region [Device Com Port]

		/// <summary>
		/// Asks the FTDI driver for all devices, picks one whose description and serial prefix
		/// match, opens it by serial number to read its COM port name, then closes it. Returns null
		/// at any failed step or when nothing matches.
		/// </summary>
		public static string GetDeviceComPort()
		{
			uint numDevices = 0;
			FTDI.FT_STATUS ftStatus = new FTDI.FT_STATUS();


			// Create new instance of the FTDI device class
			FTDI ftdiDevice = new FTDI();

			// Determine the number of FTDI devices connected to the machine
			string ret = null;
			ftStatus = ftdiDevice.GetNumberOfDevices(ref numDevices);
			if (ftStatus != FTDI.FT_STATUS.FT_OK || numDevices == 0)
			{
				return ret;
			}

			// Allocate storage for device info list
			FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[numDevices];
			try
			{
				// Populate our device list
				ftStatus = ftdiDevice.GetDeviceList(ftdiDeviceList);
			}
			catch { }

			if (ftStatus != FTDI.FT_STATUS.FT_OK)
			{
				return ret;
			}

			string serialNo = null;
			// The loop does not stop at a match, so when several devices match, the last one in
			// the list is used.
			for (int i = 0; i < numDevices; i++)
			{
				// Description is compared ignoring case; the serial prefix uses StartsWith with no
				// comparison argument, so it is case-sensitive.
				if (!String.IsNullOrEmpty(ftdiDeviceList[i].Description) && !String.IsNullOrEmpty(ftdiDeviceList[i].SerialNumber)
					&& String.Equals(ftdiDeviceList[i].Description, FTDI_MOTOR_DESCRIPTION, StringComparison.OrdinalIgnoreCase)
					&& ftdiDeviceList[i].SerialNumber.StartsWith(FTDI_MOTOR_SERIAL_NUMBER_START))
				{
					serialNo = ftdiDeviceList[i].SerialNumber;
				}

			}
			if (String.IsNullOrEmpty(serialNo))
			{
				return ret;
			}
			ftStatus = ftdiDevice.OpenBySerialNumber(serialNo);
			if (ftStatus != FTDI.FT_STATUS.FT_OK)
			{
				return ret;
			}
			ftdiDevice.GetCOMPort(out ret);
			// Close connection to this device
			ftdiDevice.Close();
			// A null or empty port name also yields null.
			if (ftStatus != FTDI.FT_STATUS.FT_OK || String.IsNullOrEmpty(ret))
			{
				return null;
			}

			return ret;
		}
		#endregion

		#region [BackupConfig]
		/// <summary>
		/// The reason half of the pair that SetConfigFromFile returns; None goes with true.
		/// </summary>
		public enum BackupErrors
		{
			None = 0,
			FileNotFound,
			FileFormatInvalid,
			IOException
		}

		/// <summary>
		/// Reads the attributes of the first DRV8811Config element only, then stops. Missing,
		/// unknown or unparsable values fall back to the defaults. The values are stored in the
		/// properties and then sent by queueing SetCurrentVRef and the motor control resend.
		/// Returns false with a reason when the file is absent or reading throws.
		/// </summary>
		public KeyValuePair<bool, BackupErrors> SetConfigFromFile(String filePath)
		{
			try
			{
				if (!File.Exists(filePath))
				{
					return new KeyValuePair<bool, BackupErrors>(false, BackupErrors.FileNotFound);
				}

				using XmlTextReader reader = new XmlTextReader(filePath);
				// DTDs are skipped, and no external resource is resolved while reading.
				reader.DtdProcessing = DtdProcessing.Ignore;
				reader.XmlResolver = null;

				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "DRV8811Config")
						{
							MotorStates motorState = DEFAULT_MOTOR_STATE;
							MotorDirections motorDirection = DEFAULT_MOTOR_DIRECTION;
							MotorSteps motorSteps = DEFAULT_MOTOR_STEPS;
							MotorSynchRecirculations motorSynchRecirculations = DEFAULT_MOTOR_SYNCH_RECIRCULATION;
							double currentVref = DEFAULT_CURRENT_VREF;
							int moveStepCount = DEFAULT_MOVE_STEP_COUNT;
							int pulsesPerSecond = DEFAULT_PULSES_PER_SECOND;
							byte accelerationRate = DEFAULT_ACCELERATION_RATE;
							byte timeBase = DEFAULT_TIME_BASE;
							// Attribute names are matched exactly, case-sensitively; any other
							// attribute is ignored.
							while (reader.MoveToNextAttribute())
							{
								switch (reader.Name)
								{
									case "MotorState":
										if (reader.Value == "Enabled")
										{
											motorState = MotorStates.Enabled;
										}
										else if (reader.Value == "Disabled")
										{
											motorState = MotorStates.Disabled;
										}
										break;
									case "MotorDirection":
										if (reader.Value == "Forward")
										{
											motorDirection = MotorDirections.Forward;
										}
										else if (reader.Value == "Reverse")
										{
											motorDirection = MotorDirections.Reverse;
										}
										break;
									case "MotorSteps":
										// A step value may be a fraction or a word: "1/4" and
										// "Quarter" both give MotorSteps.Quarter, and any other
										// text keeps Full.
										if (reader.Value == "1/8" || reader.Value == "Eighth")
										{
											motorSteps = MotorSteps.Eighth;
										}
										else if (reader.Value == "1/4" || reader.Value == "Quarter")
										{
											motorSteps = MotorSteps.Quarter;
										}
										else if (reader.Value == "1/2" || reader.Value == "Half")
										{
											motorSteps = MotorSteps.Half;
										}
										else if (reader.Value == "1" || reader.Value == "Full")
										{
											motorSteps = MotorSteps.Full;
										}
										break;
									case "MotorSynchRecirculation":
										if (reader.Value == "Enabled")
										{
											motorSynchRecirculations = MotorSynchRecirculations.Enabled;
										}
										else if (reader.Value == "Disabled")
										{
											motorSynchRecirculations = MotorSynchRecirculations.Disabled;
										}
										break;
									case "CurrentVref":
										try
										{
											currentVref = Convert.ToDouble(reader.Value);
											if (currentVref < 0 || currentVref > 2.5)
											{
												currentVref = DEFAULT_CURRENT_VREF;
											}
											else
											{
												this.currentVRef = Math.Round(currentVref, 2);
											}
										}
										catch
										{
											currentVref = DEFAULT_CURRENT_VREF;
										}
										break;
									case "MoveStepCount":
										try
										{
											moveStepCount = Convert.ToInt32(reader.Value);
											// Out-of-range values fall back to the default rather
											// than being clamped: 70000 becomes 1.
											if (moveStepCount < 1 || moveStepCount > 65535)
											{
												moveStepCount = DEFAULT_MOVE_STEP_COUNT;
											}
										}
										catch
										{
											moveStepCount = DEFAULT_MOVE_STEP_COUNT;
										}
										break;
									case "PulsesPerSecond":
										try
										{
											pulsesPerSecond = Convert.ToInt32(reader.Value);
											// A pulse rate of 5000 is out of range and becomes
											// 1000, not the 2000 that the property clamp would
											// give.
											if (pulsesPerSecond < 62 || pulsesPerSecond > 2000)
											{
												pulsesPerSecond = DEFAULT_PULSES_PER_SECOND;
											}
										}
										catch
										{
											pulsesPerSecond = DEFAULT_PULSES_PER_SECOND;
										}
										break;
									case "AccelerationRate":
										try
										{
											// Convert.ToByte throws for text outside 0..255, and
											// the default is used instead.
											accelerationRate = Convert.ToByte(reader.Value);
										}
										catch
										{
											accelerationRate = DEFAULT_ACCELERATION_RATE;
										}
										break;
									case "TimeBase":
										try
										{
											timeBase = Convert.ToByte(reader.Value);
										}
										catch
										{
											timeBase = DEFAULT_TIME_BASE;
										}
										break;
								}
							}

							this.CurrentVRef = currentVref;
							this.MotorDirection = motorDirection;
							this.MotorStep = motorSteps;
							this.MotorSynchRecirculation = motorSynchRecirculations;
							this.MotorState = motorState;

							// These setters clamp again, which changes nothing after the range
							// checks above.
							this.MoveStepCount = moveStepCount;
							this.PulsePerSecond = pulsesPerSecond;

							this.AccelerationRate = accelerationRate;
							this.TimeBase = timeBase;



							// Queued in this order so the current frame sets currentWasSet before
							// the motor control frame is built, and that frame then carries the
							// current too. A currentVref of 0 still goes through SetCurrentVRef,
							// since 0 is in range.
							this.SetCurrentVRef(currentVref);
							this.SetMotorState();

							break;
						}
					}
				}

				reader.Close();


				return new KeyValuePair<bool, BackupErrors>(true, BackupErrors.None);

			}
			catch (Exception ex)
			{
				// Any failure here is reported as IOException, including XML parse errors.
				return new KeyValuePair<bool, BackupErrors>(false, BackupErrors.IOException);
			}
		}

		#endregion


		/// <summary>
		/// Post queues the handler on the context and returns at once, so handlers run later on
		/// that context. Without a context they run synchronously on the calling thread, which may
		/// be the worker or the serial event thread.
		/// </summary>
		protected virtual void TriggerEventInGuiContext(EventHandler eventHandler)
		{
			if (eventHandler != null)
			{
				if (synchContext != null)
				{
					// Invoke it in the GUI context
					synchContext.Post(innerArgs =>
					{
						eventHandler(this, EventArgs.Empty);
					}, null);
				}
				else
				{
					eventHandler(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The args travel as the Post state object and are cast back inside the callback.
		/// </summary>
		protected virtual void TriggerEventInGuiContext(RequestEventHandler eventHandler, RequestEventArgs args)
		{
			if (eventHandler != null)
			{
				if (synchContext != null)
				{
					// Invoke it in the GUI context
					synchContext.Post(innerArgs =>
					{
						eventHandler(this, (RequestEventArgs)innerArgs);
					}, args);
				}
				else
				{
					eventHandler(this, args);
				}
			}
		}


		#endregion
	}
}
