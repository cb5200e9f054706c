/*
 * Holds validation results. A Validation collects ValidationError entries and one message that
 * joins them with newlines. The ValidationExtensions checks treat a null Validation as "no error
 * yet" and create one on the first failure. Validate.Begin starts such a chain with null, so a
 * fully passing chain stays null unless Check is called.
 */
using System;
using System.Collections.Generic;

namespace Online.Framework
{
    public class VItem
    {
        public Object Item { get; set; } 
        public VTest[] Methods { get; set; }
        public string Title { get; set; }
    }
    
    public class ValidationError
    {
        public string ArgumentName { get; set; }
        public string ValidationText { get; set; }
        public ValidationError(string argumentName, string validationText)
        {
            this.ArgumentName = argumentName;
            this.ValidationText = validationText;
        }
    }

    public static class Validate
    {
        /// <summary>
        /// Returns null, so the first failing extension check allocates the Validation.
        /// </summary>
        public static Validation Begin()
        {
            return null;
        }
           
    }

    public sealed class Validation
    {
        public List<ValidationError> Errors { get; private set; }
        public string ErrorMessage { get; set; }
        public Validation()
        {
            // Null means no error has been added yet. AddError uses this to avoid a leading
            // newline.
            ErrorMessage = null;
            Errors       = new List<ValidationError>();
        }

        /// <summary>
        /// Example: AddError("age", INT_POSITIV) then AddError("name", NOTEMPTY) gives ErrorMessage
        /// "Le champ age doit être positif" + newline + "Le champ name ne peut pas être vide", plus
        /// two Errors. Returns this, so calls can be chained.
        /// </summary>
        public Validation AddError(string field, VTest method)
        {
            if (ErrorMessage == null)
                ErrorMessage = "";
            else
                ErrorMessage += Environment.NewLine;

            string message = BuildValidationMessage(field, method);
            ErrorMessage += message;
            Errors.Add(new ValidationError(field, message));
            return this;
        }
        /// <summary>
        /// Prefixes the field name to a fixed French phrase chosen by the test. Any VTest value not
        /// listed falls to "n'est pas valide".
        /// </summary>
        private string BuildValidationMessage(string fieldName, VTest method)
        {
            var message = "Le champ " + fieldName + " ";
            switch (method)
            {
                case VTest.NOTNULL:
                    message += "ne peut pas être null";
                    break;
                case VTest.INT_POSITIV:
                    message += "doit être positif";
                    break;
                case VTest.INT_SPOSITIV:
                    message += "doit être strictement positif";
                    break;
                case VTest.NOTEMPTY:
                    message += "ne peut pas être vide";
                    break;
                case VTest.ARRAY_NOT_EMPTY:
                    message += "doit contenir au moins une donnée";
                    break;
                case VTest.ARRAY_NOT_UNIQUE:
                    message += "contient des données qui se chevauchent";
                    break;
                case VTest.ARRAY_CONTAINS_NULLS:
                    message += "contient au moins une valeur null";
                    break;
                case VTest.CONDITION_FAILED:
                    message += "a un format incorrect";
                    break;
                case VTest.MAXSIZE:
                    message += "contient un trop grand nombre de caractères";
                    break;
                case VTest.MINSIZE:
                    message += "contient un nombre de caractères trop faible";
                    break;
                default:
                    message += "n'est pas valide";
                    break;
            }
            return message;
        }
    }
}
