// Stand-in for the vision framework's MIL helper (MilCommon.MilEnvironment): allocates the simulated MIL system of a
// board and the image buffers a camera config asks for, and copies, crops, clears and frees buffers.
using System.Collections.Generic;
using System.Drawing;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using VisionCommon;

namespace MilCommon
{
    public class MilEnvironment
    {
        private const long IMAGE_ATTRIBUTE = 60;
        private readonly Dictionary<(eBoardType, int), MIL_ID> _systems = new Dictionary<(eBoardType, int), MIL_ID>();

        public static MilEnvironment Instance { get; } = new MilEnvironment();

        public void AllocSys(eBoardType boardType, int slot)
        {
            lock (_systems)
            {
                if (_systems.ContainsKey((boardType, slot))) return;
                MIL_ID system = MIL.M_NULL;
                MIL.MsysAlloc(boardType.ToString(), slot, MIL.M_DEFAULT, ref system);
                _systems[(boardType, slot)] = system;
            }
        }

        /// <summary>The simulated MIL runtime holds no licence: a stand-in passes no licence check.</summary>
        public bool HasValidLicense()
        {
            return false;
        }

        public MIL_ID GetSystem(eBoardType boardType, int slot)
        {
            lock (_systems) return _systems.TryGetValue((boardType, slot), out MIL_ID system) ? system : MIL.M_NULL;
        }

        private MIL_ID SystemOf(CamConfig camConfig) => GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos);

        private int Alloc(CamConfig camConfig, int width, int height, ref MIL_ID image)
        {
            if (image != MIL.M_NULL) FreeImage(image);
            MIL.MbufAllocColor(SystemOf(camConfig), camConfig.ImageSize.Channel < 1 ? 1 : camConfig.ImageSize.Channel, width, height, 8, IMAGE_ATTRIBUTE, ref image);
            return image == MIL.M_NULL ? -1000000 : 0;
        }

        public int AllocOriginalImage(CamConfig camConfig, ref MIL_ID image) => Alloc(camConfig, camConfig.ImageSize.Width, camConfig.ImageSize.Height, ref image);

        public int AllocFilteredImage(CamConfig camConfig, ref MIL_ID image) => Alloc(camConfig, camConfig.ImageSize.Width, camConfig.ImageSize.Height, ref image);

        public int AllocCroppedImage(CamConfig camConfig, ref MIL_ID image)
        {
            ImageSize size = GetImageSize(camConfig);
            return Alloc(camConfig, size.Width, size.Height, ref image);
        }

        /// <summary>The stitched image of the child grid: ColCnt by RowCnt images.</summary>
        public int AllocParentImage(CamConfig camConfig, ref MIL_ID parentImage)
        {
            int cols = camConfig.ChildImage.ColCnt < 1 ? 1 : camConfig.ChildImage.ColCnt;
            int rows = camConfig.ChildImage.RowCnt < 1 ? 1 : camConfig.ChildImage.RowCnt;
            int ret = Alloc(camConfig, camConfig.ImageSize.Width * cols, camConfig.ImageSize.Height * rows, ref parentImage);
            if (ret == 0) MIL.MbufClear(parentImage, 0.0);
            return ret;
        }

        public int AllocParentImage(CamConfig camConfig, out object parentImage)
        {
            MIL_ID image = MIL.M_NULL;
            int ret = AllocParentImage(camConfig, ref image);
            parentImage = image;
            return ret;
        }

        /// <summary>One child of the parent per ChildBufRowCol, at its column and row.</summary>
        public int AllocChildImages(CamConfig camConfig, MIL_ID parentImage, ref object[] childImages)
        {
            var rowCols = camConfig.ChildImage.ChildBufRowCols;
            childImages = new object[rowCols.Count];
            for (int i = 0; i < rowCols.Count; i++)
            {
                MIL_ID child = MIL.M_NULL;
                MIL.MbufChild2d(parentImage, rowCols[i].ColIdx * camConfig.ImageSize.Width, rowCols[i].RowIdx * camConfig.ImageSize.Height,
                    camConfig.ImageSize.Width, camConfig.ImageSize.Height, ref child);
                childImages[i] = child;
            }
            return 0;
        }

        /// <summary>The size after the crop ratios.</summary>
        public ImageSize GetImageSize(CamConfig camConfig)
        {
            return new ImageSize
            {
                Width = (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX),
                Height = (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY),
                Channel = camConfig.ImageSize.Channel,
                BitDepth = camConfig.ImageSize.BitDepth,
            };
        }

        public static object CloneImage(MIL_ID image)
        {
            if (image == MIL.M_NULL) return (MIL_ID)MIL.M_NULL;
            MIL_ID clone = MIL.M_NULL;
            MIL.MbufAllocColor(MIL.M_DEFAULT, (int)MIL.MbufInquire(image, MIL.M_SIZE_BAND, System.IntPtr.Zero),
                MIL.MbufInquire(image, MIL.M_SIZE_X, System.IntPtr.Zero), MIL.MbufInquire(image, MIL.M_SIZE_Y, System.IntPtr.Zero), 8, IMAGE_ATTRIBUTE, ref clone);
            MIL.MbufCopy(image, clone);
            return clone;
        }

        public static void ClearImage(object image)
        {
            if (image is MIL_ID id && id != MIL.M_NULL) MIL.MbufClear(id, 0.0);
        }

        public static void FreeImage(object image)
        {
            if (image is MIL_ID id && id != MIL.M_NULL) MIL.MbufFreeWithChildren(id);
        }

        public static void FreeProcImages(int count, object[] procImages)
        {
            if (procImages == null) return;
            for (int i = 0; i < count && i < procImages.Length; i++)
            {
                FreeImage(procImages[i]);
                procImages[i] = (MIL_ID)MIL.M_NULL;
            }
        }

        public static void CopyImage(MIL_ID src, MIL_ID dst) => MIL.MbufCopy(src, dst);

        /// <summary>A child buffer of the image over the crop rectangle.</summary>
        public static MIL_ID CropImage(MIL_ID image, Rectangle cropRoi)
        {
            MIL_ID cropped = MIL.M_NULL;
            MIL.MbufChild2d(image, cropRoi.X, cropRoi.Y, cropRoi.Width, cropRoi.Height, ref cropped);
            return cropped;
        }
    }
}
