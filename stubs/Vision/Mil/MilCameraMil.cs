// Stand-in for the Matrox MIL digitizer and buffer calls the machine's camera makes (Matrox.MatroxImagingLibrary.MIL,
// part): a simulated system and digitizer. A digitizer's frame size comes from its DCF file (lines "SIZE_X n",
// "SIZE_Y n", "SIZE_BAND n") or is 1280x1024x1; a line "IMAGE_FILE f" (f beside the DCF file or a full path) makes
// every frame that image, at its size (gray, or red, green, blue for 3 bands); without it a frame is a ramp. It keeps
// the controls and features it is set, and while a process runs, each software trigger (or, when its trigger source
// is not software, each laser pin-out pulse of the scanner stand-in) fills the next buffer of the process with a
// frame and calls the hook.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Matrox.MatroxImagingLibrary
{
    public struct MIL_INT
    {
        private readonly long _value;
        public MIL_INT(long value) { _value = value; }
        public static implicit operator MIL_INT(long value) => new MIL_INT(value);
        public static implicit operator long(MIL_INT v) => v._value;
        public static explicit operator int(MIL_INT v) => (int)v._value;
        public override string ToString() => _value.ToString();
    }

    public delegate MIL_INT MIL_DIG_HOOK_FUNCTION_PTR(MIL_INT HookType, MIL_ID EventId, IntPtr UserDataPtr);

    public static partial class MIL
    {
        public const long M_SIZE_BIT = 1007;
        public const long M_ENABLE = -9997;
        public const long M_DISABLE = -9999;
        public const long M_ON = 1;
        public const long M_START = 0x00000002;
        public const long M_STOP = 0x00000004;
        public const long M_SYNCHRONOUS = 0x00000001;
        public const long M_MODIFIED_BUFFER = 0x40000000;
        public const long M_BUFFER_ID = 0x00000001;
        public const long M_BUFFER_INDEX = 0x00000002;

        // Raw control ids the machine's camera uses (see its source): software trigger fire, presence, exposure.
        private const long SW_TRIGGER_GEV = 4209;
        private const long SW_TRIGGER_GENTL = 132173;
        private const long CAMERA_PRESENT = 5315;
        private const long EXPOSURE_TIME = 6652;
        private const long EXPOSURE_MIN = (1L << 40) + EXPOSURE_TIME;
        private const long EXPOSURE_MAX = (1L << 41) + EXPOSURE_TIME;
        private const long TRIGGER_SOURCE_GEV = 4053;
        private const long TRIGGER_SOURCE_GENTL = 131173;
        private const long TRIGGER_SOURCE_SOFTWARE = 65536;

        private class SimDigitizer
        {
            public int Width = 1280, Height = 1024, Bands = 1;
            public readonly Dictionary<long, double> Controls = new Dictionary<long, double>
            {
                { EXPOSURE_TIME, 10000 }, { EXPOSURE_MIN, 20 }, { EXPOSURE_MAX, 1000000 }, { 6607, 30 },
            };
            public MIL_ID[] ProcessBuffers;
            public MIL_DIG_HOOK_FUNCTION_PTR Hook;
            public IntPtr HookUserData;
            public int NextIndex, LastIndex = -1, FrameCount;
            public bool HwTrigger;
            public byte[] Frame;
        }

        static MIL() { AuroraLaserScanner.Scanner.LaserPinOutPulse += HardwareTrigger; }

        /// <summary>The scanner's laser pin-out pulse: each digitizer with a hardware trigger source grabs a frame.</summary>
        private static void HardwareTrigger()
        {
            KeyValuePair<long, SimDigitizer>[] digitizers;
            lock (Digitizers) digitizers = Digitizers.Where(d => d.Value.HwTrigger).ToArray();
            foreach (var d in digitizers) Grab(d.Key, d.Value);
        }

        private static readonly Dictionary<long, SimDigitizer> Digitizers = new Dictionary<long, SimDigitizer>();
        private static readonly HashSet<long> Systems = new HashSet<long>();

        /// <summary>Number of digitizers allocated and not yet freed.</summary>
        public static int AllocatedDigitizerCount { get { lock (Digitizers) return Digitizers.Count; } }

        public static MIL_ID MsysAlloc(string systemDescriptor, long systemNum, long initFlag, ref MIL_ID systemId)
        {
            systemId = NewId();
            lock (Systems) Systems.Add(systemId.Value);
            return systemId;
        }

        public static bool IsSystemAllocated(MIL_ID systemId) { lock (Systems) return Systems.Contains(systemId.Value); }

        public static MIL_INT M_GC_CAMERA_ID(string cameraName) => NewId();

        /// <summary>A child buffer is a window (offset, size) on its parent's pixels.</summary>
        private partial class SimBuffer
        {
            public SimBuffer Parent;
            public int OffsetX, OffsetY;
            public readonly List<long> Children = new List<long>();

            public byte GetPixel(int band, int x, int y)
                => Parent != null ? Parent.GetPixel(band, x + OffsetX, y + OffsetY) : Data[(band * Height + y) * Width + x];

            public void SetPixel(int band, int x, int y, byte v)
            {
                if (Parent != null) Parent.SetPixel(band, x + OffsetX, y + OffsetY, v);
                else Data[(band * Height + y) * Width + x] = v;
            }
        }

        private static long _NextDigId = 1L << 32;

        private static long NewId() { lock (_Buffers) return _NextDigId++; }

        /// <summary>Frees a buffer with its children (a child also leaves its parent's list).</summary>
        public static void MbufFreeWithChildren(MIL_ID bufferId)
        {
            SimBuffer b;
            lock (_Buffers) if (!_Buffers.TryGetValue(bufferId.Value, out b)) return;
            foreach (long child in b.Children.ToArray()) MbufFreeWithChildren(child);
            lock (_Buffers) b.Parent?.Children.Remove(bufferId.Value);
            MbufFree(bufferId);
        }

        private static SimDigitizer Dig(MIL_ID digId)
        {
            lock (Digitizers) return Digitizers.TryGetValue(digId.Value, out var d) ? d : throw new ArgumentException($"MIL digitizer {digId} not allocated");
        }

        public static MIL_ID MdigAlloc(MIL_ID systemId, MIL_INT deviceNum, string dataFormat, long initFlag, ref MIL_ID digitizerId)
        {
            if (!IsSystemAllocated(systemId)) throw new ArgumentException($"MIL system {systemId} not allocated");
            var dig = new SimDigitizer();
            if (File.Exists(dataFormat))
            {
                foreach (string[] kv in File.ReadAllLines(dataFormat).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(kv => kv.Length == 2))
                {
                    if (kv[0] == "SIZE_X") dig.Width = int.Parse(kv[1]);
                    else if (kv[0] == "SIZE_Y") dig.Height = int.Parse(kv[1]);
                    else if (kv[0] == "SIZE_BAND") dig.Bands = int.Parse(kv[1]);
                    else if (kv[0] == "IMAGE_FILE") LoadFrame(dig, Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFormat)), kv[1]));
                }
            }
            digitizerId = NewId();
            lock (Digitizers) Digitizers[digitizerId.Value] = dig;
            return digitizerId;
        }

        /// <summary>The image file as the digitizer's frame (band planes), at the image's size.</summary>
        private static void LoadFrame(SimDigitizer dig, string imageFile)
        {
            using (var image = new Bitmap(imageFile))
            {
                dig.Width = image.Width;
                dig.Height = image.Height;
                BitmapData locked = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] bgr = new byte[locked.Stride * image.Height];
                Marshal.Copy(locked.Scan0, bgr, 0, bgr.Length);
                image.UnlockBits(locked);
                dig.Frame = new byte[dig.Width * dig.Height * 3];
                for (int band = 0; band < 3; band++)
                    for (int y = 0; y < dig.Height; y++)
                        for (int x = 0; x < dig.Width; x++)
                            dig.Frame[(band * dig.Height + y) * dig.Width + x] = bgr[y * locked.Stride + x * 3 + 2 - band];
            }
        }

        public static void MdigFree(MIL_ID digitizerId) { lock (Digitizers) Digitizers.Remove(digitizerId.Value); }

        public static void MdigHalt(MIL_ID digitizerId) => Dig(digitizerId);

        public static void MdigControl(MIL_ID digitizerId, long controlType, MIL_INT controlValue)
        {
            SimDigitizer dig = Dig(digitizerId);
            if (controlType == SW_TRIGGER_GEV || controlType == SW_TRIGGER_GENTL)
                Grab(digitizerId, dig);
            else
                lock (dig)
                {
                    dig.Controls[controlType] = (long)controlValue;
                    if (controlType == TRIGGER_SOURCE_GEV || controlType == TRIGGER_SOURCE_GENTL)
                        dig.HwTrigger = (long)controlValue != TRIGGER_SOURCE_SOFTWARE;
                }
        }

        public static void MdigControlFeature(MIL_ID digitizerId, long controlType, string featureName, long featureType, string value)
        {
            SimDigitizer dig = Dig(digitizerId);
            if (featureName == "ExposureTime")
                lock (dig) dig.Controls[EXPOSURE_TIME] = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void MdigInquire(MIL_ID digitizerId, long inquireType, ref MIL_INT value)
        {
            SimDigitizer dig;
            lock (Digitizers) Digitizers.TryGetValue(digitizerId.Value, out dig);
            if (inquireType == CAMERA_PRESENT) { value = dig == null ? 0 : 1; return; }
            if (dig == null) throw new ArgumentException($"MIL digitizer {digitizerId} not allocated");
            switch (inquireType)
            {
                case M_SIZE_X: value = dig.Width; break;
                case M_SIZE_Y: value = dig.Height; break;
                case M_SIZE_BAND: value = dig.Bands; break;
                case M_SIZE_BIT: value = 8; break;
                default: lock (dig) value = dig.Controls.TryGetValue(inquireType, out double v) ? (long)v : 0; break;
            }
        }

        public static void MdigInquire(MIL_ID digitizerId, long inquireType, ref double value)
        {
            SimDigitizer dig = Dig(digitizerId);
            lock (dig) value = dig.Controls.TryGetValue(inquireType, out double v) ? v : 0;
        }

        /// <summary>M_START keeps the buffers and hook; M_STOP ends the process started with the same hook.</summary>
        public static void MdigProcess(MIL_ID digitizerId, MIL_ID[] destImageArrayPtr, MIL_INT imageCount, long operation, long operationFlag, MIL_DIG_HOOK_FUNCTION_PTR hookHandlerPtr, IntPtr userDataPtr)
        {
            SimDigitizer dig = Dig(digitizerId);
            lock (dig)
            {
                if (operation == M_START)
                {
                    dig.ProcessBuffers = destImageArrayPtr.Take((int)imageCount).ToArray();
                    dig.Hook = hookHandlerPtr;
                    dig.HookUserData = userDataPtr;
                    dig.NextIndex = 0;
                }
                else if (operation == M_STOP && dig.Hook == hookHandlerPtr)
                {
                    dig.ProcessBuffers = null;
                    dig.Hook = null;
                }
            }
        }

        /// <summary>The hook's event id is the digitizer; it answers the buffer (or index) the last frame filled.</summary>
        public static void MdigGetHookInfo(MIL_ID eventId, long infoType, ref MIL_ID userVar)
        {
            SimDigitizer dig = Dig(eventId);
            lock (dig)
            {
                if (infoType == M_MODIFIED_BUFFER + M_BUFFER_ID) userVar = dig.ProcessBuffers[dig.LastIndex];
                else if (infoType == M_MODIFIED_BUFFER + M_BUFFER_INDEX) userVar = new MIL_ID(dig.LastIndex);
            }
        }

        /// <summary>Fills the next process buffer with a frame (the image file's, or a ramp shifted by the frame count) and calls the hook.</summary>
        private static void Grab(MIL_ID digitizerId, SimDigitizer dig)
        {
            MIL_DIG_HOOK_FUNCTION_PTR hook;
            IntPtr userData;
            lock (dig)
            {
                if (dig.Hook == null || dig.ProcessBuffers == null || dig.ProcessBuffers.Length == 0) return;
                dig.LastIndex = dig.NextIndex;
                dig.NextIndex = (dig.NextIndex + 1) % dig.ProcessBuffers.Length;
                dig.FrameCount++;
                SimBuffer buffer = Get(dig.ProcessBuffers[dig.LastIndex]);
                for (int band = 0; band < buffer.Bands; band++)
                    for (int y = 0; y < Math.Min(buffer.Height, dig.Height); y++)
                        for (int x = 0; x < Math.Min(buffer.Width, dig.Width); x++)
                            buffer.SetPixel(band, x, y, dig.Frame != null ? Pixel(dig, band, x, y) : (byte)(x + y + dig.FrameCount));
                hook = dig.Hook;
                userData = dig.HookUserData;
            }
            hook(M_MODIFIED_BUFFER, digitizerId, userData);
        }

        /// <summary>A frame pixel of the image file: red, green, blue for 3 bands, else their mean.</summary>
        private static byte Pixel(SimDigitizer dig, int band, int x, int y)
        {
            int plane = dig.Width * dig.Height, p = y * dig.Width + x;
            return dig.Bands == 3 ? dig.Frame[band * plane + p] : (byte)((dig.Frame[p] + dig.Frame[plane + p] + dig.Frame[2 * plane + p]) / 3);
        }

        public static MIL_ID MbufAlloc2d(MIL_ID systemId, MIL_INT sizeX, MIL_INT sizeY, MIL_INT type, long attribute, ref MIL_ID bufferId)
            => MbufAllocColor(systemId, 1, sizeX, sizeY, type, attribute, ref bufferId);

        public static MIL_ID MbufChild2d(MIL_ID parentBufId, MIL_INT offX, MIL_INT offY, MIL_INT sizeX, MIL_INT sizeY, ref MIL_ID bufferId)
        {
            SimBuffer parent = Get(parentBufId);
            var b = new SimBuffer { Width = (int)sizeX, Height = (int)sizeY, Bands = parent.Bands, Parent = parent, OffsetX = (int)offX, OffsetY = (int)offY };
            bufferId = NewId();
            lock (_Buffers)
            {
                _Buffers[bufferId.Value] = b;
                parent.Children.Add(bufferId.Value);
            }
            return bufferId;
        }

        public static void MbufClear(MIL_ID bufferId, double color)
        {
            SimBuffer b = Get(bufferId);
            for (int band = 0; band < b.Bands; band++)
                for (int y = 0; y < b.Height; y++)
                    for (int x = 0; x < b.Width; x++)
                        b.SetPixel(band, x, y, (byte)color);
        }

        /// <summary>Copies the overlapping part of the source into the destination.</summary>
        public static void MbufCopy(MIL_ID srcBufId, MIL_ID destBufId)
        {
            SimBuffer src = Get(srcBufId), dst = Get(destBufId);
            for (int band = 0; band < Math.Min(src.Bands, dst.Bands); band++)
                for (int y = 0; y < Math.Min(src.Height, dst.Height); y++)
                    for (int x = 0; x < Math.Min(src.Width, dst.Width); x++)
                        dst.SetPixel(band, x, y, src.GetPixel(band, x, y));
        }

        /// <summary>Reads one band of a buffer, row by row.</summary>
        public static void MbufGet(MIL_ID bufferId, byte[] userArray)
        {
            SimBuffer b = Get(bufferId);
            for (int y = 0; y < b.Height; y++)
                for (int x = 0; x < b.Width; x++)
                    userArray[y * b.Width + x] = b.GetPixel(0, x, y);
        }
    }
}

namespace Matrox.MatroxImagingLibrary
{
    public static partial class MIL
    {
        /// <summary>Writes one band of a buffer, row by row.</summary>
        public static void MbufPut(MIL_ID bufferId, byte[] userArray)
        {
            SimBuffer b = Get(bufferId);
            for (int y = 0; y < b.Height; y++)
                for (int x = 0; x < b.Width; x++)
                    b.SetPixel(0, x, y, userArray[y * b.Width + x]);
        }
    }
}
