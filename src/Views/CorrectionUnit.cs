/*
 * Holds one cell of the scanner correction grid: its 1-based column and row, the master target
 * position as floats and the measured vision position as integers. Each setter goes through
 * SetProperty, so a bound grid refreshes when a value changes.
 */
using Aurora.View;

namespace WeldingCommon.Views
{
    public class CorrectionUnit : NotifyPropertyChangedBase
    {
        private int _Column;
        public int Column
        {
            get => _Column;
            set => SetProperty(ref _Column, value);
        }

        private int _Row;
        public int Row
        {
            get => _Row;
            set => SetProperty(ref _Row, value);
        }

        private float _MasterX;
        public float MasterX
        {
            get => _MasterX;
            set => SetProperty(ref _MasterX, value);
        }
        
        private float _MasterY;
        public float MasterY
        {
            get => _MasterY;
            set => SetProperty(ref _MasterY, value);
        }

        /// <summary>
        /// The vision values stay 0 until the calibration sequence reports a measurement for this
        /// cell.
        /// </summary>
        private int _VisionX;
        public int VisionX
        {
            get => _VisionX;
            set => SetProperty(ref _VisionX, value);
        }

        private int _VisionY;
        public int VisionY
        {
            get => _VisionY;
            set => SetProperty(ref _VisionY, value);
        }
    }
}
