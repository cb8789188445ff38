namespace PridaNix.Transport
{
	/// <summary>
	/// This class is only here to allow the PridaNix.Transport namespace 
	/// to be documented in the Help menu of Visual Studio
	/// </summary>
	public class AssemblyRoot
	{
	}
}
