/*
 * An id and name pair; a stream list sends one ListItem message per entry.
 */
namespace PridaNix.Transport.Comms
{
    public struct ListItem
    {
        public ushort ID;
        public string Name;
    }
}
