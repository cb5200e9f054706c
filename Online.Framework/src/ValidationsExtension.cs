using System;
using System.Collections.Generic;
using System.Linq;

namespace Online.Framework
{
    /// <summary>
    /// Each value maps to a message in BuildValidationMessage, so a new value needs a matching case
    /// there or it gets the generic text.
    /// </summary>
    public enum VTest
    {
        NOTNULL,
        INT_POSITIV,
        INT_SPOSITIV,
        NOTEMPTY,
        ARRAY_NOT_EMPTY,
        ARRAY_NOT_UNIQUE,
        ARRAY_CONTAINS_NULLS,
        CONDITION_FAILED,
        MAXSIZE,
        MINSIZE
    }

    public delegate bool ConditionOperation<T>(T argument);
    
    public delegate int UnicityComparison<T>(T argument);

    /// <summary>
    /// Each check returns the incoming validation unchanged on success. On failure it adds the
    /// error to that instance, or to a new one when the chain is still null, so checks can be
    /// chained from Validate.Begin().
    /// </summary>
    public static class ValidationExtensions
    {
        /// <summary>
        /// Verifie si un des arguments est nul. Le nom de l'argument est automatiquement utilisé pour la constructuion du message d'erreur
        /// </summary>
        /// <typeparam name="T">Type de l'argument</typeparam>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="theObject">L'objet à tester</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si non null, ou la même instance avec une nouvelle erreur</returns>
        public static Validation IsNotNull<T>(this Validation validation, T theObject, string paramName)
            where T : class
        {
            if ( theObject == null )
                return ( validation ?? new Validation() ).AddError( paramName, VTest.NOTNULL );
            return validation;
        }

        /// <summary>
        /// Vérifie si la valeur donnée est positive ou non. Le nom de l'argument est automatiquement utilisé pour la constructuion du message d'erreur
        /// </summary>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="value">Paramètre dont la valeur doit être testée</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si positif, ou la même instance avec une nouvelle erreur</returns>
        public static Validation IsPositive(this Validation validation, Int64 value, string paramName)
        {
            if ( value < 0 )
                return ( validation ?? new Validation() ).AddError( paramName, VTest.INT_POSITIV );
            return validation;
        }

        /// <summary>
        /// Vérifie si la valeur donnée est strictement positive ou non. Le nom de l'argument est automatiquement utilisé pour la constructuion du message d'erreur
        /// </summary>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="value">Paramètre dont la valeur doit être testée</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si strictement positif, ou la même instance avec une nouvelle erreur</returns>
        public static Validation IsStrictlyPositive(this Validation validation, Int64 value, string paramName)
        {
            if ( value <= 0 )
                return ( validation ?? new Validation() ).AddError( paramName, VTest.INT_SPOSITIV );
            return validation;
        }

        /// <summary>
        /// Vérifie si la chaîne donnée est vide ou non. Le nom de l'argument est automatiquement utilisé pour la constructuion du message d'erreur
        /// </summary>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="value">Chaîne de caractère à tester</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si non vide, ou la même instance avec une nouvelle erreur</returns>
        public static Validation IsNotEmpty(this Validation validation, string value, string paramName)
        {
            if ( String.IsNullOrEmpty( value ) )
                return ( validation ?? new Validation() ).AddError( paramName, VTest.NOTEMPTY );
            return validation;
        }

        /// <summary>
        /// Vérifie si la chaîne donnée a une taille inférieure à la taille minimale spécifiée. 
        /// </summary>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="value">Chaîne de caractère à tester</param>
        /// <param name="min">Longueur minimale de la chaîne à tester</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si la valeur donnée est supérieure à la taille minimale spécifiée, ou la même instance avec une nouvelle erreur</returns>
        public static Validation MinLength(this Validation validation, string value, int min, string paramName)
        {
            // A null or empty string always fails MinLength, even when min is 0.
            if(String.IsNullOrEmpty(value) || value.Length < min)
                return ( validation ?? new Validation() ).AddError( paramName, VTest.MINSIZE );
            return validation;
        }

         /// <summary>
        /// Vérifie si la chaîne donnée a une taille supérieure à la taille maximale spécifiée. 
        /// </summary>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="value">Chaîne de caractère à tester</param>
        /// <param name="max">Longueur maximale de la chaîne à tester</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si la valeur donnée est inférieure à la taille maximale spécifiée, ou la même instance avec une nouvelle erreur</returns>
        public static Validation MaxLength(this Validation validation, string value, int max, string paramName)
        {
            // A null or empty string always passes MaxLength.
            if (!String.IsNullOrEmpty(value) && value.Length > max)
                return (validation ?? new Validation()).AddError(paramName, VTest.MAXSIZE);
            return validation;
        }

