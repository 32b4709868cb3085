/*
 * Holds an opaque RGB colour as three bytes and compares colours by value; the structural
 * overloads ignore their comparer and use plain equality and hashing.
 */
using System;
using System.Collections;

namespace Da.Shared
{
    /// <summary>An opaque RGB colour, compared by value.</summary>
    [Serializable]
    public readonly struct Color : IEquatable<Color>, IStructuralEquatable
    {
        public readonly byte R;
        public readonly byte G;
        public readonly byte B;

        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// The casts keep only each value's low byte, so in an unchecked context 256 becomes 0 and
        /// -1 becomes 255.
        /// </summary>
        public static Color FromArgb(int r, int g, int b) => new Color((byte)r, (byte)g, (byte)b);

        public static Color White => new Color(255, 255, 255);

        public static Color Black => new Color(0, 0, 0);

        public static Color Red => new Color(255, 0, 0);

        public bool Equals(Color obj) => R == obj.R && G == obj.G && B == obj.B;

        public bool Equals(Color obj, IEqualityComparer comp) => Equals(obj);

        public bool Equals(object obj, IEqualityComparer comp) => obj is Color c && Equals(c);

        public override bool Equals(object obj) => obj is Color c && Equals(c);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        /// <summary>
        /// Packs the channels into the low 24 bits, so distinct colours never share a hash: (1, 2,
        /// 3) gives 0x010203.
        /// </summary>
        public override int GetHashCode() => (R << 16) | (G << 8) | B;
    }
}
