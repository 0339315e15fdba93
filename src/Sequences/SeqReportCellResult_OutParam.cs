namespace WeldingCommon.Sequences
{
    /// <summary>
    /// seq의 출력 parameter를 정의하는 class
    /// </summary>
    public class SeqReportCellResult_OutParam : OutParam
    {

    }
}
