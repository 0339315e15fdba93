// Stand-in for the host framework's members the vision module reads (Aurora.Api.EquipmentInfo's simulation and
// sequence modes, Aurora.Api.DataType.ImageSize's channel and bit depth), added to the host core's partial types.
namespace Aurora.Api
{
    public enum SequenceMode { Normal, DryRun, Transfer }

    public partial class EquipmentInfo
    {
        public bool SimulationMode { get; set; }
        public SequenceMode SequenceMode { get; set; } = SequenceMode.Normal;
    }
}

namespace Aurora.Api.DataType
{
    public partial class ImageSize
    {
        public int Channel { get; set; } = 1;
        public int BitDepth { get; set; } = 8;
    }
}
