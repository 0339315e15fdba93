using Aurora.Api;
using Newtonsoft.Json;
using PropertyTools.DataAnnotations;
using System;
using System.Data;
using System.IO;
using System.Linq;
using WeldingCommon.Utils;

namespace WeldingCommon.Settings
{
    /// <summary>
    /// ‘Laser - Center or Ring’에 대한 보정 파라미터 관리 클래스입니다.<br/>
    /// 보정 테이블과 CSV 파일 경로 및 최대 출력값 등을 포함하며,<br/>
    /// 전력(Watt) ↔ 전압(V) ↔ 퍼센트(%) 변환 로직도 제공합니다.
    /// </summary>
    public class LaserPowerCalParam : ISettingItem
    {
        // ----------------------------------------------------
        // 공통 보정 테이블 (static)
        // ----------------------------------------------------
        private static DataTable m_centerCalibrationTable;
        /// <summary>
        /// The tables are static, so every instance shares one Center and one Ring table, and
        /// loading through any instance replaces them for all.
        /// </summary>
        private static DataTable m_ringCalibrationTable;

        // ----------------------------------------------------
        // CSV 경로
        // ----------------------------------------------------
        private string m_centerBeamPath;
        private string m_ringBeamPath;

        // ----------------------------------------------------
        // 빔 모드 (Center, Ring, Error)
        // ----------------------------------------------------
        public enum beamMode : int
        {
            Center = 1,
            Ring = 2,
            Error = 3
        }

        /// <summary>
        /// Center 빔 보정 테이블
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public DataTable CenterCalibrationTable
        {
            get { return m_centerCalibrationTable; }
            set { m_centerCalibrationTable = value; }
        }

        /// <summary>
        /// Ring 빔 보정 테이블
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public DataTable RingCalibrationTable
        {
            get { return m_ringCalibrationTable; }
            set { m_ringCalibrationTable = value; }
        }

        #region [보정 csv 경로 속성]

        /// <summary>
        /// 파워 보정 Center Beam CSV 파일 경로
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Calibration")]
        [InputFilePath]
        [DisplayName("PowerCalibrationCenterBeamCSVFile")]
        public string PowerCalibrationCenterBeamCSVFile { get; set; }

        /// <summary>
        /// 파워 보정 Ring Beam CSV 파일 경로
        /// </summary>
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Calibration")]
        [InputFilePath]
        [DisplayName("PowerCalibrationRingBeamCSVFile")]
        public string PowerCalibrationRingBeamCSVFile { get; set; }

