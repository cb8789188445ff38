/*
 * A dictionary of variables keyed by name; Add builds a variable of the requested VariableType,
 * stores it under that name and returns it.
 */
namespace PridaNix.Transport.Variables
{
	using PridaNix.Collections;

	using Rug.Osc;

	public sealed class VariableCollection : LockingDictionary<VariableName, IVariable>
	{
		public IVariable Add(VariableName name, VariableType type, bool isReadonly = false)
		{
			IVariable variable = VariableFactory.Create(name, type, isReadonly);
			this.Add(name, variable);

			return variable;
		}
	}
}
