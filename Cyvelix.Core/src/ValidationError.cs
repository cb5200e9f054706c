namespace Cyvelix.Core
{
    /// <summary>
    /// Displays information about a validation error.
    /// </summary>
    public class ValidationError
    {
        /// <summary>
        /// Name of the failed validation.
        /// </summary>
        public string ArgumentName { get; set; }
        /// <summary>
        /// Validation error message.
        /// </summary>
        public string ValidationText { get; set; }
        /// <summary>
        /// Creates a new Validation error with the specified parameters.
        /// </summary>
        /// <param name="argumentName">Name of the failed validation.</param>
        /// <param name="validationText">Validation error message.</param>
        public ValidationError(string argumentName, string validationText)
        {
            ArgumentName = argumentName;
            ValidationText = validationText;
        }
    }
}
