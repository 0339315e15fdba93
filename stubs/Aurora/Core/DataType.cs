// Stand-in for the host framework's image size type (Aurora.Api.DataType.ImageSize).
namespace Aurora.Api.DataType
{
    public partial class ImageSize
    {
        public ImageSize() { }
        public ImageSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
