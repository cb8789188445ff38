namespace Nano.Science
{
    /// <summary>
    /// Looks up element properties.
    /// </summary>
    public static class PeriodicTable
    {
        public static ElementProperties GetElementProperties(Element element)
        {
            return new ElementProperties(element.ToString());
        }
    }
}
