/*
 * Shows one story highlight group as a toggle. Configure labels it with the group's name and
 * starts it off. Activate asks the shared control to select the group's ID, with the name as the
 * description. A single click while the toggle is off cancels the control's whole selection
 * instead.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HighlightGroupToggle : InstanceView<Story.HighlightGroup>
{
    [SerializeField]
    private M4LControl control;

    [SerializeField]
    private Toggle toggle;

    [SerializeField]
    private TextMeshProUGUI groupText;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private UIClicks clicks;

    void Awake()
    {
        clicks.onSingleClick.AddListener(() =>
        {
            // The state is read when the click listener runs, so only a click that finds the
            // toggle off cancels the selection.
            if (isOn == false)
            {
                control.CancelSelection();
            }
        });
    }

    protected override void Configure()
    {
        base.Configure();

        groupText.text = config.Name;

        toggle.isOn = false;
    }

    public bool isOn
    {
        get { return toggle.isOn; }
        set
        {
            if (isOn == value)
            {
                return;
            }

            toggle.isOn = value;
        }
    }

    public void Activate()
    {
        control.Select(config.ID, config.Name);
    }

    public Color backgroundColor
    {
        set
        {
            backgroundImage.color = value;
        }
    }
}
