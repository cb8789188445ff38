// Stand-in for the simulation server that the client connects to (the real one can't be had here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Nano.Client;
using SlimMath;

namespace SimboxServer
{
    /// <summary>
    /// A molecule read from an XYZ file: element numbers, positions in nanometres and the bonds
    /// found by distance.
    /// </summary>
    public sealed class Molecule
    {
        /// <summary>
        /// Two atoms closer than this (1.6 Å, in nanometres) are bonded.
        /// </summary>
        private const float BondLength = 0.16f;

        private static readonly string[] Symbols = ("H He Li Be B C N O F Ne Na Mg Al Si P S Cl Ar "
            + "K Ca Sc Ti V Cr Mn Fe Co Ni Cu Zn Ga Ge As Se Br Kr").Split(' ');

        public readonly ushort[] Elements;
        public readonly Vector3[] Positions;
        public readonly BondPair[] Bonds;

        private Molecule(ushort[] elements, Vector3[] positions, BondPair[] bonds)
        {
            this.Elements = elements;
            this.Positions = positions;
            this.Bonds = bonds;
        }

        /// <summary>
        /// Reads an XYZ file: the atom count, a comment line, then "Symbol x y z" per atom in
        /// Ångström.
        /// </summary>
        public static Molecule Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            int count = int.Parse(lines[0].Trim(), CultureInfo.InvariantCulture);
            var elements = new ushort[count];
            var positions = new Vector3[count];

            for (int i = 0; i < count; i++)
            {
                string[] parts = lines[i + 2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                elements[i] = ElementNumber(parts[0]);
                positions[i] = new Vector3(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])) * 0.1f;
            }

            var bonds = new List<BondPair>();
            for (int a = 0; a < count; a++)
            {
                for (int b = a + 1; b < count; b++)
                {
                    Vector3 d = positions[a] - positions[b];
                    if (d.X * d.X + d.Y * d.Y + d.Z * d.Z < BondLength * BondLength)
                    {
                        bonds.Add(new BondPair((ushort)a, (ushort)b));
                    }
                }
            }

            return new Molecule(elements, positions, bonds.ToArray());
        }

        private static ushort ElementNumber(string symbol)
        {
            int index = Array.FindIndex(Symbols, s => string.Equals(s, symbol, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new FormatException("Unknown element symbol \"" + symbol + "\".");
            }

            return (ushort)(index + 1);
        }

        private static float Parse(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
