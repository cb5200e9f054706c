/*
 * Turns the value of one property of a .NET model object into the value for the matching field of
 * a Btrieve interop struct, returned as a boxed object. ConvertDataSimple picks a converter from
 * the property type. Each converter reads the value itself: from the property directly when idx is
 * −1, or otherwise from element idx of the list the property holds. Strings become fixed-length
 * char arrays sized by MaxLength, booleans become flag chars or bytes, and decimals and dates are
 * scaled or packed according to the attribute's BtrTypeV3 or the target field type. Other value
 * types pass through; unsupported combinations throw, except that ConvertDataValueType logs and
 * returns null.
 */
using BtrNetLib.Logging;
using BtrNetModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BtrNetLib.Converter
{
    internal sealed partial class BtrConversionReverse<T, W>
       where T : class, new()
       where W : struct
    {
        /// <summary>
        /// Because the class is generic, each closed BtrConversionReverse&lt;T, W&gt; type has its
        /// own static logger field.
        /// </summary>
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        private object ConvertDataSimple(PropertyInfo pi, object netData, FieldInfo fi, BtrConversionAttribute convAttr, int idx = -1)
        {
            object btrData = null;
            // For a list element the type comes from the first generic argument (List<decimal>
            // gives decimal); otherwise it is the property type itself.
            var ptype = idx >= 0 ? pi.PropertyType.GetGenericArguments()[0] : pi.PropertyType;

            // String to char[]
            if (ptype == typeof(string))
            {
                btrData = ConvertDataString(pi, netData, idx);
            }
            // Bool to byte (0 or 1) or char (N or O)
            else if (ptype == typeof(bool))
            {
                btrData = ConvertDataBoolean(pi, netData, fi, idx);
            }
            else if (ptype == typeof(bool?))
            {
                // bool? is a different type from bool, so it gets its own branch with a
                // three-state encoding.
                btrData = ConvertDataBooleanNullable(pi, netData, fi, idx);
            }
            // DateTime to string
            else if (ptype == typeof(DateTime))
            {
                // DateTime and decimal are value types, so their branches must come before the
                // IsValueType pass-through, or they would be copied unconverted.
                btrData = ConvertDataDateTime(pi, netData, fi, convAttr, idx);
            }
            // Decimal to float/int/uint
            else if (ptype == typeof(decimal))
            {
                btrData = ConvertDataDecimal(pi, netData, fi, convAttr, idx);
            }
            // Simple data to simple data
            else if (ptype.IsValueType)
            {
                btrData = ConvertDataValueType(pi, netData, idx);
            }

            // Any other property type, such as a class other than string, leaves the result null.
            return btrData;
        }

        #region Convert to Btr

        private char[] ConvertDataString(PropertyInfo pi, object netData, int idx)
        {
            // MaxLength gives the fixed width of the char field. The new array starts filled with
            // '\0', so unused positions stay zero.
            var mla = pi.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.MaxLengthAttribute), false).Cast<System.ComponentModel.DataAnnotations.MaxLengthAttribute>().SingleOrDefault();
            var btrData = new char[mla.Length];

            if (idx == -1)
            {
                var value = (string)pi.GetValue(netData);

                if (value != null)
                {
                    // Longer values are cut: with width 5, "ABCDEFG" gives ABCDE, while "AB" gives
                    // A, B and three zeros. A null value leaves the array all zeros.
                    if (value.Length > mla.Length)
                    {
                        Array.Copy(value.ToArray<char>(), btrData, mla.Length);
                    }
                    else
                    {
                        Array.Copy(value.ToArray<char>(), btrData, value.Length);
                    }
                }
            }
            return btrData;
        }
        private object ConvertDataBoolean(PropertyInfo pi, object netData, FieldInfo fi, int idx)
        {
            // An optional BtrConversionReverseBooleanAttribute supplies the stored values for true
            // and false; without it, fixed defaults are used.
            var rba = pi.GetCustomAttributes(typeof(BtrConversionReverseBooleanAttribute), false).Cast<BtrConversionReverseBooleanAttribute>().SingleOrDefault();
            var value = idx == -1 ? (bool)pi.GetValue(netData) : (bool)((IList)pi.GetValue(netData))[idx];
            // For a list element the struct field is an array, so the element type decides the
            // encoding.
            var fieldType = idx >= 0 ? fi.FieldType.GetElementType() : fi.FieldType;

            // Si data _R , converti selon les valeur logique que lon veux fixé Btr_True et Btr_False
            if (rba != null)
            {
                var btrField = Activator.CreateInstance(fi.FieldType);

                // Char fields take the first character of the configured value, with a space for
                // an empty or null false value. Byte fields parse the configured value as a
                // number, and a Boolean field is written as byte 1 or 0.
                switch (fieldType.Name)
                {
                    case "Char":
                        return value ? rba.TrueValue.ToString()[0] : string.IsNullOrEmpty((string)rba.FalseValue) ? ' ' : rba.FalseValue.ToString()[0];

                    case "Byte":
                        return value ? byte.Parse(rba.TrueValue.ToString()) : string.IsNullOrEmpty((string)rba.FalseValue) ? (byte)0 : byte.Parse(rba.FalseValue.ToString());

                    case "Boolean":
                        return value ? (byte)1 : (byte)0;

                    default:
                        throw new Exception("Type boolean incompatible: " + fi.FieldType.Name);
                }
            }
            // Si data classique
            else
            {
                switch (fieldType.Name)
                {
                    // Default encodings are 'O' or 'N' in a char, 1 or 0 in a byte, and the bool
                    // itself for a bool field. Any other field type throws.
                    case "Char":
                        return value ? 'O' : 'N';

                    case "Byte":
                        return value ? (byte)1 : (byte)0;

                    case "Boolean":
                        return value;

                    default:
                        throw new Exception("Type boolean incompatible: " + fi.FieldType.Name);
                }
            }
        }
        private object ConvertDataBooleanNullable(PropertyInfo pi, object netData, FieldInfo fi, int idx)
        {
            // Unlike the bool case, the value is always read from the property itself, and the
            // field type is not reduced to an element type.
            var rba = pi.GetCustomAttributes(typeof(BtrConversionReverseBooleanAttribute), false).Cast<BtrConversionReverseBooleanAttribute>().SingleOrDefault();
            var value = (bool?)pi.GetValue(netData);

            // Si data _R , converti selon les valeur logique que lon veux fixé Btr_True et Btr_False
            if (rba != null)
            {
                var btrField = Activator.CreateInstance(fi.FieldType);

                switch (fi.FieldType.Name)
                {
                    // With the attribute, null, true and false map to the parsed NoValue,
                    // TrueValue and FalseValue. Only byte fields are accepted.
                    case "Byte":
                        return !value.HasValue ? byte.Parse(rba.NoValue.ToString()) : value.Value ? byte.Parse(rba.TrueValue.ToString()) : byte.Parse(rba.FalseValue.ToString());

                    default:
                        throw new Exception("Type boolean? incompatible: " + fi.FieldType.Name);
                }
            }
            // Si data classique
            else
            {
                switch (fi.FieldType.Name)
                {
                    // Default three-state byte: null is 0, true is 1 and false is 2.
                    case "Byte":
                        return !value.HasValue ? (byte)0 : value.Value ? (byte)1 : (byte)2;

                    default:
                        throw new Exception("Type boolean incompatible: " + fi.FieldType.Name);
                }
            }
        }
        private object ConvertDataDecimal(PropertyInfo pi, object netData, FieldInfo fi, BtrConversionAttribute convAttr, int idx)
        {
            object btrData = null;
            decimal value;
            var fieldType = idx >= 0 ? fi.FieldType.GetElementType() : fi.FieldType;

            // JTAUX and JCOEF store an unsigned value in hundredths, and JMONT stores a signed
            // one. Any other code follows the field type.
            switch (convAttr.BtrTypeV3)
            {
                case "JTAUX":
                case "JCOEF":
                    btrData = Activator.CreateInstance(typeof(uint));
                    value = idx == -1 ? (decimal)pi.GetValue(netData) : (decimal)((IList)pi.GetValue(netData))[idx];
                    // The range check tests the unscaled value. If the hundredfold value is beyond
                    // uint, the decimal cast throws OverflowException. The cast truncates toward
                    // zero, so 12.345 becomes 1234.
                    if (value > uint.MaxValue || value < 0)
                        throw new ArgumentOutOfRangeException(pi.Name);
                    btrData = (uint)(value * 100);
                    break;

                case "JMONT":
                    btrData = Activator.CreateInstance(typeof(int));
                    value = idx == -1 ? (decimal)pi.GetValue(netData) : (decimal)((IList)pi.GetValue(netData))[idx];
                    if (value > int.MaxValue || value < int.MinValue)
                        throw new ArgumentOutOfRangeException(pi.Name);
                    // Signed hundredths: −3.456 becomes −345.6 and is truncated to −345.
                    btrData = (int)(value * 100);
                    break;

                default:
                    btrData = Activator.CreateInstance(typeof(float));
                    value = idx == -1 ? (decimal)pi.GetValue(netData) : (decimal)((IList)pi.GetValue(netData))[idx];

                    // Integer fields are scaled by 100 as above. Decimal fields get the value as
                    // is, float fields get the unscaled value as a float, and other field types
                    // give null.
                    if (fieldType == typeof(int))
                    {
                        if (value > int.MaxValue || value < int.MinValue)
                            throw new ArgumentOutOfRangeException(pi.Name);
                        btrData = (int)(value * 100);
                    }
                    else if (fieldType == typeof(uint))
                    {
                        if (value > uint.MaxValue || value < 0)
                            throw new ArgumentOutOfRangeException(pi.Name);
                        btrData = (uint)(value * 100);
                    }
                    else if (fieldType == typeof(decimal))
                    {
                        btrData = value;
                    }
                    else if (fieldType == typeof(float))
                    {
                        btrData = (float)value;
                    }
                    else
                    {
                        btrData = null;
                    }
                    break;
            }

            return btrData;
        }
        private object ConvertDataDateTime(PropertyInfo pi, object netData, FieldInfo fi, BtrConversionAttribute convAttr, int idx)
        {
            object btrData = null;
            DateTime value;
            var fieldType = idx >= 0 ? fi.FieldType.GetElementType() : fi.FieldType;

            // The BtrTypeV3 code selects the date packing; when the code is not one of those
            // listed, the field type decides.
            switch (convAttr.BtrTypeV3)
            {
                // 3 DATE_LONGUE (short date AAMMJJ V3)
                case "JDATL":                    
                    btrData = Activator.CreateInstance(typeof(int));
                    value = idx == -1 ? (DateTime)pi.GetValue(netData) : (DateTime)((IList)pi.GetValue(netData))[idx];
                    // Long date is (year − 1900) × 10000 + month × 100 + day, so 17 May 2023 gives
                    // 1230517. DateTime.MinValue gives −1.
                    btrData = BtrHelper.GetDateLongueV3(value);
                    break;

                // 3 DATE_COURTE (unsigned int date_v3)
                case "JDATC":
                    btrData = Activator.CreateInstance(typeof(ushort));
                    value = idx == -1 ? (DateTime)pi.GetValue(netData) : (DateTime)((IList)pi.GetValue(netData))[idx];
                    // Short date is the number of days since 1 January 1980, so 11 January 1980
                    // gives 10. Earlier dates give 0.
                    btrData = BtrHelper.GetDateCourteV3(value);
                    break;

                // 3 HEURE_COURTE (Unsigned short int heure_v3)
                case "JHEURC":
                    btrData = Activator.CreateInstance(typeof(ushort));
                    value = idx == -1 ? (DateTime)pi.GetValue(netData) : (DateTime)((IList)pi.GetValue(netData))[idx];
                    // Short time packs each digit of HHMM in 4 bits: 14:37 gives 0x1437 (5175),
                    // and 09:05 gives 0x0905.
                    btrData = BtrHelper.GetHeureCourteV3(value);
                    break;

                case "DATE_HEURE_RV":
                    var ff = Activator.CreateInstance(fi.FieldType.GetElementType());
                    value = idx == -1 ? (DateTime)pi.GetValue(netData) : (DateTime)((IList)pi.GetValue(netData))[idx];

                    // One DateTime property feeds two struct fields: the field named BtrField1
                    // gets the short date, and any other field gets the short time.
                    if (fi.Name == convAttr.BtrField1)
                    {
                        btrData = BtrHelper.GetDateCourteV3(value);
                    }
                    else // convAttr.BtrField2
                    {
                        btrData = BtrHelper.GetHeureCourteV3(value);
                    }
                    break;

                default:
                    value = idx == -1 ? (DateTime)pi.GetValue(netData) : (DateTime)((IList)pi.GetValue(netData))[idx];

                    // Without a code, int and uint fields get the long date, and ushort and short
                    // fields get the short time. Any other field type receives the DateTime
                    // unchanged.
                    if (fieldType == typeof(int))
                    {
                        btrData = Activator.CreateInstance(typeof(int));
                        btrData = BtrHelper.GetDateLongueV3(value);
                    }
                    else if (fieldType == typeof(uint))
                    {
                        btrData = Activator.CreateInstance(typeof(uint));
                        btrData = (uint)BtrHelper.GetDateLongueV3(value);
                    }
                    else if (fieldType == typeof(ushort))
                    {
                        btrData = Activator.CreateInstance(typeof(ushort));
                        btrData = BtrHelper.GetHeureCourteV3(value);
                    }
                    else if (fieldType == typeof(short))
                    {
                        btrData = Activator.CreateInstance(typeof(short));
                        btrData = (short)BtrHelper.GetHeureCourteV3(value);
                    }
                    else
                    {
                        btrData = value;
                    }
                    break;
            }

            return btrData;
        }
        private object ConvertDataValueType(PropertyInfo pi, object netData, int idx)
        {
            try
            {
                object btrData = null;

                // Values are returned boxed as read; no conversion to the struct field's type is
                // done here.
                if (idx == -1)
                {
                    btrData = pi.GetValue(netData);
                }
                else
                {
                    btrData = ((IList)pi.GetValue(netData))[idx];
                }

                return btrData;
            }
            catch (Exception ex)
            {
                // Any exception, such as a failing getter, a null list or an index outside the
                // list, is logged with the property name and yields null instead of propagating.
                Logger.Error("Data: " + pi.Name);
                Logger.ErrorException("Erreur sur ConvertDataValueType", ex);
                return null;
            }
        }

        #endregion
    }
}
