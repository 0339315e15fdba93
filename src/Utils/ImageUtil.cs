/*
 * Saves a MIL buffer as a JPEG. Pixels are read on the caller's thread into a managed array:
 * packed BGR for three bands, a single plane otherwise. A closure then fills a 24-bit bitmap row
 * by row, repeating the grey byte into all three channels, and encodes it at the given quality.
 * With isAsync only the bitmap fill and the file write run on the thread pool; the MIL buffer is
 * no longer touched there. The Task is not kept, so errors there do not reach the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Matrox.MatroxImagingLibrary;

namespace WeldingCommon.Utils
{
    /// <summary>
    /// Image files of the module.
    /// </summary>
    public static class ImageUtil
    {
        /// <summary>
        /// Writes a MIL image (one band grey or three bands colour) as a JPEG of the given quality
        /// (0-100) to path, creating its folder; with isAsync the write runs on the thread pool.
        /// </summary>
        public static void SaveFieldScanImageJPG(MIL_ID image, string path, int quality, bool isAsync = false)
        {
            int width = (int)MIL.MbufInquire(image, MIL.M_SIZE_X, IntPtr.Zero);
            int height = (int)MIL.MbufInquire(image, MIL.M_SIZE_Y, IntPtr.Zero);
            int bands = (int)MIL.MbufInquire(image, MIL.M_SIZE_BAND, IntPtr.Zero);
            // For example, 640x480 is 307,200 bytes grey and 921,600 bytes colour.
            byte[] data = new byte[width * height * bands];
            MIL.MbufGetColor(image, bands == 3 ? MIL.M_PACKED_BGR24 : MIL.M_DEFAULT, MIL.M_ALL_BANDS, data);

            Action save = () =>
            {
                using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                {
                    BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    // Stride is padded to a multiple of four: width 5 gives 15 data bytes in a
                    // 16-byte stride, and the unused tail stays zero.
                    byte[] row = new byte[locked.Stride];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                            for (int c = 0; c < 3; c++)
                                row[x * 3 + c] = bands == 3 ? data[(y * width + x) * 3 + c] : data[y * width + x];
                        Marshal.Copy(row, 0, locked.Scan0 + y * locked.Stride, locked.Stride);
                    }
                    bitmap.UnlockBits(locked);

                    // GetFullPath gives a bare file name its folder, since GetDirectoryName of a
                    // bare name is empty.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                    using (EncoderParameters parameters = new EncoderParameters(1))
                    {
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                        bitmap.Save(path, jpeg, parameters);
                    }
                }
            };

            if (isAsync)
                Task.Run(save);
            else
                save();
        }
    }
}
