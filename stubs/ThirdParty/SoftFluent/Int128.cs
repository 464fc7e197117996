// Stand-in for SoftFluent's Int128 (the library is not served by a registry): a 128-bit value held
// as two public 64-bit halves, which the XML hash writes into through pointers, with the members
// the project calls (Zero, comparison, conversion from int, use as a dictionary key).
using System;

namespace SoftFluent
{
    public struct Int128 : IEquatable<Int128>
    {
        public ulong _hi;
        public ulong _lo;

        public static readonly Int128 Zero = new Int128();

        public Int128(ulong hi, ulong lo)
        {
            _hi = hi;
            _lo = lo;
        }

        public static implicit operator Int128(int value)
        {
            return new Int128(value < 0 ? ulong.MaxValue : 0, (ulong)(long)value);
        }

        public static bool operator ==(Int128 a, Int128 b) { return a._hi == b._hi && a._lo == b._lo; }
        public static bool operator !=(Int128 a, Int128 b) { return !(a == b); }

        public bool Equals(Int128 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Int128 && this == (Int128)obj; }
        public override int GetHashCode() { return (_hi ^ _lo).GetHashCode(); }
        public override string ToString() { return _hi.ToString("x16") + _lo.ToString("x16"); }
    }
}
