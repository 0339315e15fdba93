/*
 * Lays out the scanner field as a grid of camera tiles and writes that grid into the Cam0
 * configuration. Initialize works out the size of one child image and the area it covers, rounds
 * the field up to whole tiles, and stores the enlarged field as ScoutFieldCal. It then rebuilds
 * ChildBufRowCols as a serpentine path of motor positions and restores each tile's Enabled and
 * PosIdx flags by row and column. The size and count fields are static, so every instance and
 * GetInstance share whatever the last Initialize call set. Before any Initialize they read zero.
 */
using System;
using System.Collections.Generic;
using Aurora;
using VisionCommon;
using WeldingCommon.Settings;

namespace WeldingCommon.Data
{
	public class FieldScanParams
	{
		private static FieldScanParams _instance;

		private static int _ImageSizeWidthChild;
		private static int _ImageSizeHeightChild;

		private static int _RowCount; // 행 개수
		private static int _ColCount; // 열 개수

		public static FieldScanParams GetInstance()
		{
			if (_instance == null)
			{
				_instance = new FieldScanParams();
			}
			return _instance;
		}

		public FieldScanParams()
		{ }
		public FieldScanParams(IAuroraEnvironment aurora)
		{
			Initialize(aurora);
		}

		public void Initialize(IAuroraEnvironment aurora)
		{
			//계산에 필요한 Param	子 이미지 사이즈, 전체 필드 사이즈, 이미지 pixel, lenzMag
			// 0. 이미지 사이즈
			CamConfig camConfig = aurora.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;

			Aurora.Api.DataType.ImageSize imagesize = camConfig.ImageSize;
			// The child image is the full camera image scaled by the X and Y ratios and truncated
			// to whole pixels.
			_ImageSizeWidthChild = (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX);
			_ImageSizeHeightChild = (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY);

			// 1.scanner field 사이즈
			SystemParameter settings = aurora.SettingEntry["SystemParameterTELVINIX"] as SystemParameter;
			TELVINIXSizeF scanfield = settings.ScoutField;

			// 2. pixel
			double pixel = settings.CameraPixelSize;

			// 3. LenzMag
			double lenzMag = settings.LensMagnification;

			// 4. 현재 이미지 크기			
			float ImageAreaWidth = (float)(_ImageSizeWidthChild * pixel / lenzMag / 1000);
			// A tile's extent is its pixel count times the pixel size, divided by lens
			// magnification and by 1000. This puts it in the same units as ScoutField.
			float ImageAreaHeight = (float)(_ImageSizeHeightChild * pixel / lenzMag / 1000);

			// 5. 이미지 행 열 개수 -> 바로 람다 셋팅하면 짤림..
			int imgrowcount = (int)Math.Ceiling(scanfield.Height / ImageAreaHeight);
			// Ceiling rounds partial tiles up, so the grid always covers the configured field. For
			// example, a 10 x 10 field with 3 x 3 tiles gives 4 columns and 4 rows.
			int imgcolcount = (int)Math.Ceiling(scanfield.Width / ImageAreaWidth);

			//셋팅
			TELVINIXSizeF CalculatedScanField = new TELVINIXSizeF(imgcolcount * ImageAreaWidth, imgrowcount * ImageAreaHeight);

			// Counts are taken again from the enlarged field. In the 10 x 10 example the field
			// becomes 12 x 12, and 12 / 3 gives 4 again.
			_RowCount = (int)Math.Ceiling(CalculatedScanField.Height / ImageAreaHeight);
			_ColCount = (int)Math.Ceiling(CalculatedScanField.Width / ImageAreaWidth);
			// The enlarged field is saved under ScoutFieldCal, and the configured ScoutField is
			// left as entered.
			settings.ScoutFieldCal = CalculatedScanField;

			// Save
			aurora.SettingEntry.Save("SystemParameterTELVINIX", settings, nameof(FieldScanParams));

			// 6.시작점
			float startX = (float)(-1 * (CalculatedScanField.Width / 2) + (ImageAreaWidth / 2.0));
			// The start point is the centre of the top-left tile, with the field centred on the
			// origin. For a 12 x 12 field with 3 x 3 tiles it is (-4.5, 4.5).
			float startY = (float)((CalculatedScanField.Height / 2.0) - (ImageAreaHeight / 2.0));
			float currentXPos = startX;
			float currentYPos = startY;

			// The old tiles are cloned before Clear, so their user flags survive the rebuild.
			List<ChildBufRowCol> backupChildBufRowCol = camConfig.ChildImage.ChildBufRowCols
					.ConvertAll(o => o.Clone() as ChildBufRowCol);

			// 7.Aurora에 위치 입력
			camConfig.ChildImage.ChildBufRowCols.Clear();
			camConfig.ChildImage.RowCnt = _RowCount;
			camConfig.ChildImage.ColCnt = _ColCount;

			for (int row = 0; row < _RowCount; row++)
			{
				// Y decreases one tile height per row, so rows run from the top down.
				currentYPos = startY - (ImageAreaHeight) * row;
				for (int col = 0; col < _ColCount; col++)
				{
					// 짝수 -> 왼쪽 -> 오른쪽
					if ((row % 2) == 0)
					{
						currentXPos = startX + ImageAreaWidth * col;
					}
					else
					{
						// 홀수 -> 오른쪽 -> 왼쪽
						currentXPos = startX + ImageAreaWidth * (_ColCount - col - 1);
					}
					ChildBufRowCol child = new ChildBufRowCol();
					child.MotorPos = new MotionPoint(currentXPos, currentYPos);
					// ColIdx is the tile's true grid column even on odd rows, where the scan runs
					// right to left. List order therefore follows the motor path, while ColIdx and
					// Rect follow grid position.
					child.ColIdx = (row % 2) == 0 ? col : _ColCount - col - 1;
					child.RowIdx = row;
					// Rect places the tile inside the combined image by grid position. For
					// example, the tile at row 1, column 2 with 640 x 480 children starts at
					// (1280, 480).
					child.Rect = new System.Drawing.Rectangle(_ImageSizeWidthChild * child.ColIdx, _ImageSizeHeightChild * child.RowIdx, _ImageSizeWidthChild, _ImageSizeHeightChild);
					camConfig.ChildImage.ChildBufRowCols.Add(child);
				}
			}

			#region UseChanged 상태 복구

			// Flags are matched by RowIdx and ColIdx, so a tile that keeps its grid cell keeps its
			// flags. Cells new to the grid keep the defaults of a fresh ChildBufRowCol, and cells
			// that left the grid are dropped.
			for (int i = 0; i < backupChildBufRowCol.Count; i++)
			{
				for (int j = 0; j < camConfig.ChildImage.ChildBufRowCols.Count; j++)
				{
					if (camConfig.ChildImage.ChildBufRowCols[j].RowIdx == backupChildBufRowCol[i].RowIdx &&
						camConfig.ChildImage.ChildBufRowCols[j].ColIdx == backupChildBufRowCol[i].ColIdx)
					{
						camConfig.ChildImage.ChildBufRowCols[j].Enabled = backupChildBufRowCol[i].Enabled;
						camConfig.ChildImage.ChildBufRowCols[j].PosIdx = backupChildBufRowCol[i].PosIdx;
					}
				}
			}

			#endregion

			// The camera config is saved through VisionEnv.AuroraEnv, not through the aurora
			// argument, after all tiles and flags are in place.
			VisionEnv.AuroraEnv.DeviceManager.SaveDeviceConfig(eCamId.Cam0.ToString());
		}

		public int GetimageSizeWidthChild()
		{
			return _ImageSizeWidthChild;
		}

		public int GetimageSizeHeightChild()
		{
			return _ImageSizeHeightChild;
		}

		public int GetrowCount()
		{
			return _RowCount;
		}

		public int GetcolCount()
		{
			return _ColCount;
		}
	}
}
