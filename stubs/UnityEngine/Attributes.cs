// Stand-in for UnityEngine's script attributes (Unity can't run here): only those the project
// uses. Only SerializeField has an effect: Instantiate copies such fields.
using System;

namespace UnityEngine;

/// <summary>Marks a non-public field as serialized, so Instantiate copies it.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class HeaderAttribute(string header) : Attribute
{
    public readonly string header = header;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute(float min, float max) : Attribute
{
    public readonly float min = min, max = max;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TextAreaAttribute(int minLines, int maxLines) : Attribute
{
    public readonly int minLines = minLines, maxLines = maxLines;
}

[AttributeUsage(AttributeTargets.Field)]
public class TooltipAttribute(string tooltip) : Attribute
{
    public readonly string tooltip = tooltip;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class CreateAssetMenuAttribute : Attribute
{
    public string fileName { get; set; }
    public string menuName { get; set; }
    public int order { get; set; }
}

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class ContextMenu(string itemName) : Attribute
{
    public readonly string menuItem = itemName;
}
