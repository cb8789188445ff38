using UnityEngine;

/// <summary>
/// Plays the simulation's history through one of two molecule renderers, ball and stick or
/// skeletal, within Viewport. While on, frame moves forward at 30 frames a second, following the
/// newest frame when networked and looping otherwise.
/// </summary>
public class PlaybackRendering : MonoBehaviour
{
    /// <summary>
    /// Screen area in fractions; a field, so callers can set its parts.
    /// </summary>
    public Rect Viewport = new Rect(0, 0, 1, 1);

    /// <summary>
    /// Position in the history; the fraction interpolates between two frames.
    /// </summary>
    public float frame;

    [SerializeField]
    private Simulation simulation;
    [SerializeField]
    private PlaybackInterpolateParticles interpolate;
    [SerializeField]
    private SimpleParticleRenderer ballAndStickRenderer;
    [SerializeField]
    private SkeletalRenderer skeletalRenderer;

    private IMoleculeRenderer activeRenderer;
    private bool on;

    private void Awake()
    {
        ((IMoleculeRenderer)ballAndStickRenderer).Initialise();
        ((IMoleculeRenderer)skeletalRenderer).Initialise();

        activeRenderer = ballAndStickRenderer;
    }

    public void TurnOn(Rect viewport)
    {
        Viewport = viewport;
        on = true;

        activeRenderer.Setup();
    }

    public void TurnOff()
    {
        on = false;

        activeRenderer.Teardown();
    }

    public void SetBallAndStick()
    {
        Switch(ballAndStickRenderer, "Ball and Stick");
    }

    public void SetSkeletal()
    {
        Switch(skeletalRenderer, "Skeletal");
    }

    /// <summary>
    /// For the molecule HUD's toggle: on is ball and stick, off is skeletal.
    /// </summary>
    public void SetBallAndStick(bool ballAndStick)
    {
        if (ballAndStick)
        {
            SetBallAndStick();
        }
        else
        {
            SetSkeletal();
        }
    }

    private void Switch(IMoleculeRenderer renderer, string rendererName)
    {
        M4LControl.AnalyticEvent("Set Renderer", "Renderer", rendererName);

        if (renderer == activeRenderer)
        {
            return;
        }

        if (on)
        {
            activeRenderer.Teardown();
        }

        activeRenderer = renderer;

        if (on)
        {
            activeRenderer.Setup();
        }
    }

    private void Update()
    {
        var history = simulation.history;
        if (!on || history.Count == 0)
        {
            return;
        }

        frame += 30 * Time.deltaTime;
        if (simulation.Networked)
        {
            frame = history.finalFrame;
        }
        else if (frame > history.finalFrame)
        {
            frame = history.firstFrame;
        }
        frame = Mathf.Clamp(frame, history.firstFrame, history.finalFrame);

        int index = (int)frame;
        int next = Mathf.Min(index + 1, history.finalFrame);
        interpolate.Build(history[index], history[next], frame - index);

        activeRenderer.Refresh(Viewport);
    }
}
