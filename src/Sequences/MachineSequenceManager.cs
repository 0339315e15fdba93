namespace WeldingCommon.Sequences
{
    /// <summary>
    /// The machine's sequence manager: the machine's setup calls its Register from RegisterSequences, which
    /// registers every common sequence under the id its callers use.
    /// </summary>
    public class MachineSequenceManager : CommonSequenceManager
    {
    }
}
