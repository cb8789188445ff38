/*
 * Draws each bond as a four-point coloured line and the selection as particles. Setup fixes
 * playback to 100000 items per batch and EndPoints bond mode, so the bond particles carry the
 * colours read here. Refresh rebuilds every line each frame from the positions in playback.bonds.
 * Teardown clears the selection and hides everything.
 */
using UnityEngine;

public class SkeletalRenderer : MonoBehaviour, IMoleculeRenderer
{
    [SerializeField]
    private Camera camera;

    [SerializeField]
    private PlaybackInterpolateParticles playback;
    [SerializeField]
    private LineRenderer bondTemplate;

    private IndexedPool<LineRenderer> bonds;
    
    [SerializeField]
    private ParticleSystem atomsSelectedSystem;

    void IMoleculeRenderer.Initialise ()
    {
        bonds = new IndexedPool<LineRenderer> (bondTemplate, transform);
    }
    void IMoleculeRenderer.Setup ()
    {
        gameObject.SetActive (true);
        camera.gameObject.SetActive(true);

        playback.SetAtomsPerBatch(100000);
        playback.SetBondsPerBatch(100000);
        playback.bondMode = PlaybackInterpolateParticles.BondMode.EndPoints;
    }
    void IMoleculeRenderer.Refresh (Rect viewport)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        camera.rect = viewport;

        bonds.SetActive (playback.bondCount);
        for (var i = 0; i < playback.bondCount; i++)
        {
            // With 100000 per batch from Setup, every bond index below 100000 falls in batch 0.
            var batch = i / playback.bondsPerBatch;
            var index = i % playback.bondsPerBatch;

            var line = bonds[i];
            var particle = playback.bondParticles[batch][index];
            var bond = playback.bonds[i];
            // The ends reach 2% of bond.vector beyond each atom, and the inner points sit at 33%
            // and 66% of the way from A to B, so the template line needs four positions.
            line.SetPosition(0, bond.atomAPosition - bond.vector*0.02f);
            line.SetPosition(1, Vector3.Lerp(bond.atomAPosition, bond.atomBPosition, 0.33f));
            line.SetPosition(2, Vector3.Lerp(bond.atomAPosition, bond.atomBPosition, 0.66f));
            line.SetPosition(3, bond.atomBPosition + bond.vector*0.02f);

            line.startWidth = 0.04f;
            line.endWidth = 0.04f;

            // The particle's velocity carries the end colour as RGB.
            var velocity = particle.velocity;
            Color end = new Color(velocity.x, velocity.y, velocity.z, 1);

            Color32 start = particle.startColor;
            start.a = 255;
            var gradient = new Gradient();
            var gck = new GradientColorKey[4];
            // The start colour holds until 0.33 and the end colour from 0.66, blending between
            // them to match the inner line points.
            gck[0].color = start;
            gck[0].time = 0.0F;
            gck[1].color = start;
            gck[1].time = 0.33f;
            gck[2].color = end;
            gck[2].time = 0.66f;
            gck[3].color = end;
            gck[3].time = 1.0F;
            var gak = new GradientAlphaKey[2];
            // Fully opaque along the whole line.
            gak[0].alpha = 1f;
            gak[0].time = 0.0F;
            gak[1].alpha = 1f;
            gak[1].time = 1.0F;

            gradient.SetKeys(gck, gak);
            
            line.colorGradient = gradient;
        }
        atomsSelectedSystem.SetParticles (playback.selectionParticles, playback.selectionParticlesCount);
    }
    void IMoleculeRenderer.Teardown ()
    {
        Debug.Log("Teardown molecule renderer "+name);
        atomsSelectedSystem.Clear();
        bonds.SetActive (0);
        gameObject.SetActive (false);
        camera.gameObject.SetActive(false);
    }
}
