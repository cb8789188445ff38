/*
 * Topic highlight transitions, numbered Pan 0 through ExitNano 3.
 */
using UnityEngine;

public enum TopicHighlightTransitionType
{
    Pan,
    Select,
    Unselect,
    ExitNano,
}
