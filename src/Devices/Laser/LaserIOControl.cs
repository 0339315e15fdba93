/*
 * Exposes the prismatic scanner's IO board as a laser device. Activation succeeds only if the
 * board is already activated. Emission is switched by digital output 1. Readiness requires both
 * the core and ring laser ready inputs, each read from a fresh copy of the whole DI array.
 */
using AuroraIO;
using System;

namespace WeldingCommon.Devices.Laser
{
	public class LaserIOControl : Aurora.Api.Device
	{
		private PAIX_PrismaticScanner _ioBoard;
		/// <summary>
		/// The same board object is kept both as an IODevice and as the concrete scanner type.
		/// </summary>
		public AuroraIO.IODevice _IOLaser;  //Control 쪽에서 바로 접근해서 IO 구동
		public AuroraIO.IOUnit _iOUnit;  //Control 쪽에서 바로 접근해서 IO 구동

		public LaserIOControl(PAIX_PrismaticScanner io, string deviceId) : base(deviceId, io.IsSimul)
		{
			_IOLaser = io;
			_ioBoard = io;
			_iOUnit = io._iOUnit;
		}

		protected override int DoActivate(Aurora.Api.IDeviceConfig config)
		{
			if (_ioBoard.IsActivated)
				return 0;
			else
				return -17000;
		}
		protected override int DoDeactivate()
		{
			return 0;
		}

		public int SetEmmision(bool on)
		{
			_ioBoard.WriteDO(1, on);
			// Always returns 0. The result of WriteDO is not checked.
			return 0;
		}

		public bool GetLaserReady()
		{
			bool diValueCore = false;
			bool diValueRing = false;
			GetLaserDIStatus(PAIX_PrismaticScanner.ePrismaticDIAddress.CoreLaser_Laser_Ready, out diValueCore);
			GetLaserDIStatus(PAIX_PrismaticScanner.ePrismaticDIAddress.RingLaser_Laser_Ready, out diValueRing);

			// A failed DI read reports that input as false, so any read error makes the lasers
			// count as not ready.
			return (diValueCore && diValueRing);
		}
		public int GetLaserDevice(ref AuroraIO.IODevice ioLaser)
		{
			if (IsActivated == false || _ioBoard == null)
			{
				// Returns -1000000 and leaves ioLaser unchanged when the device is inactive or has
				// no board.
				return -1000000;
			}
			ioLaser = _ioBoard;
			return 0;
		}

		private bool GetLaserDIStatus(PAIX_PrismaticScanner.ePrismaticDIAddress addr, out bool bValue)
		{
			bool[] diValues = new bool[Convert.ToInt32(_IOLaser._iOUnit.GetDICount())];

			int iRet = _IOLaser._iOUnit.GetDiArray(ref diValues);

			if (iRet == 0 && diValues.Length > 0)
			{
				// The enum value is used directly as the index into the DI array.
				bValue = diValues[Convert.ToInt32(addr)];
				return true;
			}
			else
			{
				bValue = false;
				return false;
			}
		}
	}
}
