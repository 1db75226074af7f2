using System;
using System.Collections.Generic;

namespace ReaderManagement
{
    /// <summary>
    /// This class provides reader management for remotely connected RFID (UHF) readers.
    /// The functions in this class are not guaranteed to be thread safe.
    /// </summary>
    public class RfidNetworkReader : RfidReader
    {
        /// <summary>
        /// The relative data network manager instance.
        /// </summary>
        private NetworkManager myNetworkManager;
        /// <summary>
        /// Each field has its own lock, so reading or writing one property never waits on another.
        /// Reads of two properties are not taken together, so a pair of values read in sequence may
        /// come from different updates.
        /// </summary>
        private Object myNetworkManagerLock = new Object();

        /// <summary>
        /// The bridging device information.
        /// </summary>
        private String deviceBridge = "";
        /// <summary>
        /// The string fields start as empty strings rather than null, so reading them before any
        /// set returns "".
        /// </summary>
        private Object deviceBridgeLock = new Object();
        private String hardwareRevision = "";
        private Object hardwareRevisionLock = new Object();
        private String deviceBridgeId = "";
        private Object deviceBridgeIdLock = new Object();
        private String displayContent = "";
        private Object displayContentLock = new Object();
        /// <summary>
        /// Starts false until a caller sets it, so a new reader reports no successful transaction.
        /// </summary>
        private bool valid;
        private Object validLock = new Object();

        /// <summary>
        /// Constructor that accepts network manager instance.
        /// </summary>
        /// <param name="networkManager">The network manager instance.</param>
        public RfidNetworkReader(NetworkManager networkManager)
        {
            // Set through the property, so the assignment takes the same lock as later reads and
            // writes.
            MyNetworkManager = networkManager;
        }

        /// <summary>
        /// The default constructor.
        /// </summary>
        public RfidNetworkReader()
        {
        }

        /// <summary>
        /// The device-control methods below have empty bodies on this reader type, so calling them
        /// changes nothing and reports no failure.
        /// </summary>
        public void SetScanMode(short scanMode)
        {
        }

        public void SetPower(short power)
        {
        }

        public void PlaySound(short duration)
        {
        }

        public void UpdateReaderInfo()
        {
        }

        public void UpdateAntennaCount()
        {
        }

        public void ActivateAntenna(short index)
        {
        }

        public void UpdateRfFieldStatus()
        {
        }

        public void SetRfFieldStatus(short status)
        {
        }

        /// <summary>
        /// Builds a tag list from the collected reader's information.
        /// </summary>
        public new List<RfidTag> GetTagList()
        {
            // The key passed to the network manager is the serial number prefixed with "RR", so
            // tags are looked up by that prefixed key; if SerialNumber is empty the key is just
            // "RR". With the default constructor the manager stays null until MyNetworkManager is
            // set, and this call fails before then.
            return MyNetworkManager.CreateTagList("RR" + SerialNumber);
        }

        /// <summary>
        /// Returns an instance of the network manager relative to this device.
        /// </summary>
        public NetworkManager MyNetworkManager
        {
            // The lock only guards the reference swap; calls made on the returned manager are not
            // covered by it.
            get
            {
                lock (myNetworkManagerLock)
                {
                    return myNetworkManager;
                }
            }
            set
            {
                lock (myNetworkManagerLock)
                {
                    myNetworkManager = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the bridging device.
        /// </summary>
        public String DeviceBridge
        {
            get
            {
                lock (deviceBridgeLock)
                {
                    return deviceBridge;
                }
            }
            set
            {
                lock (deviceBridgeLock)
                {
                    deviceBridge = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the hardware revision.
        /// </summary>
        public String HardwareRevision
        {
            get
            {
                lock (hardwareRevisionLock)
                {
                    return hardwareRevision;
                }
            }
            set
            {
                lock (hardwareRevisionLock)
                {
                    hardwareRevision = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the bridging device's identifier.
        /// </summary>
        public String DeviceBridgeId
        {
            get
            {
                lock (deviceBridgeIdLock)
                {
                    return deviceBridgeId;
                }
            }
            set
            {
                lock (deviceBridgeIdLock)
                {
                    deviceBridgeId = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the displayed content from the bridging device.
        /// </summary>
        public String DisplayContent
        {
            get
            {
                lock (displayContentLock)
                {
                    return displayContent;
                }
            }
            set
            {
                lock (displayContentLock)
                {
                    displayContent = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the indicator that the last transaction to the reader has succeeded.
        /// </summary>
        public bool Valid
        {
            get
            {
                lock (validLock)
                {
                    return valid;
                }
            }
            set
            {
                lock (validLock)
                {
                    valid = value;
                }
            }
        }
    }
}
