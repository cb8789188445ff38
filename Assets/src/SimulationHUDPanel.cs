/*
 * Ties a time slider to playback: Update resets the slider range to the history's first and final
 * frames and sets its value to the current frame, and any value change writes the frame back to
 * playback.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimulationHUDPanel : MonoBehaviour
{
    [SerializeField]
    private PlaybackRendering playback;

    [SerializeField]
    private Simulation simulation;

    [SerializeField]
    private Slider timeSlider;

    private void Awake()
    {
        timeSlider.onValueChanged.AddListener(frame =>
        {
            playback.frame = frame;
        });
    }

    private void Update()
    {
        timeSlider.minValue = simulation.history.firstFrame;
        timeSlider.maxValue = simulation.history.finalFrame;
        timeSlider.value = playback.frame;
    }
}
