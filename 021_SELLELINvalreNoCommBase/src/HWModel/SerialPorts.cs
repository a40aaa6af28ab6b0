/*
 * A serial-port driver node that answers lookups over its DevInsts: whether a port number is in
 * use, which device has a given path, and whether a name is free.
 */
using System.IO.Ports;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.HWModel
{
	public class SerialPorts : DrvInst
	{
		public static uint nPorts;

		private ObsConfigObjCollection<DrvInst> drvInsts = new ObsConfigObjCollection<DrvInst>();
		public ObsConfigObjCollection<DrvInst> DrvInsts
		{
			get
			{
				return drvInsts;
			}
		}

		public SerialPorts(string name)
			: base(name)
		{
		}

		/// <summary>
		/// A port counts as in use only when a SerialPort child has that Port number and Configured
		/// is true. Any other child type is skipped.
		/// </summary>
		public bool IsPortInUse(int port)
		{
			foreach(DevInst devInst in DevInsts)
			{
				SerialPort serialPort = devInst as SerialPort;
				if(serialPort != null && serialPort.Port == port && serialPort.Configured)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first child whose Path equals the argument exactly, or null when none
		/// matches.
		/// </summary>
		public DevInst GetSerialDevice(string path)
		{
			foreach(DevInst devInst in DevInsts)
			{
				if(devInst.Path == path)
					return devInst;
			}
			return null;
		}

		/// <summary>
		/// Uses string == (ordinal and case-sensitive), so "COM1" and "com1" count as different
		/// names.
		/// </summary>
		public bool IsSerialPortNameUnique(string name)
		{
			foreach(DevInst port in DevInsts)
			{
				if(port.Name == name)
					return false;
			}
			return true;
		}
	}
}
