namespace SelsaNia
{
    /// <summary>
    /// Manager for Custom classes
    /// </summary>
    public class CustomManager
    {
        /// <summary>
        /// Holds no state; constructing it has no side effects.
        /// </summary>
        public CustomManager()
        {

        }
    }
}
