/*
 * Drives the app's screens and the molecule viewer. ShowOnly hides the landing page, the
 * topic-selection scene, the story panel and the HUDs, then shows only the objects it is given.
 * The Enter methods use it to move between the landing page, topic selection, a story preview that
 * loads the story's trajectory, and the full story view. Select and SelectAtomsOfElement set the
 * interpolator's selection, the selection label and a sound, and CancelSelection clears them.
 * currentlySelected is shared with UntoggleStorySelection to decide which highlight toggles stay
 * on. EnterStoryPreview sets currentStory, which EnterCurrentStory, CancelSelection and
 * CloseStoryAnalytic read, so it has to run before any of them.
 */
using System;
using System.Collections.Generic;
using Nano.Science;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class M4LControl : MonoBehaviour
{
    [SerializeField]
    private TopicHighlightControl highlightControl;
    [Header("Highlight Groups")]
    [SerializeField]
    private InstancePoolSetup highlightSetup;
    /// <summary>
    /// One pooled toggle per highlight group of the current story; built in Start and filled in
    /// EnterCurrentStory.
    /// </summary>
    private AnonymousPool<Story.HighlightGroup, HighlightGroupToggle> highlights;

    [Serializable]
    public class Action : UnityEvent { }

    public Action OnEnterStory;

    /// <summary>
    /// Raised at the start of EnterTopicSelectionScene, before any object is hidden or shown.
    /// </summary>
    public event EventHandler TopicSelectionSceneEntered;

    /// <summary>
    /// Separate from the flag in M4LAnalytics; this one only silences events routed through
    /// AnalyticEvent.
    /// </summary>
    private static bool SuppressAnalytics = false;

    /// <summary>
    /// Runs action with AnalyticEvent silenced.
    /// </summary>
    public static void WithoutAnalytics(System.Action action)
    {
        SuppressAnalytics = true;
        action();
        SuppressAnalytics = false;
    }

    public static void AnalyticEvent(string name, params object[] data)
    {
        if (SuppressAnalytics)
        {
            return;
        }

        M4LAnalytics.Event(name, data);
    }

    [SerializeField]
    private Simulation simulation;
    [SerializeField]
    private PlaybackRendering rendering;
    [SerializeField]
    private PlaybackInterpolateParticles interp;

    [SerializeField]
    private GameObject landingPage;
    [SerializeField]
    private GameObject topicSelectionCameraRoot;

    [SerializeField]
    private StoryPanel storyPanel;

    [SerializeField]
    private PlaybackInteractionTablet interaction;

    [SerializeField]
    private GameObject topicHUD;
    [SerializeField]
    private GameObject moleculeHUD;
    [SerializeField]
    private GameObject skeletalToggleObject;

    [SerializeField]
    private Image topicTitleBackgroundImage;
    [SerializeField]
    private Image moleculeTitleImage;
    [SerializeField]
    private Image selectionBackgroundImage;
    [SerializeField]
    private MeshRenderer backgroundRenderer;
    [SerializeField]
    private Image formulaBackgroundImage;
    [SerializeField]
    private GameObject topicSelectHUD;
    [SerializeField]
    private GameObject formulaToggleObject;

    [SerializeField]
    private M4LAnalytics analytics;

    [Header("Molecule Title / Selection")]

    [SerializeField]
    private TextMeshProUGUI moleculeTitleText;

    [SerializeField]
    private TextMeshProUGUI moleculeSelectionText;

    [SerializeField]
    private TextMeshProUGUI moleculeFormulaText;

    [SerializeField]
    private GameObject moleculeSelectionObject;

    [SerializeField]
    private Image moleculeIconImage;

    private string currentlySelected;

    /// <summary>
    /// Indexed by the integer value of UISoundType, so every sound type value must stay below Max;
    /// a later sound of the same type replaces an earlier one.
    /// </summary>
    UISound[] uiSounds = new UISound[(int)UISoundType.Max];

    void Start()
    {
        foreach (var sound in FindObjectsOfType<UISound>())
        {
            uiSounds[(int)sound.UISoundType] = sound;
        }

        // This runs before the click handler is attached and before the highlight pool exists, so
        // no path from it may use highlights.
        EnterLandingPage();

        interaction.OnClickedAtom += (int id) =>
        {
            // An atom id is mapped to its element through the types stored in frame 0 of the
            // simulation history.
            var element = simulation.history[0].types[id];
            SelectAtomsOfElement(element);
        };

        // Each pooled toggle receives its highlight group as config when the pool hands it out.
        highlights = highlightSetup.Finalise<Story.HighlightGroup, HighlightGroupToggle>((config, instance) =>
        {
            instance.SetConfig(config);
        });
    }

    float storyOpenDuration = 0.0f;

    float storyScrollPercent = 0.0f;

    public void StoryScrolled(float percent)
    {
        // percent is added as given with no clamp, so several scrolls can push the total above 1.
        storyScrollPercent += percent;
    }

    public void CloseStoryAnalytic()
    {
        // currentStory.Title is read here, so a story must already have been set by
        // EnterStoryPreview.
        AnalyticEvent("Story Session", new object[] {
            "Molecule", currentStory.Title,
            "Duration", storyOpenDuration,
            "Scroll Percent", storyScrollPercent
        });

        storyOpenDuration = 0.0f;

        storyScrollPercent = 0.0f;
    }

    void Update()
    {
        // The viewport's left edge follows the story panel. A half-open panel (0.5) starts the
        // view at 0.25 of the width, and a closed panel (0) gives the full width.
        rendering.Viewport.xMin = storyPanel.HACKPanelOpenness * 0.5f;

        if (storyPanel.gameObject.activeInHierarchy)
        {
            storyOpenDuration += Time.deltaTime;
        }

        interaction.targetCenter = interp.SelectionCenter;

        // GetKey is true on every frame the key is held. Escape quits from the landing page, or
        // when the molecule HUD is hidden and no topic is open. In any other state it does nothing
        // here.
        if (Input.GetKey(KeyCode.Escape))
        {
            if (landingPage.gameObject.activeInHierarchy == true)
            {
                Application.Quit();
            }
            else
            {
                if (moleculeHUD.gameObject.activeInHierarchy == false &&
                    highlightControl.AmIInsideATopic == false)
                {
                    Application.Quit();
                }
            }
        }
    }

    public bool insideMolecule => moleculeHUD.activeSelf;

    public void PlaySound(UISoundType soundType)
    {
        // A sound type with no UISound in the scene leaves a null slot, and the call is then
        // skipped.
        var sound = uiSounds[(int)soundType];
        if (sound == null)
        {
            return;
        }

        sound.Play();
    }

    void ShowOnly(params GameObject[] objects)
    {
        // Everything is hidden first and the given objects are activated last. So
        // ShowOnly(landingPage) calls FadeOut on the landing page and then sets it active.
        var landingTransition = landingPage.GetComponent<LandingPageTransition>();
        if (landingTransition != null)
        {
            landingTransition.FadeOut();
        }
        else
        {
            landingPage.SetActive(false);
        }

        topicSelectionCameraRoot.SetActive(false);

        storyPanel.gameObject.SetActive(false);
        topicHUD.SetActive(false);
        moleculeHUD.SetActive(false);
        topicSelectHUD.SetActive(false);

        // With the panel closed and the selection cleared, every screen change starts with a
        // full-width viewport and no atoms highlighted.
        storyPanel.HACKPanelOpenness = 0.0f;

        interp.Selection = null;

        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(true);
        }
    }

    public void Select(string name, string description = "")
    {
        // Picking the current name again plays NoMinus. A new name plays PopPlus and switches off
        // the other story toggles.
        bool sameAsAlready = currentlySelected == name;
        PlaySound(sameAsAlready ? UISoundType.NoMinus : UISoundType.PopPlus);

        currentlySelected = name;
        if (!sameAsAlready)
        {
            UntoggleStorySelection();
        }

        try
        {
            // Element names are matched ignoring case. As with any Enum.Parse, a numeric string
            // such as "6" also parses to the Element with that value. Any other name throws
            // ArgumentException and is then looked up among the simulation's named groups.
            var element = (Element)Enum.Parse(typeof(Element), name, ignoreCase: true);
            // SelectAtomsOfElement replaces currentlySelected with the element's periodic-table
            // name and plays a further PopPlus.
            SelectAtomsOfElement((int)element);
        }
        catch (ArgumentException)
        {
            HashSet<int> group;
            if (simulation.Groups.TryGetValue(name, out group))
            {
                AnalyticEvent("Select Named Group", new object[] { "Name", name });

                interp.Selection = group;
                interp.SelectionMode = PlaybackInterpolateParticles.SelectionModeType.Group;
                moleculeSelectionObject.SetActive(true);
                moleculeSelectionText.text = description;
            }
            else
            {
                // A name that is neither an element nor a group clears the whole selection.
                CancelSelection();
            }
        }
    }

    public void SelectAtomsOfElement(int element)
    {
        // Clearing currentlySelected first makes the following same-as-already check always false
        // here. The highlight toggles are left as they are, so a toggle that selects an element
        // stays on.
        currentlySelected = null;

        var name = PeriodicTable.GetElementProperties((Element)element).Name;

        bool sameAsAlready = currentlySelected == name;
        PlaySound(sameAsAlready ? UISoundType.NoMinus : UISoundType.PopPlus);

        currentlySelected = name;
        if (!sameAsAlready)
        {
            UntoggleStorySelection();
        }

        // The interpolator chooses the atoms itself; this method only updates the label, the sound
        // and the color.
        interp.SelectAtomsOfElement(element);

        AnalyticEvent("Select Element", new object[] { "Element", ((Element)element).ToString() });

        moleculeSelectionObject.SetActive(true);
        moleculeSelectionText.text = PeriodicTable.GetElementProperties((Element)element).Name;

        // elementColors is indexed by element number, so it needs an entry for every element that
        // can be clicked or named.
        selectionBackgroundImage.color = interp.elementColors[element];
    }

    public void CancelSelection()
    {
        // Plays an extra PopPlus only when something was selected; the call after
        // UntoggleStorySelection plays one in every case.
        if (currentlySelected != null)
        {
            PlaySound(UISoundType.PopPlus);
        }

        // This runs while currentlySelected still holds the old name, so that group's toggle
        // survives it. The MapActive at the end then switches every toggle off anyway.
        UntoggleStorySelection();
        PlaySound(UISoundType.PopPlus);

        currentlySelected = null;
        moleculeSelectionObject.SetActive(false);
        moleculeSelectionText.text = "Select an atom";
        interp.Selection = null;

        // currentStory is null until EnterStoryPreview has run, so this needs a story to have been
        // previewed.
        selectionBackgroundImage.color = currentStory.topic.ColorC;

        highlights.MapActive((highlight) =>
        {
            highlight.instance.isOn = false;
        });
    }

    /// <summary>
    /// Switches off the story's highlight toggles of every group other than the current selection.
    /// </summary>
    void UntoggleStorySelection()
    {
        highlights.MapActive((highlight) =>
        {
            // The group's ID is compared because a toggle's Activate passes config.ID to Select.
            if (highlight.config.ID != currentlySelected)
            {
                highlight.instance.isOn = false;
            }
        });
    }

    public void EnterLandingPage()
    {
        ShowOnly(landingPage);

        AnalyticEvent("Enter Landing Page");
    }

    public void LeaveSimulation()
    {
        if (currentStory != null)
        {
            // The session is reported before any screen change, while the analytics totals still
            // hold this story's figures.
            analytics.ExitMolecule(currentStory);
        }

        highlightControl.StopAllCoroutines();

        // EnterTopicSelectionScene shows the topic-select HUD and turns rendering off. The
        // ShowOnly that follows then replaces that HUD with topicHUD.
        EnterTopicSelectionScene();
        ShowOnly(topicSelectionCameraRoot, topicHUD);
    }

    public void EnterTopicSelectionScene()
    {
        if (TopicSelectionSceneEntered != null)
        {
            TopicSelectionSceneEntered(this, EventArgs.Empty);
        }

        ShowOnly(topicSelectionCameraRoot, topicSelectHUD);
        rendering.TurnOff();
    }

    public Story currentStory { get; private set; }

    public void EnterStoryPreview(Story story)
    {
        ShowOnly(topicSelectionCameraRoot, moleculeHUD);

        // Switching to ball-and-stick for a preview sends nothing through AnalyticEvent.
        WithoutAnalytics(() => rendering.SetBallAndStick());
        rendering.TurnOn(new Rect(0, 0, 1, 1));
        // Setting x moves the whole rect. From the next frame, Update sets xMin to half the
        // openness instead, which keeps the right edge in place.
        rendering.Viewport.x = storyPanel.HACKPanelOpenness;

        // Loads the downloader's entry named TrajectoryID plus ".traj"; without a DLCDownloader in
        // the scene nothing is played.
        PlaybackMolecule(story.TrajectoryID);

        interaction.targetDepth = story.TrajectoryInitialZoom;

        // currentStory is set only after the trajectory has started; EnterCurrentStory and
        // CancelSelection read it.
        currentStory = story;
    }

    public void HideScene()
    {
        topicSelectionCameraRoot.SetActive(false);
    }

    public void EnterCurrentStory()
    {
        // This runs before the pool is refilled, so it clears the toggles of whatever groups were
        // active before.
        CancelSelection();
        PlaySound(UISoundType.Yes);

        ShowOnly(storyPanel.gameObject, moleculeHUD);

        {
            // Only the first Toggle found under the molecule HUD is switched on, and which one
            // that is depends on hierarchy order.
            var skelToggle = moleculeHUD.GetComponentInChildren<Toggle>();
            if (skelToggle != null)
            {
                skelToggle.isOn = true;
            }
        }

        storyPanel.SetStory(currentStory);

        skeletalToggleObject.SetActive(!currentStory.DisableSkeletal);

        moleculeTitleText.text = currentStory.Title;
        moleculeIconImage.sprite = currentStory.Icon;
        backgroundRenderer.sharedMaterial.mainTexture = currentStory.Background;
        moleculeFormulaText.text = currentStory.Formula;

        moleculeTitleImage.color = currentStory.topic.ColorB;
        selectionBackgroundImage.color = currentStory.topic.ColorC;
        formulaBackgroundImage.color = currentStory.topic.ColorC;

        interp.silhouetteColour = currentStory.topic.ColorB;

        // Activates one pooled toggle per highlight group of this story. The colors below apply
        // only to those active toggles.
        highlights.SetActive(currentStory.HighlightGroups);
        highlights.MapActive(toggle =>
        {
            toggle.instance.backgroundColor = currentStory.topic.ColorC;
        });
        formulaToggleObject.SetActive(!string.IsNullOrEmpty(currentStory.Formula));

        // The analytics session starts after SetStory, so the scrollbar position it records as its
        // start is the one after the panel was filled.
        analytics.EnterMolecule(currentStory);

        OnEnterStory.Invoke();
    }

    void PlaybackMolecule(string name)
    {
        // The scene is searched on each call; if no downloader is found the method returns without
        // playing anything.
        var downloader = FindObjectOfType<DLCDownloader>();
        if (downloader == null)
        {
            return;
        }

        simulation.PlayFromTextAsset(downloader.Trajectories[name + ".traj"]);
    }

    void CloseSimulation()
    {
    }
}
