namespace PridaNix.Transport.Variables
{
	public static class VariableFactory
	{
		/// <summary>
		/// Creates the variable class that carries type on the wire. Types with a native OSC
		/// argument share Variable&lt;T&gt;; Unknown and unmapped types throw.
		/// </summary>
		public static IVariable Create(VariableName name, VariableType type, bool @readonly)
		{
			// A VariableType without a case here, a newly added one included, falls through to the
			// throw.
			switch (type)
			{
				// Half, the signed 8- and 16-bit integers, the unsigned 16-, 32- and 64-bit
				// integers, the vectors and the bounding box each get their own class.
				case VariableType.Half:			return new Variable_Half(name, @readonly);
				case VariableType.Float:		return new Variable<float>(name, @readonly);
				case VariableType.Double:		return new Variable<double>(name, @readonly);
				case VariableType.Bool:			return new Variable<bool>(name, @readonly);
				case VariableType.Int8:			return new Variable_Int8(name, @readonly);
				case VariableType.UInt8:		return new Variable<byte>(name, @readonly);
				case VariableType.Int16:		return new Variable_Int16(name, @readonly);
				case VariableType.UInt16:		return new Variable_UInt16(name, @readonly);
				case VariableType.Int32:		return new Variable<int>(name, @readonly);
				case VariableType.UInt32:		return new Variable_UInt32(name, @readonly);
				case VariableType.Int64:		return new Variable<long>(name, @readonly);
				case VariableType.UInt64:		return new Variable_UInt64(name, @readonly);
				case VariableType.String:		return new Variable<string>(name, @readonly);
				case VariableType.Vector2:		return new Variable_Vector2(name, @readonly);
				case VariableType.Vector3:		return new Variable_Vector3(name, @readonly);
				case VariableType.BoundingBox:	return new Variable_BoundingBox(name, @readonly);
			}

			// Tagged Argument, so callers can tell this error apart by Type.
			throw new SimboxException(SimboxExceptionType.Argument, "Invalid variable type " + type + ".");
		}
	}
}
