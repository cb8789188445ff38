namespace PridaNix.Transport.Comms
{
    /// <summary>
    /// Explicit zero anchors the numbering; new commands belong at the end so existing values stay
    /// unchanged.
    /// </summary>
    public enum Command
    {
        ApiVersion = 0,
        ListStreams,
        StreamFormat,
        JoinStream,
        LeaveStream,
        DestroyStream,
        ListVariables
    }

    /// <summary>
    /// Stored as a byte, so at most 256 states fit.
    /// </summary>
    public enum CommandState : byte
    {
        Request = 0,
        Success,
        Failed,
        ListHeader,
        ListItem
    }
}
