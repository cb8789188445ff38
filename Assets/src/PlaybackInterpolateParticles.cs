using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns a point in the history (two frames and a fraction between them) into what the molecule
/// renderers draw: atom, bond and selection particles, in batches whose sizes the active renderer
/// sets. Also holds the atom selection.
/// </summary>
public class PlaybackInterpolateParticles : MonoBehaviour
{
    /// <summary>
    /// How bond particles are filled. EndPoints: position is end A, rotation3D end B, startSize3D.x
    /// and .y the widths at A and B, startColor the colour of A and velocity the colour of B.
    /// Default and MidPointOriented: position is the midpoint, rotation3D the Euler angles that
    /// turn up onto the bond, startSize3D (width, length, width).
    /// </summary>
    public enum BondMode
    {
        Default,
        EndPoints,
        MidPointOriented
    }

    /// <summary>
    /// Element: the selection is all atoms of one element, drawn in its colour. Group: a named
    /// group, drawn in silhouetteColour.
    /// </summary>
    public enum SelectionModeType
    {
        Element,
        Group
    }

    /// <summary>
    /// One bond of the last built frame.
    /// </summary>
    public struct Bond
    {
        public Vector3 atomAPosition;
        public Vector3 atomBPosition;
        /// <summary>
        /// From A to B.
        /// </summary>
        public Vector3 vector;
    }

    public BondMode bondMode;

    /// <summary>
    /// Colour of each element, indexed by element number.
    /// </summary>
    public Color[] elementColors = DefaultElementColors();

    public Color silhouetteColour = Color.white;

    [SerializeField]
    private float atomScale = 1f;
    [SerializeField]
    private float bondWidth = 0.02f;
    /// <summary>
    /// Selected atoms are drawn this much larger than the atoms, so they show around them.
    /// </summary>
    [SerializeField]
    private float selectionScale = 1.25f;

    public int atomsPerBatch { get; private set; } = 1000;
    public int bondsPerBatch { get; private set; } = 1000;

    public int atomCount { get; private set; }
    public int bondCount { get; private set; }

    /// <summary>
    /// atomCount / atomsPerBatch + 1 batches; all but the last hold atomsPerBatch particles, the
    /// last the remainder. bondParticles likewise.
    /// </summary>
    public ParticleSystem.Particle[][] atomParticles { get; private set; } = new ParticleSystem.Particle[1][] { new ParticleSystem.Particle[0] };
    public ParticleSystem.Particle[][] bondParticles { get; private set; } = new ParticleSystem.Particle[1][] { new ParticleSystem.Particle[0] };
    public Bond[] bonds { get; private set; } = new Bond[0];

    public ParticleSystem.Particle[] selectionParticles { get; private set; } = new ParticleSystem.Particle[0];
    public int selectionParticlesCount { get; private set; }

    /// <summary>
    /// Indices of the selected atoms; null when nothing is selected.
    /// </summary>
    public HashSet<int> Selection { get; set; }
    public SelectionModeType SelectionMode { get; set; }

    private Vector3[] positions = new Vector3[0];
    private int[] types = new int[0];

    public void SetAtomsPerBatch(int count)
    {
        atomsPerBatch = count;
    }

    public void SetBondsPerBatch(int count)
    {
        bondsPerBatch = count;
    }

    /// <summary>
    /// The mean position of the selected atoms, or of all atoms when nothing is selected, in the
    /// last built frame.
    /// </summary>
    public Vector3 SelectionCenter
    {
        get
        {
            var sum = Vector3.zero;
            int count = 0;
            for (int i = 0; i < atomCount; i++)
            {
                if (Selection == null || Selection.Contains(i))
                {
                    sum += positions[i];
                    count++;
                }
            }

            return count == 0 ? Vector3.zero : sum / count;
        }
    }

    /// <summary>
    /// Selects every atom of the element in the last built frame.
    /// </summary>
    public void SelectAtomsOfElement(int element)
    {
        var selection = new HashSet<int>();
        for (int i = 0; i < atomCount; i++)
        {
            if (types[i] == element)
            {
                selection.Add(i);
            }
        }

        Selection = selection;
        SelectionMode = SelectionModeType.Element;
    }

