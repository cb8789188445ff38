/*
 * Holds the editor-authored data of one molecule story: its topic, title, formula, images,
 * trajectory and starting zoom, context text, numbered sections and highlight groups. StoryAsset
 * wraps one Story so it can be created from the editor's asset menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Story
{
    public string ID;

    public TopicAsset topic;

    public string Title;

    public string Formula;
    public Sprite Icon;
    public Texture Background;

    public string TrajectoryID;
    public ContextStateType ContextState;

    [TextArea(3, 7)]
    public string ContextText;

    public bool DisableSkeletal = false;

    public List<StorySection> Sections = new List<StorySection>();

    [Serializable]
    public class HighlightGroup
    {
        public string Name;
        /// <summary>
        /// ID is what Select receives and tries as an element or group name; Name becomes the
        /// toggle label and selection description.
        /// </summary>
        public string ID;
    }

    public List<HighlightGroup> HighlightGroups = new List<HighlightGroup>();

    public float TrajectoryInitialZoom = 0.5f;

    public enum ContextStateType
    {
        None,
        Solid,
        Liquid,
        Gas,
        Aqueous
    }
}

[Serializable]
public class StorySection
{
    public int Number;
    public string Heading;

    [TextArea(3, 7)]
    public string Description;
    public Sprite Image;
}

[CreateAssetMenu(fileName = "NewStoryAsset", menuName = "DorviNia/Story Asset", order = 1000)]
public class StoryAsset : ScriptableObject
{
    public Story Story;
}
