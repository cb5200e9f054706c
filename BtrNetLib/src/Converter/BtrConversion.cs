/*
 * Maps a Btrieve record struct T onto a new W by reflection. ConversionBtrToNet walks W's
 * properties and converts only those carrying a BtrConversionAttribute. Value-type and string
 * properties go through ConvertDataSimple, which picks a converter by property type and reads the
 * struct field named BtrField1. Class properties go through ConvertTypeClass, which takes a nested
 * struct from that field and recurses over its own attributed properties. List<> properties
 * convert each source element with the same helpers, passing its index; an idx of -1 reads the
 * field itself, and any other idx reads that element of the field as an IList. Failures are logged
 * and turned into fallback values, and one that reaches ConversionBtrToNet makes it return null.
 */
using BtrNetModel;
using BtrNetLib.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Collections;

namespace BtrNetLib.Converter
{
    /// <summary>
    /// The new() constraint lets ConversionBtrToNet start from new W(); the only field is the
    /// static logger, so calls share no other state.
    /// </summary>
    sealed internal class BtrConversion<T, W> where T : struct where W : class, new()
    {

        #region Variables locales

        /// <summary>
        /// A static field in a generic class, so each closed T, W pair has its own instance; most
        /// catch blocks here log through it.
        /// </summary>
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        #endregion

        #region Methodes Publiques

