using System;
using System.Collections.Generic;

namespace Cyvelix.Core
{
    /// <summary>
    /// A validation sequence.
    /// </summary>
    public sealed class Validation
    {
        /// <summary>
        /// List of the errors detected.
        /// </summary>
        public List<ValidationError> Errors { get; private set; }
        /// <summary>
        /// Error message presenting all error information.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Validation"/> class.
        /// </summary>
        public Validation()
        {
            ErrorMessage = null;
            Errors = new List<ValidationError>();
        }
        /// <summary>
        /// Adds an error to this validation.
        /// </summary>
        /// <param name="field">Name of the field that failed.</param>
        /// <param name="method">Validation method that failed.</param>
        public Validation AddError(string field, VTest method)
        {
            if(ErrorMessage == null)
            {
                ErrorMessage = "";
            }
            else
            {
                ErrorMessage += Environment.NewLine;
            }
            string errorText = BuildValidationMessage(field, method);
            ErrorMessage += errorText;
            Errors.Add(new ValidationError(field, errorText));
            return this;
        }
        /// <summary>
        /// Builds a validation message depending on input.
        /// </summary>
        /// <param name="fieldName">Name of the field that failed validation.</param>
        /// <param name="method">Validation method that failed.</param>
        /// <returns>Returns a new validation message with the specified parameters.</returns>
        private string BuildValidationMessage(string fieldName, VTest method)
        {
            string result = "Le champ " + fieldName + " ";
            switch (method)
            {
                //Nullable test
                case VTest.NOTNULL:
                    result += "ne peut pas être null";
                    break;
                //Int tests
                case VTest.INT_POSITIV:
                    result += "doit être positif";
                    break;
                case VTest.INT_SPOSITIV:
                    result += "doit être strictement positif";
                    break;
                //String tests
                case VTest.NOTEMPTY:
                    result += "ne peut pas être vide";
                    break;
                //Array tests
                case VTest.ARRAY_NOT_EMPTY:
                    result += "doit contenir au moins une donnée";
                    break;
                case VTest.ARRAY_NOT_UNIQUE:
                    result += "contient des données qui se chevauchent";
                    break;
                case VTest.ARRAY_CONTAINS_NULLS:
                    result += "contient au moins une valeur null";
                    break;
                //Condition
                case VTest.CONDITION_FAILED:
                    result += "a un format incorrect";
                    break;
                //Size tests
                case VTest.MAXSIZE:
                    result += "contient un trop grand nombre de caractères";
                    break;
                case VTest.MINSIZE:
                    result += "contient un nombre de caractères trop faible";
                    break;
                //Nothing found
                default:
                    result += "n'est pas valide";
                    break;
            }
            return result;
        }
    }
}
