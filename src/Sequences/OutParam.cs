/*
 * Success flag plus untyped payload; Clear resets them to false and null.
 */
namespace WeldingCommon.Sequences
{
    public class OutParam
    {
        public bool Success { get; set; }
        public object Param { get; set; }

        public virtual void Clear()
        {
            Success = false;
            Param = null;
        }
    }
}
