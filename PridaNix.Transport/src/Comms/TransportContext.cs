namespace PridaNix.Transport.Comms
{
    /// <summary>
    /// The transport that a command provider attaches to; it carries nothing of its own yet.
    /// </summary>
    public class TransportContext
    {
    }
}
