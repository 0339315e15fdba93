/*
 * Input and output types for the sequence: the input holds the PLC bit and word addresses it uses,
 * and the output reports whether the weld finished, plus the page number.
 */
namespace WeldingCommon.Sequences.Main
{
    public class SeqCheckWeldingComplete_InitParam : InitParam
    {
        public int WeldingCompleteAddress { get; set; }

        public int WeldingCompleteAckAddress { get; set; }

        public int PageChangeRequestAddress { get; set; }

        public int PageChangeCompleteAddress { get; set; }

        public int PageNoAddress { get; set; }
    }

    public class SeqCheckWeldingComplete_OutParam : OutParam
    {
        public bool IsComplete { get; set; }

        public short PageNo { get; set; }
    }
}
