/// <summary>
/// View bound to a config value, with refresh and cleanup hooks.
/// </summary>
public interface IConfigView<TConfig>
{
    TConfig config { get; }

    void SetConfig(TConfig config);

    void Cleanup();

    void Refresh();
}
