// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET), which NuGet does not serve.
// Only the members DRV8811 calls. The devices it lists come from the environment variable
// FTD2XX_DEVICES: one device per ';', each "description|serial number|COM port",
// e.g. "Stepper motor control|KTS00001|/dev/pts/5".
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
	public class FTDI
	{
		public const string DEVICES_VARIABLE = "FTD2XX_DEVICES";

		public enum FT_STATUS
		{
			FT_OK = 0,
			FT_DEVICE_NOT_FOUND,
			FT_DEVICE_NOT_OPENED
		}

		public class FT_DEVICE_INFO_NODE
		{
			public string Description;
			public string SerialNumber;
		}

		// COM port of the device opened by OpenBySerialNumber; null while none is open.
		private string openComPort;

		private static List<string[]> ReadDevices()
		{
			List<string[]> devices = new List<string[]>();
			string setting = Environment.GetEnvironmentVariable(DEVICES_VARIABLE) ?? "";
			foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] fields = entry.Split('|');
				if (fields.Length == 3)
				{
					devices.Add(fields);
				}
			}
			return devices;
		}

		public FT_STATUS GetNumberOfDevices(ref uint devcount)
		{
			devcount = (uint)ReadDevices().Count;
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
		{
			List<string[]> devices = ReadDevices();
			for (int i = 0; i < devicelist.Length && i < devices.Count; i++)
			{
				devicelist[i] = new FT_DEVICE_INFO_NODE { Description = devices[i][0], SerialNumber = devices[i][1] };
			}
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS OpenBySerialNumber(string serialnumber)
		{
			foreach (string[] device in ReadDevices())
			{
				if (device[1] == serialnumber)
				{
					openComPort = device[2];
					return FT_STATUS.FT_OK;
				}
			}
			return FT_STATUS.FT_DEVICE_NOT_FOUND;
		}

		public FT_STATUS GetCOMPort(out string comPortName)
		{
			comPortName = openComPort;
			return openComPort == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
		}

		public FT_STATUS Close()
		{
			openComPort = null;
			return FT_STATUS.FT_OK;
		}
	}
}
