/*
 * Makes a button click ask the assigned TopicHighlightControl to select the Story held by its
 * StoryAsset.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryButton : MonoBehaviour
{

    [SerializeField]
    private TopicHighlightControl highlight;
    [SerializeField]
    private Button button;
    [SerializeField]
    private StoryAsset story;

    
	
    // Use this for initialization
	void Awake ()
	{
	    button.onClick.AddListener(() =>
	    {
	        highlight.SelectStory(story.Story);
	    });
	}
	
}
