namespace Cyvelix.Core
{
    /// <summary>
    /// Validation starting point.
    /// </summary>
    public static class Validate
    {
        /// <summary>
        /// Initiates a validation sequence.
        /// </summary>
        /// <returns>Returns the validation sequence.</returns>
        public static Validation Begin()
        {
            return null; // validation chain always start with a null value
        }
    }
}
