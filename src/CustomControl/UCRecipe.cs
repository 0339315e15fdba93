namespace WeldingCommon.CustomControl
{
    /// <summary>
    /// The recipe panel a machine setup may keep in CommonEquipmentSetup._UCRecipe.
    /// </summary>
    public class UCRecipe : System.Windows.Forms.UserControl
    {
    }
}