    /// <summary>
    /// Fills the particles for the point t (0 to 1) of the way from one frame to the next.
    /// </summary>
    public void Build(Simulation.Frame from, Simulation.Frame to, float t)
    {
        atomCount = Mathf.Min(from.positions.Length, to.positions.Length);
        bondCount = from.bonds.Length;

        if (positions.Length != atomCount)
        {
            positions = new Vector3[atomCount];
            types = new int[atomCount];
            selectionParticles = new ParticleSystem.Particle[atomCount];
        }

        atomParticles = Batches(atomParticles, atomCount, atomsPerBatch);
        bondParticles = Batches(bondParticles, bondCount, bondsPerBatch);
        if (bonds.Length != bondCount)
        {
            bonds = new Bond[bondCount];
        }

        selectionParticlesCount = 0;
        for (int i = 0; i < atomCount; i++)
        {
            positions[i] = Vector3.Lerp(from.positions[i], to.positions[i], t);
            types[i] = i < from.types.Length ? from.types[i] : 0;

            var atom = new ParticleSystem.Particle
            {
                position = positions[i],
                startSize = AtomSize(types[i]),
                startColor = elementColors[types[i]],
                startLifetime = float.MaxValue,
                remainingLifetime = float.MaxValue,
            };
            atomParticles[i / atomsPerBatch][i % atomsPerBatch] = atom;

            if (Selection != null && Selection.Contains(i))
            {
                atom.startSize *= selectionScale;
                atom.startColor = SelectionMode == SelectionModeType.Group ? silhouetteColour : elementColors[types[i]];
                selectionParticles[selectionParticlesCount++] = atom;
            }
        }

        for (int i = 0; i < bondCount; i++)
        {
            int a = from.bonds[i].A;
            int b = from.bonds[i].B;
            var bond = new Bond
            {
                atomAPosition = positions[a],
                atomBPosition = positions[b],
                vector = positions[b] - positions[a],
            };
            bonds[i] = bond;

            var particle = new ParticleSystem.Particle
            {
                startColor = elementColors[types[a]],
                startLifetime = float.MaxValue,
                remainingLifetime = float.MaxValue,
            };

            if (bondMode == BondMode.EndPoints)
            {
                Color colorB = elementColors[types[b]];
                particle.position = bond.atomAPosition;
                particle.rotation3D = bond.atomBPosition;
                particle.startSize3D = new Vector3(bondWidth, bondWidth, 0);
                particle.velocity = new Vector3(colorB.r, colorB.g, colorB.b);
            }
            else
            {
                particle.position = (bond.atomAPosition + bond.atomBPosition) * 0.5f;
                particle.rotation3D = Quaternion.FromToRotation(Vector3.up, bond.vector).eulerAngles;
                particle.startSize3D = new Vector3(bondWidth, bond.vector.magnitude, bondWidth);
            }

            bondParticles[i / bondsPerBatch][i % bondsPerBatch] = particle;
        }
    }

    /// <summary>
    /// Reuses batches when the count and batch size are unchanged, otherwise makes count / size + 1
    /// batches, the last holding the remainder.
    /// </summary>
    private static ParticleSystem.Particle[][] Batches(ParticleSystem.Particle[][] batches, int count, int size)
    {
        int batchCount = count / size + 1;
        int last = count % size;
        if (batches.Length == batchCount && batches[0].Length == (batchCount > 1 ? size : last) && batches[batchCount - 1].Length == last)
        {
            return batches;
        }

        batches = new ParticleSystem.Particle[batchCount][];
        for (int i = 0; i < batchCount; i++)
        {
            batches[i] = new ParticleSystem.Particle[i < batchCount - 1 ? size : last];
        }

        return batches;
    }

    /// <summary>
    /// Atom diameter in nanometres, about the element's covalent radius, scaled by atomScale.
    /// </summary>
    private float AtomSize(int element)
    {
        switch (element)
        {
            case 1: return 0.06f * atomScale;
            case 6: return 0.1f * atomScale;
            case 7: return 0.095f * atomScale;
            case 8: return 0.09f * atomScale;
            default: return 0.12f * atomScale;
        }
    }

    /// <summary>
    /// CPK-like colours for the common elements; the rest are pink.
    /// </summary>
    private static Color[] DefaultElementColors()
    {
        var colors = new Color[119];
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = new Color(1f, 0.08f, 0.58f);
        }

        colors[1] = Color.white;
        colors[2] = new Color(0.85f, 1f, 1f);
        colors[3] = new Color(0.8f, 0.5f, 1f);
        colors[5] = new Color(1f, 0.71f, 0.71f);
        colors[6] = new Color(0.56f, 0.56f, 0.56f);
        colors[7] = new Color(0.19f, 0.31f, 0.97f);
        colors[8] = new Color(1f, 0.05f, 0.05f);
        colors[9] = new Color(0.56f, 0.88f, 0.31f);
        colors[11] = new Color(0.67f, 0.36f, 0.95f);
        colors[12] = new Color(0.54f, 1f, 0f);
        colors[15] = new Color(1f, 0.5f, 0f);
        colors[16] = new Color(1f, 1f, 0.19f);
        colors[17] = new Color(0.12f, 0.94f, 0.12f);
        colors[19] = new Color(0.56f, 0.25f, 0.83f);
        colors[20] = new Color(0.24f, 1f, 0f);
        colors[26] = new Color(0.88f, 0.4f, 0.2f);
        colors[29] = new Color(0.78f, 0.5f, 0.2f);
        colors[30] = new Color(0.49f, 0.5f, 0.69f);
        colors[35] = new Color(0.65f, 0.16f, 0.16f);
        colors[53] = new Color(0.58f, 0f, 0.58f);

        return colors;
    }
}
