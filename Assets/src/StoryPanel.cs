/*
 * Shows one story: its sections through a pool of section views, its context text and an icon
 * picked by the story's context state. Awake finds the scene's M4LControl and forwards clicked
 * text links to it, so SetStory needs Awake to have run first. Setting a story also cancels any
 * selection, collapses the panel and scrolls back to the top.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoryPanel : MonoBehaviour
{
    [Range(0, 1)]
    public float HACKPanelOpenness;
    [SerializeField]
    private Animator panelAnimator;
    [SerializeField]
    private TMProLinkHandler linkHandler;
    [SerializeField]
    private Simulation simulation;
    [SerializeField]
    private PlaybackInterpolateParticles interpolate;
    [SerializeField]
    private List<Sprite> stateIcons;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private TextMeshProUGUI contextText;
    [SerializeField]
    private Image stateIconImage;

    [SerializeField]
    private InstancePoolSetup sectionsSetup;
    private InstancePool<StorySection> sections;

    private M4LControl m4lControl;

    public Scrollbar scrollbar;

    private void Awake()
    {
        m4lControl = FindObjectOfType<M4LControl>();

        sections = sectionsSetup.Finalise<StorySection>(true);

        linkHandler.OnLinkClicked+= (atom, text) =>
        {
            m4lControl.Select(atom, text);
        }; 
    }

    public void SetStory(Story story)
    {
        sections.SetActive(story.Sections);
        contextText.text = story.ContextText;
        // The context state's integer value indexes stateIcons, so the list needs an entry for
        // each state value.
        stateIconImage.sprite = stateIcons[(int)story.ContextState];
        m4lControl.CancelSelection();
        panelAnimator.SetBool("Expanded", false);
        // 1 is the top of a vertical ScrollRect.
        scrollRect.verticalNormalizedPosition = 1;
    }
}