        /// <summary>
        /// Vérifie que le tableau spécifié contient au moins une valeur
        /// </summary>
        /// <typeparam name="T">Type des valeurs stockées dans le tableau</typeparam>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="input">Tableau à tester</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si le tableau n'est pas vide, ou la même instance avec une nouvelle erreur</returns>
        public static Validation ArrayNotEmpty<T>(this Validation validation, T[] input, string paramName)
        {
            // A null array throws NullReferenceException here instead of recording an error, so
            // IsNotNull should come first in the chain.
            if ( input.Length <= 0 )
                return ( validation ?? new Validation() ).AddError( paramName, VTest.ARRAY_NOT_EMPTY );
            return validation;
        }

        /// <summary>
        /// Vérifie que le tableau spécifié ne possède pas de valeurs nulles
        /// </summary>
        /// <typeparam name="T">Type des valeurs stockées dans le tableau</typeparam>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="input">Tableau à tester</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si le tableau ne contient pas de valeur null, ou la même instance avec une nouvelle erreur</returns>
        public static Validation ArrayWithoutNulls<T>(this Validation validation, T[] input, string paramName)
        {
            // Only one error is added, however many nulls the array holds. For value types the
            // comparison is never true.
            foreach ( T v in input )
                if ( v == null )
                    return ( validation ?? new Validation() ).AddError( paramName, VTest.ARRAY_CONTAINS_NULLS );
            return validation;
        }

        /// <summary>
        /// Teste une condition sur la valeur spécifiée
        /// 
        /// Exemple d'utilisation :
        /// string storagepath = "C:\storage_cache";
        /// validation.Condition(storagepath, s => s != Environment.SystemDirectory, "storagepath");
        /// 
        /// </summary>
        /// <typeparam name="T">Variable à tester</typeparam>
        /// <param name="validation"></param>
        /// <param name="conditionCriteria">Condition à vérifier</param>
        /// <param name="byPassIfEmpty">Vrai si on permet la non validation de la condition dans le cas où la valeur est nulle (ex validation, facultative. 
        /// Si besoind de validation complète, passer à FALSE en veillant à vérifier la non null de la valeur en question au préalable à null</param>
        /// <param name="paramName"></param>
        public static Validation Condition<T>(this Validation validation, T value,
            ConditionOperation<T> conditionCriteria, bool byPassIfEmpty, string paramName)
        {
            // When byPassIfEmpty is set, null and blank strings (whitespace only) skip the
            // condition and count as valid.
            if ( byPassIfEmpty && ( value == null ) )//court circuit. on considère la condition inviolable si la valeur n'existe pas
                return validation;
            if ( byPassIfEmpty && ( value is string ) && String.IsNullOrWhiteSpace( value as string ) )
                return validation;

            // When byPassIfEmpty is false, a null value reaches the condition, which must then
            // handle null itself.
            if ( !conditionCriteria.Invoke( value ) )
                return ( validation ?? new Validation() ).AddError( paramName, VTest.CONDITION_FAILED );

            return validation;
        }

        /// <summary>
        /// Vérifie l'unicité des valeurs sur le tableau spécifié (en utilisant la fonction de hash fournie)
        /// </summary>
        /// <typeparam name="T">Type des valeurs stockées dans le tableau</typeparam>
        /// <param name="validation">Instance sur laquelle la méthode d'extension est appelée</param>
        /// <param name="input">Tableau à tester</param>
        /// <param name="compareCriteria">Fonction de hachage à utiliser</param>
        /// <param name="paramName">Le nom de l'objet envoyé en paramètre (à des fins de création de message)</param>
        /// <returns>Une instance de l'objet de validation si le tableau contient des données uniques, ou la même instance avec une nouvelle erreur</returns>
        public static Validation Unique<T>(this Validation validation, T[] input, UnicityComparison<T> compareCriteria, string paramName)
        {
            // Items are grouped by the int key returned by compareCriteria. Fewer groups than
            // items means at least two items share a key. Example: keys 1, 2, 2 give 2 groups for
            // 3 items, so an error is added.
            IEnumerable<IGrouping<int, T>> gr =
                from _i in input group _i by compareCriteria( _i ) into grId
                select grId;

            if ( gr.Count() != input.Count() )
                return ( validation ?? new Validation() ).AddError( paramName, VTest.ARRAY_NOT_UNIQUE );
            return validation;
        }

        /// <summary>
        /// Retourne la validation passée ou un nouvel objet de validation null
        /// </summary>
        /// <param name="validation">Validation en cours</param>
        /// <returns>Validation en cours ou nouvelle validation</returns>
        public static Validation Check(this Validation validation)
        {
            return validation ?? new Validation();
        }
    }
}
