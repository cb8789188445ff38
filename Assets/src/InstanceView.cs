using UnityEngine;

/// <summary>
/// A pooled view of one config object: SetConfig stores it and calls Configure, which subclasses
/// override (calling base.Configure()) to show it.
/// </summary>
public abstract class InstanceView<TConfig> : MonoBehaviour, IConfigView<TConfig>
{
    public TConfig config { get; private set; }

    public void SetConfig(TConfig config)
    {
        this.config = config;

        Configure();
    }

    protected virtual void Configure()
    {
    }

    /// <summary>
    /// Called by the pool when the instance is put away.
    /// </summary>
    public virtual void Cleanup()
    {
    }

    public void Refresh()
    {
        Configure();
    }
}
