/*
 * Internal class with only an empty constructor; it holds no state.
 */
namespace WeldingCommon
{
    internal class EquipDefCommon
    {
        public EquipDefCommon()
        {
        }
    }
}
