/*
 * Holds one topic's scene setup: its camera anchor transforms, the topic and chapters canvas
 * groups that TopicHighlightControl fades, and its TopicAsset. Highlighting moves the whole object
 * tree onto the "Topic Spotlight" or "Topic Selection" layer; an app-start location skips both
 * that and the Awake reset. TopicAsset is a ScriptableObject holding a topic's name, icon, three
 * colours and stories.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopicHighlightRoot : MonoBehaviour {

    public bool IsAppStartLocation = false;

    public Transform CameraAnchor;
    public Transform CameraAnchorExclusive;
    public Transform CameraAnchorSideline;

    public Transform CameraLinearCameraVector;

    public CanvasGroup TopicGroup;
    public CanvasGroup ChaptersGroup;

    public TopicAsset topic;

    public bool TopicClickable
    {
        set
        {
            // Only raycast blocking changes; the group's visibility is untouched.
            TopicGroup.blocksRaycasts = value;
        }
    }

    private void Awake()
    {
        if (IsAppStartLocation)
            return;

        // Starts unhighlighted: topic group shown, chapters group hidden at alpha 0.
        ChaptersGroup.alpha = 0;
        TopicGroup.gameObject.SetActive(true);
        ChaptersGroup.gameObject.SetActive(false);
    }

    [ContextMenu("Highlight")]
    public void Highlight()
    {
        SetHighlighted(true);
    }

    [ContextMenu("UnHighlight")]
    public void UnHighlight()
    {
        SetHighlighted(false);
    }

    public void SetHighlighted(bool highlighted)
    {
        if (IsAppStartLocation)
            return;
        string highlight = highlighted ? "Topic Spotlight" : "Topic Selection";
        gameObject.SetLayerRecursively(LayerMask.NameToLayer(highlight));
    }
}

[CreateAssetMenu(fileName = "NewTopicAsset", menuName = "DorviNia/Topic Asset", order = 1000)]
public class TopicAsset : ScriptableObject
{
    public string Name;
    public Sprite TopicIcon;
    public Color ColorA;
    public Color ColorB;
    public Color ColorC;
    public List<StoryAsset> Stories = new List<StoryAsset>();
}
