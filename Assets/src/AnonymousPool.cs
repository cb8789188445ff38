using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Components cloned from a template, one shown per config and set up by a configure callback.
/// Clones are named after the template with their index, so each can be told apart.
/// </summary>
public class AnonymousPool<TConfig, TInstance> where TInstance : Component
{
    /// <summary>
    /// An active instance and the config it was given.
    /// </summary>
    public class Entry
    {
        public TConfig config;
        public TInstance instance;
    }

    private readonly GameObject template;
    private readonly Transform parent;
    private readonly Action<TConfig, TInstance> configure;
    private readonly List<Entry> entries = new List<Entry>();
    private int activeCount;

    public AnonymousPool(GameObject template, Transform parent, Action<TConfig, TInstance> configure)
    {
        this.template = template;
        this.parent = parent;
        this.configure = configure;

        template.SetActive(false);
    }

    /// <summary>
    /// Shows one instance per config, in order, calling configure for each, and hides the rest.
    /// </summary>
    public void SetActive(IEnumerable<TConfig> configs)
    {
        int count = 0;
        foreach (var config in configs)
        {
            if (count == entries.Count)
            {
                var clone = UnityEngine.Object.Instantiate(template, parent);
                clone.name = template.name + " " + count;
                entries.Add(new Entry { instance = clone.GetComponent<TInstance>() });
            }

            var entry = entries[count];
            entry.config = config;
            entry.instance.gameObject.SetActive(true);
            configure(config, entry.instance);

            count++;
        }

        for (int i = count; i < entries.Count; i++)
        {
            entries[i].instance.gameObject.SetActive(false);
        }

        activeCount = count;
    }

    /// <summary>
    /// Calls action for each active instance.
    /// </summary>
    public void MapActive(Action<Entry> action)
    {
        for (int i = 0; i < activeCount; i++)
        {
            action(entries[i]);
        }
    }
}
