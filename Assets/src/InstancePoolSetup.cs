using System;
using UnityEngine;

/// <summary>
/// The scene's settings for a pool of views: the template object and the parent of its clones.
/// Finalise turns them into a pool.
/// </summary>
[Serializable]
public class InstancePoolSetup
{
    [SerializeField]
    private GameObject template;

    [SerializeField]
    private Transform parent;

    /// <summary>
    /// A pool of the template's IConfigView; with useTemplateAsInstance the template itself is the
    /// first instance, otherwise it is hidden and only clones are shown.
    /// </summary>
    public InstancePool<TConfig> Finalise<TConfig>(bool useTemplateAsInstance)
    {
        return new InstancePool<TConfig>(template, parent, useTemplateAsInstance);
    }

    /// <summary>
    /// A pool of the template's TInstance component, shown by calling configure on each.
    /// </summary>
    public AnonymousPool<TConfig, TInstance> Finalise<TConfig, TInstance>(Action<TConfig, TInstance> configure)
        where TInstance : Component
    {
        return new AnonymousPool<TConfig, TInstance>(template, parent, configure);
    }
}
