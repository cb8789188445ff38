/*
 * Fills one pooled section view from its StorySection config: a number sprite, a bold heading over
 * the description text, and an optional image.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StorySectionPanel : InstanceView<StorySection>
{
    [SerializeField]
    private List<Sprite> numberSprites;

    [SerializeField]
    private Image numberImage;

    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private Image image;

    protected override void Configure()
    {
        base.Configure();

        // Number indexes numberSprites directly, so 0 picks the first sprite and every number used
        // needs an entry.
        numberImage.sprite = numberSprites[config.Number];
        // Hidden when both Heading and Description are empty, so an empty section shows no text
        // block.
        descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(config.Heading + config.Description));
        descriptionText.text = string.Format("<b><size=60>{0}</size></b>\n{1}",config.Heading, config.Description);
        // The image is hidden when the section has none.
        image.gameObject.SetActive(config.Image!=null);
        image.sprite = config.Image;
    }
}
