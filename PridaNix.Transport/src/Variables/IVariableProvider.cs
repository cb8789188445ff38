/*
 * A disposable provider that is initialised with a VariableManager, then updated, and that can
 * reset its desired values.
 */
using System;

using PridaNix.Transport.Agents;

namespace PridaNix.Transport.Variables
{
    public interface IVariableProvider : IDisposable
    {
        bool IVarsInitialised { get; }

        void Initialise(VariableManager variableManager);

        void ResetDesiredValues();
        void Update();
    }
}
