using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clones of a template component addressed by index. The template stays inactive; SetActive
/// makes the first count clones active and the rest inactive, cloning more when needed.
/// </summary>
public class IndexedPool<T> where T : Component
{
    private readonly T template;
    private readonly Transform parent;
    private readonly List<T> instances = new List<T>();

    public IndexedPool(T template, Transform parent)
    {
        this.template = template;
        this.parent = parent;

        template.gameObject.SetActive(false);
    }

    public T this[int index]
    {
        get { return instances[index]; }
    }

    public void SetActive(int count)
    {
        while (instances.Count < count)
        {
            instances.Add(Object.Instantiate(template, parent));
        }

        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].gameObject.SetActive(i < count);
        }
    }
}
