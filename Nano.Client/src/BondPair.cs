using System.Runtime.InteropServices;

namespace Nano.Client
{
    /// <summary>
    /// The indices of the two atoms of a bond, as the bonds stream carries them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BondPair
    {
        public ushort A;
        public ushort B;

        public BondPair(ushort a, ushort b)
        {
            this.A = a;
            this.B = b;
        }
    }
}