        /// <summary>
        /// Properties without the attribute keep what W's constructor set. An attributed property
        /// whose type is generic but not List&lt;&gt; receives null, since no branch assigns it.
        /// Example: a W with an attributed string and an unattributed int gets only the string
        /// filled.
        /// </summary>
        public W ConversionBtrToNet(T btrData)
        {

            var netData = new W();
            Object converValue;

            try
            {
                // on recupere les properties du type et ses attributs
                var piList = typeof(W).GetProperties();

                // on boucle sur toutes les attributs
                for (var idxProp = 0; idxProp < piList.Count(); idxProp++)
                {
                    // Reset on every property so an unmatched branch writes null instead of the
                    // previous property's value.
                    converValue = null;

                    // on recupere l'attribut de conversion pour savoir de quel champs lire la valeur Btrieve
                    BtrConversionAttribute convAttr = null;
                    object[] attrList = piList[idxProp].GetCustomAttributes(typeof(BtrConversionAttribute), false);
                    if (attrList != null && attrList.Count() > 0)
                    {
                        // SingleOrDefault throws when more than one such attribute is present, and
                        // the catch below then makes the whole call return null.
                        convAttr = piList[idxProp].GetCustomAttributes(typeof(BtrConversionAttribute), false).Cast<BtrConversionAttribute>().SingleOrDefault();
                    }

                    // on cree un dataModel Net si attribut de conversion
                    if (convAttr != null)
                    {
                        // si la property est un type simple, on inverse
                        if (piList[idxProp].PropertyType.IsValueType ||
                            piList[idxProp].PropertyType == typeof(String))
                        {
                            converValue = ConvertDataSimple(piList[idxProp].PropertyType, btrData, convAttr);
                        }
                        // si la property de type Class...
                        else if (piList[idxProp].PropertyType.IsClass &&
                            !piList[idxProp].PropertyType.IsGenericType)
                        {
                            converValue = ConvertTypeClass(piList[idxProp].PropertyType, btrData, convAttr);

                        }
                        // si la property est de type list...
                        // ex: public List<MontantUmResourced> PrimeResourcedUM { get; set; }
                        else if (piList[idxProp].PropertyType.IsGenericType &&
                                piList[idxProp].PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                        {

                            // The element type decides how each entry is converted: value types and
                            // strings through ConvertDataSimple, classes through ConvertTypeClass.
                            Type objListType = piList[idxProp].PropertyType.GetGenericArguments()[0];

                            // on recupere la liste si le type de la property est une liste generic
                            var objListSrc = (IList)btrData.GetType().GetField(convAttr.BtrField1).GetValue(btrData);

                            // je cree le type de liste de mon enfant
                            converValue = (IList)Activator.CreateInstance(piList[idxProp].PropertyType);

                            // A null source field gives an empty list. Each element is converted
                            // from the outer btrData with its index, so the helpers re-read the
                            // BtrField1 field and index into it. Null results are skipped, so the
                            // list can come out shorter than the source, for example 2 entries
                            // from 3 when one element fails.
                            if (objListSrc != null)
                            {
                                // on boucle sur les données
                                for (int idxList = 0; idxList < objListSrc.Count; idxList++)
                                {
                                    Object converValueList = null;

                                    // An element type that is neither a value type, a string nor a
                                    // class, such as an interface, matches no branch and is
                                    // skipped.
                                    if (converValue.GetType().GetGenericArguments()[0].IsValueType ||
                                        converValue.GetType().GetGenericArguments()[0] == typeof(String))
                                    {
                                        converValueList = ConvertDataSimple(objListType, btrData, convAttr, idxList);
                                    }
                                    else if (converValue.GetType().GetGenericArguments()[0].IsClass)
                                    {
                                        converValueList = ConvertTypeClass(objListType, btrData, convAttr, idxList);
                                    }

                                    if (converValueList != null)
                                        ((IList)converValue).Add(converValueList);
                                }
                            }
                        }

                        // on met la donnée converti, dans la property correspondante
                        piList[idxProp].SetValue(netData, converValue);

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur ConversionBtrToNet", ex);
                // default(W) is null for a class, so any failure, including a SetValue type
                // mismatch, discards the partly filled object.
                return default(W);
            }

            return netData;
        }

        #endregion Methodes Publiques

        #region Methodes privees
        /// <summary>
        /// Taking btrData as ValueType lets ConvertTypeClass pass inner structs as well as the
        /// outer record. The checks run in the order string, bool, bool?, DateTime, decimal, then
        /// any other value type, so bool? is caught before the general case. A null convAttr or an
        /// unmatched type gives null, as does an exception, after the field name is logged.
        /// </summary>
        private Object ConvertDataSimple(Type piType, ValueType btrData, BtrConversionAttribute convAttr, int idx = -1)
        {

            Object converValue = null;
            try
            {
                if (convAttr != null)
                {
                    if (piType == typeof(string))
                    {
                        converValue = ConvertDataString(btrData, convAttr, idx);
                    }
                    else if (piType == typeof(bool))
                    {
                        converValue = ConvertDataBoolean(btrData, convAttr, idx);
                    }
                    else if (piType == typeof(bool?))
                    {
                        converValue = ConvertDataBooleanNullable(btrData, convAttr, idx);
                    }
                    else if (piType == typeof(DateTime))
                    {
                        converValue = ConvertDataDateTime(btrData, convAttr, idx);
                    }
                    else if (piType == typeof(decimal))
                    {
                        converValue = ConvertDataDecimal(btrData, convAttr, idx);
                    }
                    else if (piType.IsValueType)
                    {
                        converValue = ConvertDataValueType(btrData, convAttr, idx);
                    }
                }
                return converValue;
            }
            catch (Exception ex)
            {
                Logger.Error("Data: " + convAttr.BtrField1);
                Logger.ErrorException("Erreur sur ConvertDataSimple", ex);
                return null;
            }

        }

        /// <summary>
        /// Creates piType through its parameterless constructor, then selects the inner struct: the
        /// BtrField1 field of btrData when idx is -1, otherwise element idx of that field read as
        /// an IList. Each attributed property of piType is filled from that inner struct with the
        /// same dispatch as ConversionBtrToNet, recursing for deeper classes. Exceptions outside
        /// the field lookup are not caught here.
        /// </summary>
        private Object ConvertTypeClass(Type piType, ValueType btrData, BtrConversionAttribute convAttr, int idx = -1)
        {
            Object soClass = null;

            // je recupere le type du champs
            soClass = Activator.CreateInstance(piType);

            var piclssProp = piType.GetProperties();

            // Attention, erreur curieuse sur GetProperties() parfois erreur qui recupere pas les properties
            if (piclssProp.Count() == 0)
            {
                // If both property lists are empty, the loop below does nothing and the bare
                // instance is returned.
                var lstProps = piType.GetRuntimeProperties();
                if (lstProps.Count() != 0)
                    piclssProp = lstProps.ToArray();
            }

            // je recupere les données de l'objet contenu dans la data
            ValueType btrClass;
            if (idx == -1)
            {
                try
                {
                    // GetField sees public fields only. For any other field it returns null,
                    // GetValue then throws, and the catch searches GetRuntimeFields, which also
                    // lists non-public fields. A name that neither lookup finds leaves btrClass
                    // null.
                    btrClass = (ValueType)btrData.GetType().GetField(convAttr.BtrField1).GetValue(btrData);
                }
                catch (Exception)
                {
                    var runtimeField = btrData.GetType().GetRuntimeFields().Where(c => c.Name == convAttr.BtrField1).FirstOrDefault();

                    if (runtimeField != null)
                    {
                        btrClass = (ValueType)runtimeField.GetValue(btrData);
                    }
                    else
                    {
                        btrClass = null;
                    }
                }
            }
            else
            {
                // The indexed path uses GetField alone, so the list field must be public.
                btrClass = (ValueType)((IList)btrData.GetType().GetField(convAttr.BtrField1).GetValue(btrData))[idx];
            }

            // je boucle sur toutes les proprietés de celle ci
            for (var idxProp = 0; idxProp < piclssProp.Count(); idxProp++)
            {
                Object converValue = null;

                // SingleOrDefault yields null for an unattributed property, which is then left as
                // constructed.
                var converPropValue = piclssProp[idxProp].GetCustomAttributes(typeof(BtrConversionAttribute), false).Cast<BtrConversionAttribute>().SingleOrDefault();
                if (converPropValue != null)
                {
                    // si la property est un type simple, on inverse
                    if (piclssProp[idxProp].PropertyType.IsValueType ||
                        piclssProp[idxProp].PropertyType == typeof(String))
                    {
                        // Reads come from btrClass, so the attribute's BtrField1 names a field of
                        // the inner struct, not of the outer record.
                        converValue = ConvertDataSimple(piclssProp[idxProp].PropertyType, btrClass, converPropValue);
                    }
                    // si la property de type Class...
                    else if (piclssProp[idxProp].PropertyType.IsClass &&
                        !piclssProp[idxProp].PropertyType.IsGenericType)
                    {
                        converValue = ConvertTypeClass(piclssProp[idxProp].PropertyType, btrClass, converPropValue);
                    }
                    // si la property est de type list...
                    // ex: public List<MontantUmResourced> PrimeResourcedUM { get; set; }
                    else if (piclssProp[idxProp].PropertyType.IsGenericType &&
                            piclssProp[idxProp].PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // Same list handling as in ConversionBtrToNet, with btrClass as the source
                        // and the list field looked up through GetField alone.
                        Type objListType = piclssProp[idxProp].PropertyType.GetGenericArguments()[0];

                        // on recupere la liste si le type de la property est une liste generic
                        var objListSrc = (IList)btrClass.GetType().GetField(converPropValue.BtrField1).GetValue(btrClass);

                        // je cree le type de liste de mon enfant
                        converValue = (IList)Activator.CreateInstance(piclssProp[idxProp].PropertyType);

                        if (objListSrc != null)
                        {
                            // on boucle sur les données
                            for (int idxList = 0; idxList < objListSrc.Count; idxList++)
                            {
                                Object converValueList = null;

                                if (converValue.GetType().GetGenericArguments()[0].IsValueType ||
                                    converValue.GetType().GetGenericArguments()[0] == typeof(String))
                                {
                                    converValueList = ConvertDataSimple(objListType, btrClass, converPropValue, idxList);
                                }
                                else if (converValue.GetType().GetGenericArguments()[0].IsClass)
                                {
                                    converValueList = ConvertTypeClass(objListType, btrClass, converPropValue, idxList);
                                }

                                if (converValueList != null)
                                    ((IList)converValue).Add(converValueList);
                            }
                        }
                    }

                    // on met la donnée converti, dans la property correspondante
                    piclssProp[idxProp].SetValue(soClass, converValue);
                }
            }


            return soClass;
        }

        /// <summary>
        /// Accepts a string field or a char array. A string is trimmed unless
        /// BtrHelper.bBypassStrTrim is set, and a char array goes through BtrHelper.GetString. A
        /// missing field or a null string returns string.Empty.
        /// </summary>
        private string ConvertDataString(ValueType btrData, BtrConversionAttribute convAttr, int idx)
        {
            string valRetour = string.Empty;

            var fdAttr = btrData.GetType().GetField(convAttr.BtrField1);
            if (fdAttr == null)
                fdAttr = btrData.GetType().GetRuntimeFields().SingleOrDefault(f => f.Name.Equals(convAttr.BtrField1));

            if (fdAttr != null)
            {
                if (idx == -1)
                {
                    if (fdAttr.FieldType == typeof(string))
                    {
                        if (fdAttr.GetValue(btrData) != null)
                        {
                            valRetour = fdAttr.GetValue(btrData).ToString();
                            if (!BtrHelper.bBypassStrTrim)
                                valRetour = valRetour.Trim();
                        }
                    }
                    else
                    {
                        valRetour = BtrHelper.GetString((char[])fdAttr.GetValue(btrData), true);
                    }
                }
                else
                {
                    // For an element, its own runtime type chooses between the string path and the
                    // char-array path.
                    if (((IList)fdAttr.GetValue(btrData))[idx].GetType() == typeof(string))
                    {
                        if (((IList)fdAttr.GetValue(btrData))[idx] != null)
                        {
                            valRetour = ((IList)fdAttr.GetValue(btrData))[idx].ToString();
                            if (!BtrHelper.bBypassStrTrim)
                                valRetour = valRetour.Trim();
                        }
                    }
                    else
                    {
                        valRetour = BtrHelper.GetString((char[])((IList)fdAttr.GetValue(btrData))[idx], true);
                    }
                }
            }

            return valRetour;
        }

        /// <summary>
        /// A char holding 'O' gives true and any other char gives false, for example 'N' or '\0'. A
        /// bool field is returned as is, and a missing field or an unlisted type gives false. For
        /// an indexed read, the type tested is that of the first public field of the element type,
        /// not the element type itself.
        /// </summary>
        private bool ConvertDataBoolean(ValueType btrData, BtrConversionAttribute convAttr, int idx)
        {
            bool valRetour = false;
            char valChar = '\0';

            var fdAttr = btrData.GetType().GetField(convAttr.BtrField1);
            if (fdAttr == null)
                fdAttr = btrData.GetType().GetRuntimeField(convAttr.BtrField1);

            if (fdAttr != null)
            {
                Type type;
                if (idx == -1)
                    type = fdAttr.FieldType;
                else
                    type = fdAttr.FieldType.GetElementType().GetFields()[0].FieldType;

                if (type == typeof(char))
                {
                    if (idx == -1)
                        valChar = (char)fdAttr.GetValue(btrData);
                    else
                        valChar = (char)((IList)fdAttr.GetValue(btrData))[idx];

                    valRetour = valChar == 'O';
                }
                else if (type == typeof(bool))
                {
                    if (idx == -1)
                        valRetour = (bool)fdAttr.GetValue(btrData);
                    else
                        valRetour = (bool)((IList)fdAttr.GetValue(btrData))[idx];
                }
                else if (type == typeof(string))
                {
                    if (idx == -1)
                        valRetour = (bool)(fdAttr.GetValue(btrData));
                    else
                        valRetour = (bool)((IList)fdAttr.GetValue(btrData))[idx];
                }
            }

            return valRetour;
        }

        /// <summary>
        /// Reads a three-state flag from a byte: 1 gives true, 2 gives false, and anything else, 0
        /// included, gives null. A missing field or a field of another type also gives null. The
        /// indexed type test works as in ConvertDataBoolean.
        /// </summary>
        private bool? ConvertDataBooleanNullable(ValueType btrData, BtrConversionAttribute convAttr, int idx)
        {
            bool? valRetour = null;
            byte valByte = 0;

            var fdAttr = btrData.GetType().GetField(convAttr.BtrField1);
            if (fdAttr == null)
                fdAttr = btrData.GetType().GetRuntimeField(convAttr.BtrField1);

            if (fdAttr != null)
            {
                Type type;
                if (idx == -1)
                    type = fdAttr.FieldType;
                else
                    type = fdAttr.FieldType.GetElementType().GetFields()[0].FieldType;


                if (type == typeof(byte))
                {
                    if (idx == -1)
                        valByte = (byte)fdAttr.GetValue(btrData);
                    else
                        valByte = (byte)((IList)fdAttr.GetValue(btrData))[idx];

                    if (valByte == 1)
                        valRetour = true;
                    else if (valByte == 2)
                        valRetour = false;
                    else
                        valRetour = null;

                }
            }

            return valRetour;
        }

        /// <summary>
        /// Starts from DateTime's minimal value, builds a date from the first field, then may add a
        /// time from the second field. On any exception it logs and returns 1111-01-01 11:11:11.
        /// </summary>
        private DateTime ConvertDataDateTime(ValueType btrData, BtrConversionAttribute convAttr, int idx)
        {
            try
            {
                DateTime valRetour = new DateTime();
                Type type;

                var fdAttr = btrData.GetType().GetField(convAttr.BtrField1);
                if (fdAttr == null)
                    fdAttr = btrData.GetType().GetRuntimeFields().SingleOrDefault(f => f.Name.Equals(convAttr.BtrField1));

                if (idx == -1)
                    type = fdAttr.FieldType;
                else
                {
                    IList lstData = (IList)fdAttr.GetValue(btrData);
                    type = lstData[idx].GetType();
                }

                // The BtrTypeV3 tag "JHEURC" takes precedence over the field type, so its ushort
                // is read as a time of day rather than as a day count.
                if (convAttr.BtrTypeV3 == "JHEURC")
                {
                    int val = 0;
                    if (idx == -1)
                        val = (ushort)fdAttr.GetValue(btrData);
                    else
                        val = (ushort)((IList)fdAttr.GetValue(btrData))[idx];

                    var minutes = 0;
                    if (val > 0)
                    {
                        // Each nibble is one decimal digit, in the order HHMM: 0x1430 gives hours
                        // 1*10+4 = 14 and minutes 3*10+0 = 30. A zero value adds nothing.
                        var heures = ((val >> 12) * 10) + ((val >> 8) & 0x0F);
                        minutes = (((val >> 4) & 0x0F) * 10) + (val & 0x0F);
                        valRetour = valRetour.AddHours(heures);
                        valRetour = valRetour.AddMinutes(minutes);
                    }
                }
                else if (type == typeof(UInt16))
                {
                    if (idx == -1)
                    {
                        // The value is a day count from 1 January 1980: 0 gives that day, and 366
                        // gives 1 January 1981 because 1980 is a leap year.
                        valRetour = new DateTime(1980, 1, 1);
                        valRetour = valRetour.AddDays((UInt16)fdAttr.GetValue(btrData));
                        valRetour = valRetour.Date;
                    }
                    else
                    {
                        valRetour = new DateTime(1980, 1, 1);
                        valRetour = valRetour.AddDays((UInt16)((IList)fdAttr.GetValue(btrData))[idx]);
                        valRetour = valRetour.Date;
                    }
                }
                else if (type == typeof(Int32))
                {
                    int tmpDate = 0;

                    if (idx == -1)
                        tmpDate = (int)fdAttr.GetValue(btrData);
                    else
                        tmpDate = (int)((IList)fdAttr.GetValue(btrData))[idx];

                    if (tmpDate > 0)
                    {
                        // The value is packed as (year-1900)*10000 + month*100 + day: 1230415
                        // splits into 123, 04 and 15, giving year 1900+123, month 4, day 15. A
                        // month above 12 becomes month 1, day 1. A month of 0 or an impossible day
                        // throws and returns the fallback value. A zero or negative value leaves
                        // the minimal value.
                        int annee = 1900 + (tmpDate / 10000);
                        int mois = (tmpDate - (tmpDate / 10000) * 10000) / 100;
                        int jour = tmpDate - ((annee - 1900) * 10000) - mois * 100;

                        if (mois > 12)
                        {
                            mois = jour = 1;
                        }

                        valRetour = new DateTime(annee, mois, jour);
                        valRetour = valRetour.Date;
                    }
                }

                // Only a UInt16 second field is used; it is decoded as the same HHMM digits and
                // added to whatever the first field produced.
                if (convAttr.NbField == 2)
                {
                    fdAttr = btrData.GetType().GetField(convAttr.BtrField2);
                    if (fdAttr == null)
                        fdAttr = btrData.GetType().GetRuntimeFields().SingleOrDefault(f => f.Name.Equals(convAttr.BtrField2));

                    if (idx == -1)
                        type = fdAttr.FieldType;
                    else
                    {
                        IList lstData = (IList)fdAttr.GetValue(btrData);
                        type = lstData[idx].GetType();
                    }

                    if (type == typeof(UInt16))
                    {
                        int val = 0;
                        if (idx == -1)
                            val = (UInt16)fdAttr.GetValue(btrData);
                        else
                            val = (UInt16)((IList)fdAttr.GetValue(btrData))[idx];

                        if (val > 0)
                        {
                            var heures = ((val >> 12) * 10) + ((val >> 8) & 0x0F);
                            var minutes = (((val >> 4) & 0x0F) * 10) + (val & 0x0F);
                            valRetour = valRetour.AddHours(heures);
                            valRetour = valRetour.AddMinutes(minutes);
                        }
                    }
                }

                return valRetour;

            }
            catch (Exception ex)
            {
                Logger.Error("Data: " + convAttr.BtrField1);
                Logger.ErrorException("Erreur sur ConvertDataDateTime", ex);
                return new DateTime(1111, 1, 1, 11, 11, 11);
            }
        }

        /// <summary>
        /// int and uint amounts are stored in hundredths; for example 12345 gives 123.45. A float
        /// field is converted as it is; other field types are unboxed as decimal, and any failure
        /// returns -1.
        /// </summary>
        private decimal ConvertDataDecimal(ValueType btrData, BtrConversionAttribute convAttr, int idx)
        {
            try
            {
                decimal valRetour;
                Type type;

                var fdAttr = btrData.GetType().GetField(convAttr.BtrField1);
                if (fdAttr == null)
                    fdAttr = btrData.GetType().GetRuntimeFields().SingleOrDefault(f => f.Name.Equals(convAttr.BtrField1));

                // For an element, the runtime type of the boxed value picks the branch.
                if (idx == -1)
                    type = fdAttr.FieldType;
                else
                {
                    IList lstData = (IList)fdAttr.GetValue(btrData);
                    type = lstData[idx].GetType();
                }

                if (fdAttr != null && type == typeof(Int32))
                {
                    int tmpVal = 0;
                    if (idx == -1)
                        tmpVal = (int)fdAttr.GetValue(btrData);
                    else
                        tmpVal = (int)((IList)fdAttr.GetValue(btrData))[idx];
                    // The cast comes before the division, so the hundredths survive: -5 gives
                    // -0.05, where integer division would give 0.
                    valRetour = (decimal)tmpVal / 100;
                }
                else if (fdAttr != null && type == typeof(UInt32))
                {
                    uint tmpVal = 0;
                    if (idx == -1)
                        tmpVal = (uint)fdAttr.GetValue(btrData);
                    else
                        tmpVal = (uint)((IList)fdAttr.GetValue(btrData))[idx];
                    valRetour = (decimal)tmpVal / 100;
                }
                else if (fdAttr != null && type == typeof(Single))
                {
                    if (idx == -1)
                        valRetour = (decimal)(float)fdAttr.GetValue(btrData);
                    else
                        valRetour = (decimal)(float)((IList)fdAttr.GetValue(btrData))[idx];
                }
                else
                {
                    // The unbox succeeds only for a field that already holds a decimal. Anything
                    // else, a double for example, throws and returns -1, the same result a stored
                    // int of -100 gives.
                    if (idx == -1)
                        valRetour = (decimal)fdAttr.GetValue(btrData);
                    else
                        valRetour = (decimal)((IList)fdAttr.GetValue(btrData))[idx];
                }

                return valRetour;

            }
            catch (Exception ex)
            {
                Logger.Error("Data: " + convAttr.BtrField1);
                Logger.ErrorException("Erreur sur ConvertDataDecimal", ex);
                return -1;
            }
        }

        /// <summary>
        /// Returns the field value boxed as stored. If that value does not match the property type,
        /// the caller's SetValue throws and the whole conversion ends.
        /// </summary>
        private Object ConvertDataValueType(ValueType btrData, BtrConversionAttribute convAttr, int idx)
        {
            try
            {
                object valRetour = null;
                FieldInfo fdAttr = null;

                fdAttr = btrData.GetType().GetField(convAttr.BtrField1);
                if (fdAttr == null)
                    fdAttr = btrData.GetType().GetRuntimeFields().SingleOrDefault(f => f.Name.Equals(convAttr.BtrField1));

                if (idx == -1)
                    valRetour = fdAttr.GetValue(btrData);
                else
                    valRetour = ((IList)fdAttr.GetValue(btrData))[idx];
                // The declared field type is tested, so only a plain char field is filtered: a
                // value at or above U+0080 becomes '\0', while elements of a char array pass
                // through unchanged.
                if (fdAttr.FieldType == typeof(char))
                {
                    if ((char)valRetour >= '\u0080')
                        valRetour = '\0';
                }

                return valRetour;
            }
            catch (Exception ex)
            {
                Logger.Error("Data: " + convAttr.BtrField1);
                Logger.ErrorException("Erreur sur ConvertDataValueType", ex);
                return null;
            }
        }
        #endregion Methodes privees
    }
}
