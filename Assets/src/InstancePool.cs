using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Views (IConfigView) cloned from a template, one shown per config. Clones are named after the
/// template with their index, so each can be told apart.
/// </summary>
public class InstancePool<TConfig>
{
    private readonly GameObject template;
    private readonly Transform parent;
    private readonly List<IConfigView<TConfig>> instances = new List<IConfigView<TConfig>>();
    private int activeCount;

    public InstancePool(GameObject template, Transform parent, bool useTemplateAsInstance)
    {
        this.template = template;
        this.parent = parent;

        if (useTemplateAsInstance)
        {
            instances.Add(template.GetComponent<IConfigView<TConfig>>());
            activeCount = template.activeSelf ? 1 : 0;
        }
        else
        {
            template.SetActive(false);
        }
    }

    /// <summary>
    /// Shows one instance per config, in order, and hides the rest. An instance that was already
    /// showing the same config is left as it is, so this can be called every frame.
    /// </summary>
    public void SetActive(IEnumerable<TConfig> configs)
    {
        int count = 0;
        foreach (var config in configs)
        {
            if (count == instances.Count)
            {
                var clone = Object.Instantiate(template, parent);
                clone.name = template.name + " " + count;
                instances.Add(clone.GetComponent<IConfigView<TConfig>>());
            }

            var view = instances[count];
            bool wasActive = count < activeCount;
            ((Component)view).gameObject.SetActive(true);
            if (!wasActive || !EqualityComparer<TConfig>.Default.Equals(view.config, config))
            {
                view.SetConfig(config);
            }

            count++;
        }

        for (int i = count; i < activeCount; i++)
        {
            instances[i].Cleanup();
            ((Component)instances[i]).gameObject.SetActive(false);
        }

        activeCount = count;
    }
}
