namespace WeldingCommon.Sequences
{
    /// <summary>
    /// seq의 입력 parameter를 정의하는 class
    /// </summary>
    public class SeqReceiveCellInfo_InitParam : InitParam
    {

    }
}
