using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using VisionCommon;
using AuroraLaserScanner;
using Hermes;
using System.Collections.Generic;

namespace WeldingCommon.Vision.Adapter
{
	/// <summary>
	/// Binds a scanner-backed motion for teaching. On construction it fetches the "Scanner" device
	/// and registers a ScannerMotion wrapping it for the first FOV in the vision recipe, or
	/// registers nothing when the recipe has no FOVs. ScannerMotion turns relative and absolute
	/// moves into scanner jumps and reads the current XY position. Each of its methods first checks
	/// that the scanner is activated, and logs and returns an error when it is not.
	/// </summary>
	internal class TeachingMotionManager : MotionManager<FovInfo>
	{
		private readonly IDeviceManager _deviceManger;
		private readonly Scanner _scanner;

		public TeachingMotionManager()
		{
			_deviceManger = VisionEnv.AuroraEnv.DeviceManager;
			_scanner = _deviceManger["Scanner"] as Scanner;

			SetMotions();
		}

		private void SetMotions()
		{
			List<FovInfo> fovInfos = VisionRecipeManager.GetFovInfos();
			if (fovInfos == null || fovInfos.Count == 0) return;
			
			SetMotion(fovInfos[0], new ScannerMotion(_scanner));
		}

		public class ScannerMotion : IMotion
		{
			private static readonly Logger _Logger = new Logger(typeof(ScannerMotion).Name);

			private Scanner _scanner;

			public ScannerMotion(Scanner scanner)
			{
				_scanner = scanner;
			}

			public int RelMove(Position delta)
			{
				if (_scanner.IsActivated == false)
				{
					_Logger.FuncE("Not Activated");
					return E.C(-1000000, -7000, 0);
				}

				// Only the X and Y of the delta go to the scanner; JumpRel moves by that offset
				// from the current point.
				_scanner.JumpRel(delta.X, delta.Y);

				return (int)eResult.OK;
			}

			public int AbsMove(Position position)
			{
				if (_scanner.IsActivated == false)
				{
					_Logger.FuncE("Not Activated");
					return E.C(-1000000, -7000, 0);
				}

				_scanner.JumpAbs(position.X, position.Y);

				return (int)eResult.OK;
			}

			public int MovePosition(ePositionType positionType)
			{
				if (_scanner.IsActivated == false)
				{
					_Logger.FuncE("Not Activated");
					return E.C(-1000000, -7000, 0);
				}

				return (int)eResult.OK;
			}

			public Position GetPosition()
			{
				if (_scanner.IsActivated == false)
				{
					_Logger.FuncE("Not Activated");
					// This method returns a Position and cannot return an error code, so an
					// inactive scanner yields a new default Position.
					return new Position();
				}

				_scanner.GetXYPos(out double x, out double y);

				return new Position() { X = x, Y = y };
			}
		}
	}
}