        /// <summary>
        /// Center 보정 테이블의 최대 전력
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Category("Calibration")]
        [InputFilePath]
        [DisplayName("MaxCenterPower")]
        public static double MaxCenterPower { get; set; }
        /// <summary>
        /// Ring 보정 테이블의 최대 전력
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Category("Calibration")]
        [InputFilePath]
        [DisplayName("MaxRingPower")]
        public static double MaxRingPower { get; set; }

        #endregion

        #region [초기화 로직 - CSV 파일 로드 후 최대 전력값 계산]

        /// <summary>
        /// 생성자
        /// </summary>
        public LaserPowerCalParam()
        {
        }

        /// <summary>
        /// CSV 파일에서 데이터를 로드하고, 최대 전력값(Center/Ring)을 계산합니다.
        /// </summary>
        /// <param name="centerBeamPath">Center Beam CSV 경로</param>
        /// <param name="ringBeamPath">Ring Beam CSV 경로</param>
        public void Initialize(string centerBeamPath, string ringBeamPath)
        {
            // 새로운 DataTable 객체 생성
            m_centerCalibrationTable = new DataTable("CenterCalibration");
            // Fresh tables are made here, but LoadTable replaces both outright when the extensions
            // match; if either path is not a CSV, these empty tables stay and the max power
            // reads below are skipped.
            m_ringCalibrationTable = new DataTable("RingCalibration");

            // CSV 파일 로드
            LoadTable(centerBeamPath, ringBeamPath);

            // Center 보정 테이블의 마지막 행(두 번째 열)을 최대 전력으로 지정
            if (CenterCalibrationTable.Rows.Count > 0)
                MaxCenterPower = (double)CenterCalibrationTable.Rows[CenterCalibrationTable.Rows.Count - 1][1];
            // Ring 보정 테이블의 마지막 행(두 번째 열)을 최대 전력으로 지정
            if (RingCalibrationTable.Rows.Count > 0)
                MaxRingPower = (double)RingCalibrationTable.Rows[RingCalibrationTable.Rows.Count - 1][1];
        }

        /// <summary>
        /// 보정용 데이터 테이블을 초기화합니다. (Index, Desired Power, Calibrated Power)
        /// </summary>
        /// <param name="maxPower">최대 전력 (W)</param>
        /// <param name="interval">Index 간격(%)</param>
        /// <param name="dataTable">생성된 결과 DataTable (out)</param>
        /// <param name="beam">beamMode (Center=1, Ring=2)</param>
        public void InitializeTable(double maxPower, double interval, out DataTable dataTable, uint beam = 0)
        {
            // 비어있는 DataTable
            var table = new DataTable();

            // Error 상태인 경우 빈 테이블 반환
            if (beam == (uint)beamMode.Error)
            {
                // With beam 3, the caller gets a table that has no columns at all. The default
                // beam of 0 falls through to the normal build.
                dataTable = table;
            }
            else
            {
                // 기본 컬럼 정의
                table.Columns.Add(new DataColumn("Index", typeof(double)));            // 0
                table.Columns.Add(new DataColumn("DesiredPower", typeof(double)));      // 1
                table.Columns.Add(new DataColumn("CalibratedPower", typeof(double)));   // 2

                // 0~100% 구간
                double i = 0.0;
                DataRow dataRow;
                // Rows run from 0 upward in steps of interval, while the value stays under 100.
                // Example: maxPower 2000 and interval 25 give rows 0/0, 25/500, 50/1000 and
                // 75/1500, and then the fixed 100/2000 row. An interval of zero or less never ends
                // the loop.
                while (i < 100.0)
                {
                    dataRow = table.NewRow();
                    dataRow.ItemArray = new object[] {
                    i,                // Index(%)
                    (maxPower * i / 100.0), // DesiredPower
                    (maxPower * i / 100.0)  // CalibratedPower
                };
                    table.Rows.Add(dataRow);
                    i += interval;
                }

                // 100% 구간 별도 추가 (Index=100)
                dataRow = table.NewRow();
                // The 100% row is always added after the loop, so the table always ends at
                // maxPower. If interval does not divide 100 evenly, the last gap is shorter than
                // the others.
                dataRow.ItemArray = new object[] { 100, maxPower, maxPower };
                table.Rows.Add(dataRow);

                dataTable = table;
            }
        }
        #endregion
        #region [CSV 로드 & 재로드]

        /// <summary>
        /// Center/Ring CSV 파일 경로를 받아 보정 테이블(Center/Ring) 로딩
        /// </summary>
        /// <param name="centerBeamPath">Center Beam CSV 경로</param>
        /// <param name="ringBeamPath">Ring Beam CSV 경로</param>
        public void LoadTable(string centerBeamPath, string ringBeamPath)
        {
            // CSV 확장자 검사
            if (Path.GetExtension(centerBeamPath).ToUpper().Contains("CSV") &&
                Path.GetExtension(ringBeamPath).ToUpper().Contains("CSV"))
            {
                // CSV → DataTable
                CenterCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(centerBeamPath, true, ',');
                RingCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(ringBeamPath, true, ',');

                // 파일 경로 캐싱
                m_centerBeamPath = centerBeamPath;
                m_ringBeamPath = ringBeamPath;
            }
        }

        /// <summary>
        /// 캐싱된 CSV 경로를 이용해 보정 테이블을 다시 로드합니다.
        /// </summary>
        public void ReLoadTable()
        {
            // This throws if LoadTable never stored paths, because GetExtension of null gives null
            // and ToUpper then fails.
            if (Path.GetExtension(m_centerBeamPath).ToUpper().Contains("CSV") &&
                Path.GetExtension(m_ringBeamPath).ToUpper().Contains("CSV"))
            {
                CenterCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(m_centerBeamPath, true, ',');
                RingCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(m_ringBeamPath, true, ',');
            }
        }

        #endregion

        #region [CSV 저장]

        /// <summary>
        /// DataTable을 해당 CSV로 저장합니다.
        /// </summary>
        /// <param name="dataTable">저장할 DataTable</param>
        /// <param name="beam">beamMode (Center=1, Ring=2)</param>
        public void SaveTable(DataTable dataTable, uint beam = 1)
        {
            string save_path;

            // The live table is replaced before the export, so a failed write still leaves the new
            // table in use. A beam other than 1 or 2 saves nothing.
            if (beam == (uint)beamMode.Center)
            {
                save_path = PowerCalibrationCenterBeamCSVFile;
                CenterCalibrationTable = dataTable;
                ExcelManagementUnit.ExportToCSV(save_path, CenterCalibrationTable, ",", false);
            }
            if (beam == (uint)beamMode.Ring)
            {
                save_path = PowerCalibrationRingBeamCSVFile;
                RingCalibrationTable = dataTable;
                ExcelManagementUnit.ExportToCSV(save_path, RingCalibrationTable, ",", false);
            }
        }
        #endregion

        #region [보간(Interpolation)]

        /// <summary>
        /// 선형 보간
        /// </summary>
        public double LinearInterpolation(double x1, double x2, double y1, double y2, double volt)
        {
            // 분모가 거의 0이면 x1 반환
            if (Math.Abs(x2 - x1) < double.Epsilon)
            {
                // When the two x values are equal, x1 is returned as is, which avoids a division
                // by zero.
                return x1;
            }

            // 기울기
            double gradient = (y2 - y1) / (x2 - x1);
            // 원하는 y값(volt)에 대한 x
            double point = ((volt - y1 + gradient * x1) / gradient);

            // This solves the line through (x1,y1) and (x2,y2) for x at y = volt. Example: x 0→10,
            // y 0→100 and volt 50 give 5. If y1 equals y2 while x differs, the gradient is 0 and
            // the result is infinite or NaN.
            return point;
        }
        #endregion

        #region [전력/전압 보정 로직]

        // --------------------------------------------------------
        //  Index(%) -> Measured Voltage
        // --------------------------------------------------------
        /// <summary>
        /// Index(%) 값으로 측정 전압(Index=3) 도출
        /// </summary>
        public double CalibrateVoltToVolt(double volt, uint beam = 1)
        {
            DataTable dataTable;
            if (beam == (uint)beamMode.Center)
                dataTable = CenterCalibrationTable;
            else if (beam == (uint)beamMode.Ring)
                dataTable = RingCalibrationTable;
            else
                return 0.0;

            int indexColumn = 0;      // 보정 테이블의 Index(%)
            // Column 3 exists only in tables loaded from CSV. Tables built by InitializeTable have
            // just three columns, so reading column 3 from them throws.
            int measuredVoltageColumn = 3; // MeasuredVoltage
            double x1 = 0.0, x2 = 0.0, y1 = 0.0, backVolt = 0.0;

            // Row 0 is only a lower bound. A value matches the first row i where previous < value
            // <= row i, so a value of zero or less, one above the last row, or one with no
            // matching row returns 0.0. The columns must rise row by row for this search to hold.
            for (int i = 1; i < dataTable.Rows.Count; i++)
            {
                // Cells are read through strings, so text columns from the CSV import work as
                // well. A cell that cannot be parsed counts as 0.
                double.TryParse(Convert.ToString(dataTable.Rows[i][indexColumn]), out backVolt);
                if (y1 < volt && volt <= backVolt)
                {
                    double.TryParse(Convert.ToString(dataTable.Rows[i - 1][measuredVoltageColumn]), out x1);
                    double.TryParse(Convert.ToString(dataTable.Rows[i][measuredVoltageColumn]), out x2);

                    return LinearInterpolation(x1, x2, y1, backVolt, volt);
                }
                // y1 starts at 0, not at row 0's value, and takes each row's value after that row
                // is checked.
                y1 = backVolt;
            }
            return 0.0;
        }

        /// <summary>
        /// Calibrated Power(W) → Index(%)
        /// </summary>
        public double CalibrateWattToPercent(double power, uint beam = 1)
        {
            DataTable dataTable;
            if (beam == (uint)beamMode.Center)
                dataTable = CenterCalibrationTable;
            else if (beam == (uint)beamMode.Ring)
                dataTable = RingCalibrationTable;
            else
                return 0.0;

            int indexColumn = 0; // Index(%)
            int calibratedPowerColumn = 2; // CalibratedPower(W)

            double x1 = 0.0, x2 = 0.0, y1 = 0.0, backVolt = 0.0;

            for (int i = 1; i < dataTable.Rows.Count; i++)
            {
                // This runs the reverse way: it looks up the bracket in CalibratedPower (column 2)
                // and interpolates Index (column 0).
                double.TryParse(Convert.ToString(dataTable.Rows[i][calibratedPowerColumn]), out backVolt);

                if (y1 < power && power <= backVolt)
                {
                    double.TryParse(Convert.ToString(dataTable.Rows[i - 1][indexColumn]), out x1);
                    double.TryParse(Convert.ToString(dataTable.Rows[i][indexColumn]), out x2);

                    return LinearInterpolation(x1, x2, y1, backVolt, power);
                }

                y1 = backVolt;
            }
            return 0.0;
        }

        /// <summary>
        /// Index(%) → Calibrated Power(W)
        /// </summary>
        public double CalibratePercentToWatt(double power, uint beam = 1)
        {
            DataTable dataTable;
            if (beam == (uint)beamMode.Center)
                dataTable = CenterCalibrationTable;
            else if (beam == (uint)beamMode.Ring)
                dataTable = RingCalibrationTable;
            else
                return 0.0;

            int indexColumn = 0; // Index(%)
            int calibratedPowerColumn = 2; // CalibratedPower(W)

            double x1 = 0.0, x2 = 0.0, y1 = 0.0, backVolt = 0.0;

            for (int i = 1; i < dataTable.Rows.Count; i++)
            {
                // The bracket is found on Index (column 0), and the result comes from
                // CalibratedPower (column 2).
                double.TryParse(Convert.ToString(dataTable.Rows[i][indexColumn]), out backVolt);

                if (y1 < power && power <= backVolt)
                {
                    double.TryParse(Convert.ToString(dataTable.Rows[i - 1][calibratedPowerColumn]), out x1);
                    double.TryParse(Convert.ToString(dataTable.Rows[i][calibratedPowerColumn]), out x2);

                    return LinearInterpolation(x1, x2, y1, backVolt, power);
                }

                y1 = backVolt;
            }
            return 0.0;
        }

        /// <summary>
        /// Desired Power → Calibrated Power
        /// </summary>
        public int CalibrateWattToWatt(int power, uint beam = 1)
        {
            DataTable dataTable;
            if (beam == (uint)beamMode.Center)
                dataTable = CenterCalibrationTable;
            else if (beam == (uint)beamMode.Ring)
                dataTable = RingCalibrationTable;
            else
                return 0;

            int y1Row = 1; // DesiredPower(W)
            int y2Row = 2; // CalibratedPower(W)

            double x1 = 0.0, x2 = 0.0, y1 = 0.0, backVolt = 0.0;

            for (int i = 1; i < dataTable.Rows.Count; i++)
            {
                // The bracket is found on DesiredPower (column 1). Only whole watts go in, and the
                // result is rounded to the nearest integer using banker's rounding, since
                // Math.Round defaults to MidpointRounding.ToEven.
                double.TryParse(Convert.ToString(dataTable.Rows[i][y1Row]), out backVolt);

                if (y1 < power && power <= backVolt)
                {
                    double.TryParse(Convert.ToString(dataTable.Rows[i - 1][y2Row]), out x1);
                    double.TryParse(Convert.ToString(dataTable.Rows[i][y2Row]), out x2);

                    return (int)Math.Round(LinearInterpolation(x1, x2, y1, backVolt, power), 0);
                }

                y1 = backVolt;
            }
            return 0;
        }

        /// <summary>
        /// Desired Power → Measured Voltage
        /// </summary>
        public double CalibrateWattToMeasuredVoltage(double power, uint beam = 1)
        {
            DataTable dataTable;
            if (beam == (uint)beamMode.Center)
                dataTable = CenterCalibrationTable;
            else if (beam == (uint)beamMode.Ring)
                dataTable = RingCalibrationTable;
            else
                return 0.0;

            int y1Row = 1; // DesiredPower(W)
            int y2Row = 3; // MeasuredVoltage

            double x1 = 0.0, x2 = 0.0, y1 = 0.0, backVolt = 0.0;

            for (int i = 1; i < dataTable.Rows.Count; i++)
            {
                // The bracket is found on DesiredPower (column 1), and the result comes from the
                // measured voltage in column 3.
                double.TryParse(Convert.ToString(dataTable.Rows[i][y1Row]), out backVolt);

                if (y1 < power && power <= backVolt)
                {
                    double.TryParse(Convert.ToString(dataTable.Rows[i - 1][y2Row]), out x1);
                    double.TryParse(Convert.ToString(dataTable.Rows[i][y2Row]), out x2);

                    return LinearInterpolation(x1, x2, y1, backVolt, power);
                }

                y1 = backVolt;
            }
            return 0.0;
        }

        /// <summary>
        /// Index(%) → Measured Voltage
        /// </summary>
        public double CalibratePercentToMeasuredVoltage(double power, uint beam = 1)
        {
            DataTable dataTable;
            if (beam == (uint)beamMode.Center)
                dataTable = CenterCalibrationTable;
            else if (beam == (uint)beamMode.Ring)
                dataTable = RingCalibrationTable;
            else
                return 0.0;

            int y1Row = 0; // %
            int y2Row = 3; // MeasuredVoltage

            double x1 = 0.0, x2 = 0.0, y1 = 0.0, backVolt = 0.0;

            for (int i = 1; i < dataTable.Rows.Count; i++)
            {
                // The bracket is found on Index (column 0), and the result comes from the measured
                // voltage in column 3.
                double.TryParse(Convert.ToString(dataTable.Rows[i][y1Row]), out backVolt);

                if (y1 < power && power <= backVolt)
                {
                    double.TryParse(Convert.ToString(dataTable.Rows[i - 1][y2Row]), out x1);
                    double.TryParse(Convert.ToString(dataTable.Rows[i][y2Row]), out x2);

                    return LinearInterpolation(x1, x2, y1, backVolt,  power);
                }

                y1 = backVolt;
            }
            return 0.0;
        }

        #endregion
    }
}
