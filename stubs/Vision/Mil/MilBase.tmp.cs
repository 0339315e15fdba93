// TEMPORARY (i9): base of the Matrox MIL stand-in until branch i8's lands; replaced at that merge.
using System;
using System.Collections.Generic;

namespace Matrox.MatroxImagingLibrary
{
    public struct MIL_ID : IEquatable<MIL_ID>
    {
        private readonly long _value;
        public MIL_ID(long value) { _value = value; }
        public static implicit operator MIL_ID(long value) => new MIL_ID(value);
        public static implicit operator long(MIL_ID id) => id._value;
        public static bool operator ==(MIL_ID a, MIL_ID b) => a._value == b._value;
        public static bool operator !=(MIL_ID a, MIL_ID b) => a._value != b._value;
        public bool Equals(MIL_ID other) => _value == other._value;
        public override bool Equals(object obj) => obj is MIL_ID o && o._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString();
    }

    public struct MIL_INT
    {
        private readonly long _value;
        public MIL_INT(long value) { _value = value; }
        public static implicit operator MIL_INT(long value) => new MIL_INT(value);
        public static implicit operator long(MIL_INT v) => v._value;
        public static explicit operator int(MIL_INT v) => (int)v._value;
        public override string ToString() => _value.ToString();
    }

    public static partial class MIL
    {
        public const long M_NULL = 0;
        public const long M_DEFAULT = 0x10000000;
        public const long M_SIZE_X = 1536;
        public const long M_SIZE_Y = 1537;
        public const long M_SIZE_BAND = 1005;
        public const long M_SIZE_BIT = 1007;
        public const long M_ALL_BANDS = -1;

        internal class SimBuffer
        {
            public int Width, Height, Bands;
            public byte[] Data;
            public SimBuffer Parent;
            public int OffsetX, OffsetY;
            public readonly List<long> Children = new List<long>();

            public byte Get(int band, int x, int y)
                => Parent != null ? Parent.Get(band, x + OffsetX, y + OffsetY) : Data[(band * Height + y) * Width + x];

            public void Set(int band, int x, int y, byte v)
            {
                if (Parent != null) Parent.Set(band, x + OffsetX, y + OffsetY, v);
                else Data[(band * Height + y) * Width + x] = v;
            }
        }

        private static long _nextId = 1;
        internal static readonly Dictionary<long, SimBuffer> Buffers = new Dictionary<long, SimBuffer>();

        internal static long NewId() { lock (Buffers) return _nextId++; }

        internal static SimBuffer GetBuffer(MIL_ID id)
        {
            lock (Buffers) return Buffers.TryGetValue(id, out var b) ? b : throw new ArgumentException($"MIL buffer {id} not allocated");
        }

        public static MIL_INT MbufInquire(MIL_ID bufId, long inquireType, IntPtr userVar)
        {
            SimBuffer b = GetBuffer(bufId);
            switch (inquireType)
            {
                case M_SIZE_X: return b.Width;
                case M_SIZE_Y: return b.Height;
                case M_SIZE_BAND: return b.Bands;
                case M_SIZE_BIT: return 8;
                default: return 0;
            }
        }

        public static void MbufFree(MIL_ID bufId)
        {
            lock (Buffers)
            {
                if (!Buffers.TryGetValue(bufId, out var b)) return;
                foreach (long child in b.Children.ToArray()) MbufFree(child);
                Buffers.Remove(bufId);
            }
        }
    }
}
