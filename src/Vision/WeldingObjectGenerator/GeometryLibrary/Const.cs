/*
 * Single double constant EPSILON (1e-4), visible only inside this assembly.
 */
namespace WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary
{
    internal static class Const
    {
        public const double EPSILON = 1e-4;
    }
}
