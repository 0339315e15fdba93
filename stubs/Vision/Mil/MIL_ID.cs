// Stand-in for the Matrox MIL identifier type (Matrox.MatroxImagingLibrary.MIL_ID): a plain 64-bit handle.
namespace Matrox.MatroxImagingLibrary
{
    public partial struct MIL_ID
    {
        public long Value { get; }

        public MIL_ID(long value) { Value = value; }

        public static implicit operator MIL_ID(long value) => new MIL_ID(value);
        public static explicit operator long(MIL_ID id) => id.Value;
        public static bool operator ==(MIL_ID a, MIL_ID b) => a.Value == b.Value;
        public static bool operator !=(MIL_ID a, MIL_ID b) => a.Value != b.Value;
        public override bool Equals(object obj) => obj is MIL_ID o && o.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }
}
