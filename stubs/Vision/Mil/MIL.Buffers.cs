// Stand-in for the Matrox MIL buffer functions (Matrox.MatroxImagingLibrary.MIL): a simulated buffer store.
// An allocated buffer keeps its size, band count and bytes (band planes, one byte per pixel); get/put copy them.
using System;
using System.Collections.Generic;

namespace Matrox.MatroxImagingLibrary
{
    public static partial class MIL
    {
        public const long M_NULL = 0;
        public const long M_DEFAULT = 0x10000000;
        public const long M_ALL_BANDS = -1;
        public const long M_SIZE_X = 1536;
        public const long M_SIZE_Y = 1537;
        public const long M_SIZE_BAND = 1005;
        // Packed BGR24 colour format of MbufGetColor/MbufPutColor (the raw value the callers pass); any other
        // format copies the bands one plane after another.
        public const long M_PACKED_BGR24 = 135168;

        private partial class SimBuffer
        {
            public int Width, Height, Bands;
            public byte[] Data;
        }

        private static readonly Dictionary<long, SimBuffer> _Buffers = new Dictionary<long, SimBuffer>();
        private static long _NextId = 1;

        public static MIL_ID MbufAllocColor(MIL_ID system, long sizeBand, long sizeX, long sizeY, long type, long attribute, ref MIL_ID bufId)
        {
            lock (_Buffers)
            {
                var buf = new SimBuffer { Width = (int)sizeX, Height = (int)sizeY, Bands = (int)sizeBand };
                buf.Data = new byte[buf.Width * buf.Height * buf.Bands];
                bufId = new MIL_ID(_NextId++);
                _Buffers[bufId.Value] = buf;
                return bufId;
            }
        }

        public static long MbufInquire(MIL_ID bufId, long inquireType, IntPtr userVarPtr)
        {
            SimBuffer buf = Get(bufId);
            if (inquireType == M_SIZE_X) return buf.Width;
            if (inquireType == M_SIZE_Y) return buf.Height;
            if (inquireType == M_SIZE_BAND) return buf.Bands;
            return 0;
        }

        public static void MbufGetColor(MIL_ID bufId, long format, long band, byte[] userArray) => Copy(Get(bufId), format, userArray, true);

        public static void MbufPutColor(MIL_ID bufId, long format, long band, byte[] userArray) => Copy(Get(bufId), format, userArray, false);

        public static void MbufFree(MIL_ID bufId)
        {
            lock (_Buffers) _Buffers.Remove(bufId.Value);
        }

        private static SimBuffer Get(MIL_ID bufId)
        {
            lock (_Buffers)
            {
                if (!_Buffers.TryGetValue(bufId.Value, out SimBuffer buf))
                    throw new ArgumentException($"MIL buffer {bufId} is not allocated.");
                return buf;
            }
        }

        // Bands are stored as planes (band 0 = red for colour). Packed BGR24 interleaves them as B, G, R.
        private static void Copy(SimBuffer buf, long format, byte[] user, bool toUser)
        {
            int plane = buf.Width * buf.Height;
            if (format == M_PACKED_BGR24 && buf.Bands == 3)
            {
                for (int p = 0; p < plane; p++)
                    for (int c = 0; c < 3; c++)
                    {
                        int stored = (2 - c) * plane + p;
                        if (toUser) user[p * 3 + c] = buf.Data[stored];
                        else buf.Data[stored] = user[p * 3 + c];
                    }
            }
            else if (toUser) Array.Copy(buf.Data, user, Math.Min(buf.Data.Length, user.Length));
            else Array.Copy(user, buf.Data, Math.Min(buf.Data.Length, user.Length));
        }
    }
}
