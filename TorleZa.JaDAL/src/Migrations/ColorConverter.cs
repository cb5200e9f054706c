using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using TorleZa.JaModel;
using System;
using System.Linq;

namespace TorleZa.JaDAL.Migrations
{
    /// <summary>
    /// Turns CSV text in "dd/MM/yyyy HH:mm:ss" form into a nullable DateTime, so a blank cell
    /// becomes null rather than an error.
    /// </summary>
    public class CsvDateTimeNullableConvertor : ITypeConverter
    {
        private const string dateFormat = "dd/MM/yyyy HH:mm:ss";

        //Called when converting from a string to a type using a type converter.
        //Return true if this converter can convert from the string, otherwise false.
        public bool CanConvertFrom(Type type)
        {
            return typeof(string) == type;
        }

        //Called when converting an object to string using a type converter.
        //Return true if this converter can convert to the string, otherwise false.
        public bool CanConvertTo(Type type)
        {
            // Also claims plain DateTime, so this converter can serve both nullable and
            // non-nullable columns.
            return typeof(DateTime?) == type || typeof(DateTime) == type;
        }

        //Converts the string to an object.
        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            DateTime? result = null;
            if (!string.IsNullOrWhiteSpace(text))
            {
                DateTime tmpResult;

                // Text in any other form, such as "31/12/2020 14:30" without seconds, leaves the
                // result null instead of throwing.
                if (DateTime.TryParseExact(text, dateFormat, new System.Globalization.CultureInfo("fr-FR"), System.Globalization.DateTimeStyles.AssumeLocal, out tmpResult))
                {
                    result = tmpResult;
                }
            }
            return result;
        }

        //Converts the object to a string.
        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            // The cast accepts a boxed DateTime as well as a null, which gives the empty string
            // below.
            DateTime? realValue = (DateTime?)value;
            if (realValue.HasValue)
            {
                return realValue.Value.ToString(dateFormat);
            }
            return "";
        }
    }

    /// <summary>
    /// Minute-precision variant for required columns; it has no null result, so a bad cell turns
    /// into DateTime.MinValue.
    /// </summary>
    public class CsvDateTimeConvertor : ITypeConverter
    {
        private const string dateFormat = "dd/MM/yyyy HH:mm";

        //Called when converting from a string to a type using a type converter.
        //Return true if this converter can convert from the string, otherwise false.
        public bool CanConvertFrom(Type type)
        {
            return typeof(string) == type;
        }

        //Called when converting an object to string using a type converter.
        //Return true if this converter can convert to the string, otherwise false.
        public bool CanConvertTo(Type type)
        {
            return typeof(DateTime) == type;
        }

        //Converts the string to an object.
        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            DateTime result = DateTime.MinValue;
            // The return value of TryParseExact is ignored on purpose of the fallback: blank or
            // malformed text yields DateTime.MinValue, which callers must treat as the
            // missing-value marker.
            DateTime.TryParseExact(text, dateFormat, new System.Globalization.CultureInfo("fr-FR"), System.Globalization.DateTimeStyles.AssumeLocal, out result);
            return result;
        }

        //Converts the object to a string.
        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            DateTime realvalue = (DateTime)value;
            // A null value here throws, because the cast to DateTime cannot unbox null.
            return realvalue.ToString(dateFormat);
        }
    }
}
