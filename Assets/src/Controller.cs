using System.Collections.Generic;
using Nano.Client;
using TMPro;
using UnityEngine;

/// <summary>
/// Runs the server view: entering a server picked in the server selection, and adjusting the
/// simulation's variables through the scene's VariableVisualiserBases, whose values it shows.
/// </summary>
public class Controller : MonoBehaviour
{
    [SerializeField]
    private GameObject serverSelection;
    [SerializeField]
    private GameObject hud;
    [SerializeField]
    private Simulation simulation;
    [SerializeField]
    private PlaybackRendering rendering;
    [SerializeField]
    private TextMeshProUGUI variablesText;

    /// <summary>
    /// Where the session is recorded as a trajectory file; empty for no recording.
    /// </summary>
    [SerializeField]
    private string recordingPath;

    public void EnterServer(SimboxConnectionInfo info)
    {
        serverSelection.SetActive(false);
        hud.SetActive(true);

        simulation.Connect(info, string.IsNullOrEmpty(recordingPath) ? null : recordingPath);
        rendering.TurnOn(new Rect(0, 0, 1, 1));
    }

    /// <summary>
    /// Changes every variable's control by delta, scaled by its visualiser's DeltaScale.
    /// </summary>
    public void AdjustVariables(float delta)
    {
        foreach (var visualiser in FindObjectsOfType<VariableVisualiserBase>())
        {
            float desiredValue, currentValue;
            visualiser.AdjustControl(delta * visualiser.DeltaScale, out desiredValue, out currentValue);
        }
    }

    private void Update()
    {
        var lines = new List<string>();
        foreach (var visualiser in FindObjectsOfType<VariableVisualiserBase>())
        {
            string name, desiredValue, currentValue;
            visualiser.GetControlValueStrings(out name, out desiredValue, out currentValue);
            lines.Add(name + ": " + currentValue + " (desired " + desiredValue + ")");
        }

        variablesText.text = string.Join("\n", lines);
    }
}
