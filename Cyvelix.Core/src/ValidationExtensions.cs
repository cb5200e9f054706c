using System.Linq;

namespace Cyvelix.Core
{
    /// <summary>
    /// Validation extension methods.
    /// </summary>
    public static class ValidationExtensions
    {
        /// <summary>
        /// Checks if the specified object is not null.
        /// </summary>
        /// <typeparam name="T">A <see cref="System.Type"/> object.</typeparam>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="theObject">The object the check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation IsNotNull<T>(this Validation validation, T theObject, string paramName) where T : class
        {
            if (theObject == null)
            {
                return (validation ?? new Validation()).AddError(paramName, VTest.NOTNULL);
            }

            return validation;
        }
        /// <summary>
        /// Checks that the specified number is positive.
        /// </summary>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="value">The value to check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation IsPositive(this Validation validation, long value, string paramName)
        {
            if (value < 0)
            {
                return (validation ?? new Validation()).AddError(paramName, VTest.INT_POSITIV);
            }

            return validation;
        }
        /// <summary>
        /// Checks that the specified number is strictly positive.
        /// </summary>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="value">The value to check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation IsStrictlyPositive(this Validation validation, long value, string paramName)
        {
            if (value <= 0)
            {
                return (validation ?? new Validation()).AddError(paramName, VTest.INT_SPOSITIV);
            }

            return validation;
        }
        /// <summary>
        /// Checks that the specified string is not empty.
        /// </summary>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="value">The string to check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation IsNotEmpty(this Validation validation, string value, string paramName) {
            if (string.IsNullOrEmpty(value)) {
                return (validation ?? new Validation()).AddError(paramName, VTest.NOTEMPTY);
            }
            return validation;
        }
        /// <summary>
        /// Checks that the specified string has a minimum size.
        /// </summary>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="value">The string to check.</param>
        /// <param name="min">The minimum size to check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation MinLength(this Validation validation, string value, int min, string paramName) {
            if (string.IsNullOrEmpty(value) || value.Length < min) {
                return (validation ?? new Validation()).AddError(paramName, VTest.MINSIZE);
            }
            return validation;
        }
        /// <summary>
        /// Checks that the specified string has a maximum size.
        /// </summary>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="value">The string to check.</param>
        /// <param name="max">The maximum size to check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation MaxLength(this Validation validation, string value, int max, string paramName) {
            if (!string.IsNullOrEmpty(value) && value.Length > max) {
                return (validation ?? new Validation()).AddError(paramName, VTest.MAXSIZE);
            }
            return validation;
        }
        /// <summary>
        /// Checks that the specified array is not empty.
        /// </summary>
        /// <typeparam name="T">A <see cref="System.Type"/> object.</typeparam>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="input">The array to check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation ArrayNotEmpty<T>(this Validation validation, T[] input, string paramName)
        {
            if (input.Length == 0)
            {
                return (validation ?? new Validation()).AddError(paramName, VTest.ARRAY_NOT_EMPTY);
            }

            return validation;
        }
        /// <summary>
        /// Checks that the specified array has no elements that are null.
        /// </summary>
        /// <typeparam name="T">A <see cref="System.Type"/> object.</typeparam>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="input">The array to check.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation ArrayWithoutNulls<T>(this Validation validation, T[] input, string paramName)
        {
            foreach (T line in input)
            {
                if (line == null)
                {
                    return (validation ?? new Validation()).AddError(paramName, VTest.ARRAY_CONTAINS_NULLS);
                }
            }

            return validation;
        }
        /// <summary>
        /// Checks that the specified value respects the specified condition.
        /// </summary>
        /// <typeparam name="T">A <see cref="System.Type"/> object.</typeparam>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="value">Value to check.</param>
        /// <param name="conditionCriteria">Condition to check.</param>
        /// <param name="byPassIfEmpty">true if the condition should be bypassed if <paramref name="value"/> is not specified, false otherwise.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation Condition<T>(this Validation validation, T value, ConditionOperation<T> conditionCriteria, bool byPassIfEmpty, string paramName)
        {
            if (byPassIfEmpty && value == null)
            {
                return validation;
            }

            if (byPassIfEmpty && value is string && string.IsNullOrWhiteSpace(value as string))
            {
                return validation;
            }

            if (!conditionCriteria(value))
            {
                return (validation ?? new Validation()).AddError(paramName, VTest.CONDITION_FAILED);
            }

            return validation;
        }
        /// <summary>
        /// Checks if all lines respect criteria.
        /// </summary>
        /// <typeparam name="T">A <see cref="System.Type"/> object.</typeparam>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <param name="input">Input array of lines.</param>
        /// <param name="compareCriteria">Function to compare lines with the third operand.</param>
        /// <param name="paramName">The name of the object to display in validation message when the validation fails.</param>
        /// <returns>Input validation if the validation passes, a new validation if the validation validation is null.</returns>
        public static Validation Unique<T>(this Validation validation, T[] input, UnicityComparison<T> compareCriteria, string paramName)
        {
            if (input.GroupBy<T, int>(_i => compareCriteria(_i)).Select(grId => grId).Count() != input.Count())
            {
                return (validation ?? new Validation()).AddError(paramName, VTest.ARRAY_NOT_UNIQUE);
            }

            return validation;
        }
        /// <summary>
        /// Ends this validation and checks the result.
        /// </summary>
        /// <param name="validation">Validation sequence this method belongs to.</param>
        /// <returns>
        /// Returns <paramref name="validation"/> if not <b>null</b> or a new validation if it is <b>null</b>
        /// </returns>
        public static Validation Check(this Validation validation)
        {
            return validation ?? new Validation();
        }
    }
}
