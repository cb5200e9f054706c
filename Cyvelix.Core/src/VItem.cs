namespace Cyvelix.Core
{
    /// <summary>
    /// Validation item.
    /// </summary>
    public class VItem
    {
        /// <summary>
        /// Item to validate.
        /// </summary>
        public object Item { get; set; }
        /// <summary>
        /// Method to use for validation.
        /// </summary>
        public VTest[] Methods { get; set; }
        /// <summary>
        /// Title describing this validation.
        /// </summary>
        public string Title { get; set; }
    }
}
