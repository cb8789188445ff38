/*
 * Draws playback particle data with pooled Unity objects. Setup activates the renderer and its
 * camera and pushes the serialized batch sizes and bond mode into playback. Refresh then copies
 * atoms and the selection into particle systems and draws bonds through exactly one of three
 * pools, chosen by playback.bondMode, emptying the other two. Teardown empties every pool and
 * deactivates both objects.
 */
using UnityEngine;

public class SimpleParticleRenderer : MonoBehaviour, IMoleculeRenderer
{
    [SerializeField] private ParticleSystem atomsSelectedSystem;

    [SerializeField] private PlaybackInterpolateParticles playback;
    [SerializeField] private Camera camera;

    [SerializeField] private ParticleSystem atomsSystemTemplate;
    [SerializeField] private ParticleSystem bondsSystemTemplate;
    [SerializeField] private Transform bondTemplate;
    [SerializeField] private LineRenderer lineBondTemplate;

    [SerializeField] private int atomsPerBatch;
    [SerializeField] private int bondsPerBatch;
    [SerializeField] private PlaybackInterpolateParticles.BondMode bondMode;

    IndexedPool<ParticleSystem> atoms;
    IndexedPool<ParticleSystem> bonds;
    IndexedPool<Transform> bondsBackup;
    IndexedPool<LineRenderer> lineBonds;

    /// <summary>
    /// Pools are built from the serialized templates under this transform; Refresh and Teardown
    /// dereference them, so Initialise must come first.
    /// </summary>
    void IMoleculeRenderer.Initialise ()
    {
        atoms = new IndexedPool<ParticleSystem> (atomsSystemTemplate, transform);
        bonds = new IndexedPool<ParticleSystem> (bondsSystemTemplate, transform);
        bondsBackup = new IndexedPool<Transform> (bondTemplate, transform);
        lineBonds = new IndexedPool<LineRenderer> (lineBondTemplate, transform);
    }

    void IMoleculeRenderer.Setup ()
    {
        gameObject.SetActive (true);
        camera.gameObject.SetActive (true);

        // Makes the camera render a depth texture alongside its image.
        camera.depthTextureMode = DepthTextureMode.Depth;

        playback.SetAtomsPerBatch(atomsPerBatch);
        playback.SetBondsPerBatch(bondsPerBatch);
        playback.bondMode = bondMode;
    }
    void IMoleculeRenderer.Refresh (Rect viewport)
    {
        // Teardown deactivates the object, so Refresh does nothing until the next Setup.
        if (!gameObject.activeSelf)
        {
            return;
        }
        camera.rect = viewport;

        var atomBatchSize = playback.atomsPerBatch;
        // One more batch than whole batches: 250 atoms at 100 per batch gives 3 batches with 50 in
        // the last, and 200 atoms gives 3 batches with 0 in the last.
        var numAtomBatches = playback.atomCount / atomBatchSize + 1;
        var numAtomsInLastBatch = playback.atomCount % atomBatchSize;

        atoms.SetActive (numAtomBatches);
        for (var i = 0; i < numAtomBatches; i++)
        {
            var numAtomsInBatch = i < numAtomBatches - 1 ? atomBatchSize : numAtomsInLastBatch;
            atoms[i].SetParticles (playback.atomParticles[i], numAtomsInBatch);
        }
        atomsSelectedSystem.SetParticles (playback.selectionParticles, playback.selectionParticlesCount);

        // In EndPoints mode each bond is one particle: position is the start point, rotation3D the
        // end point, startSize3D.x and .y the two widths, and startColor and velocity the start
        // and end colours.
        if (playback.bondMode == PlaybackInterpolateParticles.BondMode.EndPoints)
        {
            lineBonds.SetActive (playback.bondCount);
            for (var i = 0; i < playback.bondCount; i++)
            {
                // Bonds are stored in batches, so bond 250 at 100 per batch is batch 2, slot 50.
                var batch = i / playback.bondsPerBatch;
                var index = i % playback.bondsPerBatch;

                var line = lineBonds[i];
                var particle = playback.bondParticles[batch][index];
                line.SetPosition(0, particle.position);
                // Three points at start, midpoint and end, so the template line needs at least
                // three positions.
                line.SetPosition(1, (particle.position + particle.rotation3D) * 0.5f);
                line.SetPosition(2, particle.rotation3D);
                line.startWidth = particle.startSize3D.x;
                line.endWidth = particle.startSize3D.y;

                var velocity = particle.velocity;
                Color end = new Color(velocity.x, velocity.y, velocity.z, 1);

                Color32 start = particle.startColor;
                // The start alpha is forced opaque, and the end colour is built with alpha 1 too.
                start.a = 255;
                line.startColor = start;
                line.endColor = end;
            }
        }
        else
            lineBonds.SetActive (0);

        if (playback.bondMode == PlaybackInterpolateParticles.BondMode.Default)
        {
            var bondBatchSize = playback.bondsPerBatch;
            // Same batch-count rule as atoms, so an exact multiple leaves an empty final batch.
            var numBondBatches = playback.bondCount / bondBatchSize + 1;
            var numBondsInLastBatch = playback.bondCount % bondBatchSize;

            bonds.SetActive (numBondBatches);
            for (var i = 0; i < numBondBatches; i++)
            {
                var numBondsInBatch = i < numBondBatches - 1 ? bondBatchSize : numBondsInLastBatch;
                bonds[i].SetParticles (playback.bondParticles[i], numBondsInBatch);
            }
        }
        else
            bonds.SetActive (0);

        if (playback.bondMode == PlaybackInterpolateParticles.BondMode.MidPointOriented)
        {
            bondsBackup.SetActive (playback.bondCount);
            for (var i = 0; i < playback.bondCount; i++)
            {
                var batch = i / playback.bondsPerBatch;
                var index = i % playback.bondsPerBatch;

                // MidPointOriented mode drives one transform per bond, taking position, euler
                // rotation and scale straight from the particle.
                bondsBackup[i].position = playback.bondParticles[batch][index].position;
                bondsBackup[i].eulerAngles = playback.bondParticles[batch][index].rotation3D;
                bondsBackup[i].localScale = playback.bondParticles[batch][index].startSize3D;
            }
        }
        else
            bondsBackup.SetActive (0);
    }

    void IMoleculeRenderer.Teardown ()
    {
        Debug.Log("Teardown molecule renderer "+name);
        // Every pool is emptied whatever the bond mode, so nothing stays drawn after teardown.
        atoms.SetActive (0);
        lineBonds.SetActive (0);
        bonds.SetActive (0);
        bondsBackup.SetActive (0);
        gameObject.SetActive (false);
        camera.gameObject.SetActive(false);
    }
}
