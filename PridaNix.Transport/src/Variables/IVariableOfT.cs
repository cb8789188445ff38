namespace PridaNix.Transport.Variables
{
    /// <summary>
    /// A variable that can be get / set by value
    /// </summary>
    public interface IVariable<T> : IVariable
    {
        /// <summary>
        /// Value and DesiredValue are separate, so a requested value can differ from the current
        /// one.
        /// </summary>
        T Value { get; set; }
        T DesiredValue { get; set; }
    }
}
