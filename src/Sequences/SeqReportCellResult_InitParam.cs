namespace WeldingCommon.Sequences
{
    /// <summary>
    /// seq의 입력 parameter를 정의하는 class
    /// </summary>
    public class SeqReportCellResult_InitParam : InitParam
    {
        /// <summary>
        /// Optional; when it is null, the sequence runs to completion without reporting anything.
        /// </summary>
        public RMS.IEDC EDC_Interface { get; set; }
    }
}
