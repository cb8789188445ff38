// Stand-in for the SlimMath library (not served by NuGet): half-precision floats, only the members
// the project calls. The bit conversions are the framework's System.Half.
using System;
using System.Runtime.InteropServices;

namespace SlimMath
{
    /// <summary>
    /// A 16-bit IEEE 754 float, blittable so that streams can marshal it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Half
    {
        /// <summary>
        /// The raw 16-bit pattern.
        /// </summary>
        public ushort RawValue;

        public Half(float value)
        {
            RawValue = BitConverter.HalfToUInt16Bits((System.Half)value);
        }

        public static explicit operator Half(float value)
        {
            return new Half(value);
        }

        public static implicit operator float(Half value)
        {
            return (float)BitConverter.UInt16BitsToHalf(value.RawValue);
        }
    }

    /// <summary>
    /// Three halves; converts to a Vector3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Half3
    {
        public Half X;
        public Half Y;
        public Half Z;

        public Half3(Half x, Half y, Half z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static explicit operator Vector3(Half3 value)
        {
            return new Vector3(value.X, value.Y, value.Z);
        }
    }

    /// <summary>
    /// Four halves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Half4
    {
        public Half X;
        public Half Y;
        public Half Z;
        public Half W;
    }
}
