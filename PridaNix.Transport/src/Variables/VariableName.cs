namespace PridaNix.Transport.Variables
{
	using System;

	/// <summary>
	/// The name of a variable and the OSC address its values travel on. Two names are equal when
	/// their Name is, so a name made from an address finds the variable made from its name.
	/// </summary>
	public sealed class VariableName
	{
		private const string AddressPrefix = "/variable/";

		public string Name		{ get; private set; }
		public string Address	{ get; private set; }

		private VariableName(string name)
		{
			Name	= name;
			Address	= AddressPrefix + Uri.EscapeDataString(name);
		}

		/// <summary>
		/// Takes either a variable's name or its address.
		/// </summary>
		public static VariableName GetName(string nameOrAddress)
		{
			if (nameOrAddress.StartsWith(AddressPrefix, StringComparison.Ordinal))
			{
				return new VariableName(Uri.UnescapeDataString(nameOrAddress.Substring(AddressPrefix.Length)));
			}

			return new VariableName(nameOrAddress);
		}

		public override bool Equals(object obj)
		{
			var other = obj as VariableName;
			return other != null && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
