/*
 * Holds the model ID string; nameof makes its value equal to the constant's name.
 */
namespace WeldingCommon
{
    public class CommonModelIds
    {
        public const string EquipmentSpecificModel = nameof(EquipmentSpecificModel);
    }
}
