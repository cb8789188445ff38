/*
 * Byte-backed variable types. Commands sends them as an int, and Unknown (0) fills the descriptor
 * of a failed stream format.
 */
namespace PridaNix.Transport.Variables
{
    public enum VariableType : byte
    {
        Unknown,
        Half,
        Float,
        Double,
        Bool,
        Int8,
        UInt8,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        String,
        Vector2,
        Vector3,
        BoundingBox,
    }
}
