namespace Nano.Science
{
    /// <summary>
    /// What the periodic table knows about one element.
    /// </summary>
    public class ElementProperties
    {
        /// <summary>
        /// The English name, e.g. "Oxygen".
        /// </summary>
        public readonly string Name;

        public ElementProperties(string name)
        {
            Name = name;
        }
    }
}
