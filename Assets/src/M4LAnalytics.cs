/*
 * Measures one molecule session at a time and reports it as a single analytics event.
 * EnterMolecule starts a session for a story. Each frame, Update then adds time to the session
 * total and to the story-panel total while the panel is more than half open. It also adds time to
 * either the ball-and-stick or the skeletal total, and sums how far the story scrollbar has moved.
 * ExitMolecule sends these figures and clears them through Reset. The static Event turns
 * alternating name/value arguments into a dictionary, and Ignore can silence it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class M4LAnalytics : MonoBehaviour
{
    [SerializeField]
    M4LControl control;

    private static bool SuppressAnalytics = false;

    [SerializeField]
    StoryPanel storyPanel;

    [SerializeField]
    GameObject ballAndStickRenderer;

    float timeInsideMolecule;
    float timeInsideStoryPanel;
    float timeBallAndStick;
    float timeSkeletal;
    float percentStoryPanelScrolled;

    void Start()
    {
        Reset();
    }

    private Story currentStory = null;
    private bool insideStoryPanel = false;

    private bool ballAndStick = false;

    void Update()
    {
        {
            ballAndStick = ballAndStickRenderer.activeSelf;
            // Openness above 0.5 counts as inside the panel, but scroll distance below is summed
            // whenever a story is set, whatever the openness.
            insideStoryPanel = storyPanel.HACKPanelOpenness > 0.5f;

            if (currentStory != null)
            {
                timeInsideMolecule += Time.deltaTime;

                if (insideStoryPanel)
                {
                    timeInsideStoryPanel += Time.deltaTime;
                }

                if (ballAndStick)
                {
                    timeBallAndStick += Time.deltaTime;
                }
                else
                {
                    timeSkeletal += Time.deltaTime;
                }

                // Movement in both directions adds to the total through the absolute value:
                // scrolling down 0.25 and back up 0.25 adds 0.5.
                float scrolled = lastScrollbarPosition - storyPanel.scrollbar.value;
                lastScrollbarPosition = storyPanel.scrollbar.value;

                percentStoryPanelScrolled += Mathf.Abs(scrolled);
            }
        }
    }

    /// <summary>
    /// Taken again by EnterMolecule, so a new session counts no jump from the previous session's
    /// last position.
    /// </summary>
    private float lastScrollbarPosition = 0.0f;

    private void Reset()
    {
        currentStory = null;
        insideStoryPanel = false;
        timeInsideMolecule = 0.0f;
        timeInsideStoryPanel = 0.0f;
        percentStoryPanelScrolled = 0.0f;
        // Update overwrites this from the renderer's active state on every frame, so the value set
        // here only matters until then.
        ballAndStick = true;
        timeBallAndStick = 0.0f;
        timeSkeletal = 0.0f;
    }

    public void EnterMolecule(Story story)
    {
        currentStory = story;
        lastScrollbarPosition = storyPanel.scrollbar.value;
    }

    public void ExitMolecule(Story story)
    {
        Event("Molecule Session Ended", new object[] {
            "Molecule", story.Title,
            "Full Duration", timeInsideMolecule,
            "Story Duration", timeInsideStoryPanel,
            "Story Scrolling", percentStoryPanelScrolled,
            "Ball and Stick Duration", timeBallAndStick,
            "Skeletal Duration", timeSkeletal
        });

        Reset();
    }

    public static void Ignore(System.Action action)
    {
        // The flag is static, so while action runs it silences Event for every caller, not just
        // this one.
        SuppressAnalytics = true;

        action();

        SuppressAnalytics = false;
    }

    public static void Event(string name, params object[] data)
    {
        if (SuppressAnalytics == true)
        {
            return;
        }

        if (data.Length == 0)
        {
            UnityEngine.Analytics.Analytics.CustomEvent(name);
        }
        else
        {
            var analyticValues = new Dictionary<string, object>();

            // data must alternate string keys and values with an even length. For example, {
            // "Name", "x", "Count", 3 } gives two entries. A repeated key keeps its last value.
            for (var i = 0; i < data.Length; i += 2)
            {
                analyticValues[(string)data[i]] = data[i + 1];
            }

            UnityEngine.Analytics.Analytics.CustomEvent(name, analyticValues);
        }
    }
}
