// Stand-in for OpenCvSharp4.WpfExtensions (OpenCvSharp.WpfExtensions.BitmapSourceConverter): converts 8-bit
// Mats (1, 3 or 4 channels) to and from WPF BitmapSources. Uses WPF, so it only compiles under Mono.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class BitmapSourceConverter
    {
        public static BitmapSource ToBitmapSource(this Mat src)
        {
            PixelFormat format;
            // Only 8-bit Mats with 1, 3 or 4 channels are handled, and the depth is not checked;
            // OpenCvSharp's converter also takes 16-bit and float Mats.
            switch (src.Channels())
            {
                case 1: format = PixelFormats.Gray8; break;
                case 3: format = PixelFormats.Bgr24; break;
                case 4: format = PixelFormats.Bgra32; break;
                default: throw new ArgumentException("Only 1, 3 or 4 channel 8-bit Mats are converted.");
            }
            int stride = src.Cols * src.Channels();
            byte[] pixels = new byte[stride * src.Rows];
            Mat cont = src.IsContinuous() ? src : src.Clone();
            System.Runtime.InteropServices.Marshal.Copy(cont.Data, pixels, 0, pixels.Length);
            if (!ReferenceEquals(cont, src)) cont.Dispose();
            BitmapSource bmp = BitmapSource.Create(src.Cols, src.Rows, 96, 96, format, null, pixels, stride);
            bmp.Freeze();
            return bmp;
        }

        public static Mat ToMat(this BitmapSource src)
        {
            MatType type;
            if (src.Format == PixelFormats.Gray8) type = MatType.CV_8UC1;
            else if (src.Format == PixelFormats.Bgr24) type = MatType.CV_8UC3;
            else if (src.Format == PixelFormats.Bgra32 || src.Format == PixelFormats.Bgr32) type = MatType.CV_8UC4;
            else throw new ArgumentException($"Pixel format {src.Format} is not converted.");
            Mat dst = new Mat(src.PixelHeight, src.PixelWidth, type);
            int stride = src.PixelWidth * dst.Channels();
            byte[] pixels = new byte[stride * src.PixelHeight];
            src.CopyPixels(pixels, stride, 0);
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, dst.Data, pixels.Length);
            return dst;
        }
    }
}
