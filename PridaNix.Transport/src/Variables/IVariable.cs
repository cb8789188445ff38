using Rug.Osc;

namespace PridaNix.Transport.Variables
{
    public enum VariableChangeSource
    {
        Local,
        Remote
    }

    /// <summary>
    /// The change source lets handlers skip changes that came from a peer.
    /// </summary>
    public delegate void VariableChangedEvent(IVariable variable, VariableChangeSource changeSource);
    
    public interface IVariable 
    {
        VariableName Name { get; }
        VariableType VariableType { get; }
        bool Readonly { get; }

        void FromMessage(OscMessage message);
        OscMessage ToMessage();

        /// <summary>
        /// Called when the variables value changes
        /// </summary>
        event VariableChangedEvent ValueChanged;

        /// <summary>
        /// Called when the variables desired value changes
        /// </summary>
        event VariableChangedEvent DesiredValueChanged;

        /// <summary>
        /// Called when the variables value OR desired value change
        /// </summary>
        event VariableChangedEvent Changed;
    }
}
